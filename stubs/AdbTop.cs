/*
 * Stand-in for the data-store library (BelneLia.Adb.*) that AdbBrowser calls: that library can't be
 * had, so this small replacement holds only the members the program uses and does their work on a
 * plain XML file of its own:
 *
 *   <adb top="GUID">                                   the top record's guid
 *     <record type="AdbFlowsheet" guid="GUID" output="N">   type: a record class's short name
 *       <field name="Temperature" unit="1" out="1">300</field>   a [AdbFieldIdent] field by its name;
 *                                                      text parsed to the field's type (invariant
 *                                                      culture), unit = its units-table row, out = IsOutput
 *       <field name="Feed" ref="GUID"/>                a record
 *       <field name="Product"/>                        null
 *       <field name="Duty"><item key="Specified">1</item></field>   a dictionary or AdbIOReal;
 *                                                      each item holds text or a ref
 *     </record>
 *     <record type="AdbPropertyHolder" guid="GUID">
 *       <property Name="TEMP" Value="300" Units="K" UnitRow="1" Component="GUID"/>   a row of its
 *                                                      property table, attributes named as the columns
 *     </record>
 *   </adb>
 *
 * The file is kept as read: Save As (Rename, then PurgeCache) writes it to the new name, and Compact
 * drops the records that the top record no longer reaches through refs and Component attributes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using BelneLia.Adb.Interfaces;

namespace BelneLia.Adb
{
    public static class AdbConfigOptions
    {
        public static readonly AdbDebugLog DebugLog = new AdbDebugLog();
    }

    public class AdbDebugLog
    {
        public string PathToFile { get; set; }
    }
}

namespace BelneLia.Adb.Interfaces
{
    public interface IAdbTop
    {
        object TopRecord();
        void Rename(string path);
        void PurgeCache();
    }
}

namespace BelneLia.Adb.CsLayer
{
    public class AdbRecordEntry
    {
        public AdbBaseRecord Record { get; internal set; }
        internal XmlElement Element { get; set; }
    }

    public class AdbTop : IAdbTop
    {
        private readonly XmlDocument _doc;
        private string _path;

        public Dictionary<Guid, AdbRecordEntry> RecordMap { get; } = new Dictionary<Guid, AdbRecordEntry>();

        /// <summary>
        /// Reads the file whole; both flags are taken as the program passes them. Null when the file
        /// can't be read.
        /// </summary>
        public static AdbTop OpenCreate(string path, bool create, bool cache)
        {
            var doc = new XmlDocument();
            try
            {
                doc.Load(path);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is XmlException)
            {
                return null;
            }
            return new AdbTop(doc, path);
        }

        private AdbTop(XmlDocument doc, string path)
        {
            _doc = doc;
            _path = path;
            Type[] types = typeof(AdbTop).Assembly.GetTypes();
            foreach (XmlElement e in doc.DocumentElement.SelectNodes("record"))
            {
                var record = (AdbBaseRecord)Activator.CreateInstance(types.Single(t => t.Name == e.GetAttribute("type")));
                record.MyGuid = Guid.Parse(e.GetAttribute("guid"));
                record.CreatedForOutput = e.HasAttribute("output") ? int.Parse(e.GetAttribute("output")) : 0;
                record.Top = this;
                RecordMap[record.MyGuid] = new AdbRecordEntry { Record = record, Element = e };
            }
            foreach (AdbRecordEntry entry in RecordMap.Values)
                entry.Record.Load(entry.Element);
        }

        public object TopRecord()
        {
            return RecordMap[Guid.Parse(_doc.DocumentElement.GetAttribute("top"))].Record;
        }

        public void Rename(string path)
        {
            _path = path;
        }

        public void PurgeCache()
        {
            _doc.Save(_path);
        }

        /// <summary>
        /// Drops the records that the top record doesn't reach, writes the file and returns how many
        /// were dropped.
        /// </summary>
        public int Compact()
        {
            var reached = new HashSet<Guid>();
            var todo = new Stack<Guid>();
            todo.Push(((AdbBaseRecord)TopRecord()).MyGuid);
            while (todo.Count > 0)
            {
                Guid g = todo.Pop();
                if (reached.Add(g))
                    foreach (XmlAttribute a in RecordMap[g].Element.SelectNodes(".//@ref | .//@Component"))
                        todo.Push(Guid.Parse(a.Value));
            }
            List<Guid> dropped = RecordMap.Keys.Where(g => !reached.Contains(g)).ToList();
            foreach (Guid g in dropped)
            {
                _doc.DocumentElement.RemoveChild(RecordMap[g].Element);
                RecordMap.Remove(g);
            }
            PurgeCache();
            return dropped.Count;
        }
    }
}
