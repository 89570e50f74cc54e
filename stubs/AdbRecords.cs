/*
 * Stand-in for the data-store library: the records and their field attribute (see AdbTop.cs for the
 * file they are read from).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace BelneLia.Adb.CsLayer
{
    /// <summary>
    /// Marks a record's stored field with its id.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class AdbFieldIdent : Attribute
    {
        public AdbFieldIdent(string id)
        {
            Id = new Guid(id);
        }

        public Guid Id { get; }
    }

    public class AdbBaseRecord
    {
        private readonly Dictionary<Guid, string> _unitRows = new Dictionary<Guid, string>();
        private readonly Dictionary<Guid, int> _outputs = new Dictionary<Guid, int>();

        public Guid MyGuid { get; internal set; }
        public int CreatedForOutput { get; internal set; }
        public AdbTop Top { get; internal set; }

        /// <summary>
        /// The field's value (an AdbIOReal as it is), with its units-table row or null.
        /// </summary>
        public object ScalarValue(string id, out string unitRow)
        {
            _unitRows.TryGetValue(new Guid(id), out unitRow);
            return ScalarReference(id);
        }

        /// <summary>
        /// The field's value: a record, a collection, an AdbIOReal or a scalar.
        /// </summary>
        public object ScalarReference(string id)
        {
            Guid guid = new Guid(id);
            FieldInfo field = GetType().GetFields().FirstOrDefault(f => Ident(f)?.Id == guid);
            return field == null ? null : field.GetValue(this);
        }

        public int IsOutput(Guid id)
        {
            int output;
            _outputs.TryGetValue(id, out output);
            return output;
        }

        private static AdbFieldIdent Ident(FieldInfo field)
        {
            return (AdbFieldIdent)Attribute.GetCustomAttribute(field, typeof(AdbFieldIdent));
        }

        internal virtual void Load(XmlElement record)
        {
            foreach (XmlElement e in record.SelectNodes("field"))
            {
                FieldInfo field = GetType().GetField(e.GetAttribute("name"));
                Guid id = Ident(field).Id;
                field.SetValue(this, Parse(e, field.FieldType));
                if (e.HasAttribute("unit"))
                    _unitRows[id] = e.GetAttribute("unit");
                if (e.HasAttribute("out"))
                    _outputs[id] = int.Parse(e.GetAttribute("out"));
            }
        }

        private object Parse(XmlElement e, Type type)
        {
            if (e.HasAttribute("ref"))
                return Top.RecordMap[new Guid(e.GetAttribute("ref"))].Record;
            if (!e.HasChildNodes)
                return null;
            if (typeof(IDictionary).IsAssignableFrom(type))
            {
                Type[] args = (type.IsGenericType ? type : type.BaseType).GetGenericArguments();
                var items = (IDictionary)Activator.CreateInstance(type);
                foreach (XmlElement item in e.SelectNodes("item"))
                    items[Convert.ChangeType(item.GetAttribute("key"), args[0], CultureInfo.InvariantCulture)] = Parse(item, args[1]);
                return items;
            }
            return Convert.ChangeType(e.InnerText, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// A real value held by kind ("Specified", "Calculated").
    /// </summary>
    public class AdbIOReal : Dictionary<string, double?>
    {
        public object Value(object[] keys, int index)
        {
            double? value;
            return TryGetValue((string)keys[0], out value) ? value : null;
        }

        /// <summary>
        /// The calculated value where there is one, else the specified one.
        /// </summary>
        public override string ToString()
        {
            return Convert.ToString(Value(new object[] { "Calculated" }, 0) ?? Value(new object[] { "Specified" }, 0));
        }
    }

    /// <summary>
    /// A record that holds a table of property values.
    /// </summary>
    public class AdbPropertyHolder : AdbBaseRecord
    {
        private readonly DataTable _table = new DataTable { Locale = CultureInfo.InvariantCulture };

        public AdbPropertyHolder()
        {
            foreach (string name in new[] { "Name", "Substream", "Phase", "WetDry", "Units" })
                _table.Columns.Add(name, typeof(string)).DefaultValue = "";
            _table.Columns.Add("Component", typeof(Guid)).DefaultValue = Guid.Empty;
            foreach (string name in new[] { "PressureBasis", "TempBasis", "LVPct", "Value" })
                _table.Columns.Add(name, typeof(double)).DefaultValue = 1e29;
            _table.Columns.Add("UnitRow", typeof(int)).DefaultValue = 0;
        }

        public DataTable GetPropertyTable()
        {
            return _table;
        }

        internal override void Load(XmlElement record)
        {
            base.Load(record);
            foreach (XmlElement e in record.SelectNodes("property"))
            {
                DataRow row = _table.NewRow();
                foreach (XmlAttribute a in e.Attributes)
                    row[a.Name] = a.Value;
                _table.Rows.Add(row);
            }
        }
    }
}
