/*
 * Builds a tree of browser nodes over an AdbBaseRecord and its fields, for a tree view with expand
 * and collapse and a property grid. Each node exposes display strings and a lazily built XML
 * description: row elements with attr, val and typ, and sometimes unit, unit lists, out and source
 * elements. Record and array nodes start with one placeholder child whose Name is null, so the
 * tree shows an expander. OnExpand, or the first read of Description, swaps that placeholder for
 * real children. Those children come from reflection over fields marked with AdbFieldIdent, or
 * from the entries of a dictionary the record holds. Unit choices for a value come from the
 * UnitsTable row named by the node's UnitRow.
 */
using BelneLia.Adb.CsLayer;
using BelneLia.Adb.DataModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Xml;

namespace AdbBrowser
{
    /// <summary>
    /// Plain leaf node whose display fields are set directly by whoever creates it; subclasses
    /// override Value and Description to derive them from a record instead.
    /// </summary>
    public class AdbBrowserNode
    {
        /// <summary>
        /// Cached description document; it stays null until Description is first read and is never
        /// rebuilt afterwards, so changes to Name, Value, MyType or UnitRow after that first read
        /// don't reach the returned XML.
        /// </summary>
        protected XmlDocument _doc = null;
        public AdbBrowserNode()
        {
            // Children starts empty. A node built with this constructor and no Name set is also
            // the placeholder child that record and array nodes add and later replace with real
            // children.
            Children = new ObservableCollection<AdbBrowserNode>();
        }

        public virtual string Name { get; set; }
        public virtual string NodeName { get; set; }
        public virtual string Value { get; set; }
        public virtual string MyType { get; set; }
        public virtual string Source { get; set; }
        /// <summary>
        /// Index into UnitsTable.Rows; null or 0 means the value has no unit choices and no unit
        /// elements are written.
        /// </summary>
        public virtual int? UnitRow { get; set; }
        /// <summary>
        /// Written as an out element only when greater than 0; record nodes set 2 for calculated IO
        /// values and property holders, or copy CreatedForOutput or IsOutput.
        /// </summary>
        public virtual int Output { get; set; }

        public ObservableCollection<AdbBrowserNode> Children { get; set; }

        /// <summary>
        /// Leaf nodes have nothing to load; subclasses override this to fill Children on demand.
        /// </summary>
        public virtual void OnExpand()
        {

        }

        /// <summary>
        /// Collapsing does nothing, so children loaded by OnExpand stay loaded and are not reloaded
        /// on the next expand.
        /// </summary>
        public virtual void OnCollapse()
        {

        }

        /// <summary>
        /// Appends to row a UnitValue element holding the first unit name of
        /// UnitsTable.Rows[unitrow] with index 0, then a UnitValues element with one UVal per unit
        /// in column order. It needs _doc to exist, so it is only called while a Description is
        /// being built. A unitrow of 0 or less adds nothing. For example, a row whose units are m
        /// and ft gives UnitValue m (index 0) and UVal name=m, UVal name=ft.
        /// </summary>
        protected void FillInUnits(XmlElement row, int unitrow)
        {
            if (unitrow > 0)
            {
                XmlElement vElem = _doc.CreateElement("UnitValue");
                // unitrow must fall inside Rows; UnitsTable fills slots from 1 upward and leaves
                // slot 0 empty.
                UnitConv[] cols = UnitsTable.Rows[unitrow].Columns;
                vElem.InnerText = cols[0].Name;
                XmlAttribute vUnitListIndex = _doc.CreateAttribute("index");
                vUnitListIndex.Value = "0";
                vElem.Attributes.Append(vUnitListIndex);
                row.AppendChild(vElem);
                vElem = _doc.CreateElement("UnitValues");
                foreach (var c in cols)
                {
                    XmlElement vUnitList = _doc.CreateElement("UVal");
                    XmlAttribute vUnitName = _doc.CreateAttribute("name");
                    vUnitName.Value = c.Name;
                    vUnitList.Attributes.Append(vUnitName);
                    vElem.AppendChild(vUnitList);
                }
                row.AppendChild(vElem);
            }
        }

        /// <summary>
        /// Builds, once, a data element holding a Name row and a Value row, each with attr, val and
        /// typ.
        /// </summary>
        public virtual XmlElement Description
        {
            get
            {
                if (_doc == null)
                {
                    _doc = new XmlDocument();
                    // Text is passed through SecurityElement.Escape so a name or value containing
                    // characters such as < or & still gives well-formed XML. A null Name or Value
                    // shows as the text null, and a null MyType as an empty typ.
                    _doc.LoadXml("<data><row><attr>Name</attr><val>" + SecurityElement.Escape(Name == null ? "null" : Name) +
                        "</val><typ>string</typ></row><row><attr>Value</attr><val>" +
                        SecurityElement.Escape(Value == null ? "null" : Value) + "</val><typ>" + SecurityElement.Escape(MyType == null ? "" : MyType) + "</typ></row>" + "</data>");

                    // Unit data goes only on the Value row, which is the second row of data (child
                    // index 1).
                    if (this.UnitRow != null && this.UnitRow != 0)
                    {
                        // FirstChild is the data element because the loaded string starts with it
                        // and carries no declaration.
                        XmlElement vVal = (XmlElement)_doc.FirstChild.ChildNodes[1];
                        XmlElement vUnit = _doc.CreateElement("unit");
                        vUnit.InnerText = this.UnitRow.Value.ToString();
                        vVal.AppendChild(vUnit);
                        FillInUnits(vVal, (int)this.UnitRow);
                    }
                }
                return _doc.DocumentElement;
            }
        }

        /// <summary>
        /// The rows of Description, which the property grid shows.
        /// </summary>
        public XmlNodeList Properties
        {
            get
            {
                // Reading Properties triggers the Description build, which for record and array
                // nodes also loads the children.
                return Description.SelectNodes("row");
            }
        }
    }

    /// <summary>
    /// Node for one AdbBaseRecord reference, which may be null; its children are the record's
    /// marked fields.
    /// </summary>
    public class AdbBrowserRecordNode : AdbBrowserNode
    {
        private bool isNull = false;

        /// <summary>
        /// _recordType is the short name after the last dot of the declared recordType when given,
        /// else of the record's runtime type. MyType always comes from the runtime type when a
        /// record exists. For example, a field declared as Ns.BaseRec that holds an Ns.Pump, named
        /// feed, gives Type row BaseRec, MyType Pump and Name "feed (Pump)".
        /// </summary>
        public AdbBrowserRecordNode(AdbBaseRecord record, string name, Type recordType)
        {
            _record = record;

            String [] sname = null;
            if (recordType != null)
            {
                sname = recordType.ToString().Split(new char[] { '.' });
            } else if (_record != null)
            {
                sname = _record.GetType().ToString().Split(new char[] { '.' });
            }
            if (sname != null)
            {
                _recordType = sname[sname.Length - 1];
            } else
            {
                _recordType = null;
            }

            if (_record != null)
            {
                NodeName = name;
                string[] nameParts = _record.GetType().ToString().Split(new char[] { '.' });
                MyType = nameParts[nameParts.Length - 1];
                Name = String.Format("{0} ({1})", name, MyType);
            }
            else
            {
                isNull = true;
                NodeName = name;
                Name = name + " (null)";
                MyType = "null";
            }
            // Non-null records get the placeholder child so an expander shows before any fields
            // are read; null records stay childless.
            if (!isNull) Children.Add(new AdbBrowserNode());
        }

        private AdbBaseRecord _record { get; set; }
        private string _recordType { get; set; }

        /// <summary>
        /// Value is the record's MyGuid as text, or the text null; the setter stores into the base
        /// property, which this getter never reads.
        /// </summary>
        public override string Value { get { if (_record == null) { return "null"; } else { return _record.MyGuid.ToString(); } } set { base.Value = value; } }

        /// <summary>
        /// Rows, in order: Name, Type, Value (with unit data when UnitRow is non-zero), Output from
        /// CreatedForOutput, then for a non-null record an empty separator row and one row per
        /// child. Because children are loaded here, reading Description or Properties fills
        /// Children even when the node was never expanded.
        /// </summary>
        public override XmlElement Description
        {
            get
            {
                if (_doc == null)
                {
                    _doc = new XmlDocument();
                    _doc.LoadXml("<data/>");

                    XmlElement row = _doc.CreateElement("row");
                    _doc.DocumentElement.AppendChild(row);
                    XmlElement item = _doc.CreateElement("attr");
                    item.InnerText = "Name";
                    row.AppendChild(item);
                    item = _doc.CreateElement("val");
                    item.InnerText = NodeName;
                    row.AppendChild(item);
                    item = _doc.CreateElement("typ");
                    item.InnerText = "string";
                    row.AppendChild(item);

                    row = _doc.CreateElement("row");
                    _doc.DocumentElement.AppendChild(row);
                    item = _doc.CreateElement("attr");
                    item.InnerText = "Type";
                    row.AppendChild(item);
                    item = _doc.CreateElement("val");
                    item.InnerText = _recordType;
                    row.AppendChild(item);

                    row = _doc.CreateElement("row");
                    _doc.DocumentElement.AppendChild(row);
                    item = _doc.CreateElement("attr");
                    item.InnerText = "Value";
                    row.AppendChild(item);
                    item = _doc.CreateElement("val");
                    item.InnerText = Value;
                    row.AppendChild(item);
                    item = _doc.CreateElement("typ");
                    // typ is the text null only when neither a declared type nor a record was
                    // given.
                    item.InnerText = (_recordType == null ? "null" : MyType);
                    row.AppendChild(item);
                    if ((this.UnitRow ?? 0) != 0)
                    {
                        item = _doc.CreateElement("unit");
                        item.InnerText = this.UnitRow.Value.ToString();
                        row.AppendChild(item);
                        FillInUnits(row, (int)this.UnitRow);
                    }

                    if (_record != null)
                    {
                        row = _doc.CreateElement("row");
                        _doc.DocumentElement.AppendChild(row);
                        item = _doc.CreateElement("attr");
                        item.InnerText = "Output";
                        row.AppendChild(item);
                        item = _doc.CreateElement("val");
                        item.InnerText = _record.CreatedForOutput.ToString();
                        row.AppendChild(item);
                    }

                    if (_record != null)
                    {
                        // Does nothing when children were already loaded, because the placeholder
                        // is then gone.
                        UpdateChildren();

                        if (Children.Count > 0)
                        {
                            // The empty row, with no attr or val, separates the record's own rows
                            // from its field rows; it is skipped when there are no children.
                            row = _doc.CreateElement("row");
                            _doc.DocumentElement.AppendChild(row);
                        }

                        foreach (AdbBrowserNode child in this.Children)
                        {
                            row = _doc.CreateElement("row");
                            _doc.DocumentElement.AppendChild(row);
                            item = _doc.CreateElement("attr");
                            item.InnerText = child.NodeName;
                            row.AppendChild(item);
                            item = _doc.CreateElement("val");
                            item.InnerText = child.Value;
                            row.AppendChild(item);
                            if ((child.UnitRow ?? 0) != 0)
                            {
                                item = _doc.CreateElement("unit");
                                item.InnerText = child.UnitRow.ToString();
                                row.AppendChild(item);
                                FillInUnits(row, (int)child.UnitRow);
                            }
                            // Only a positive Output is written, for example 2 for an IO value
                            // that has a calculated result.
                            if (child.Output > 0)
                            {
                                item = _doc.CreateElement("out");
                                item.InnerText = child.Output.ToString();
                                row.AppendChild(item);
                            }
                            item = _doc.CreateElement("typ");
                            // This is an exact type test, so AdbBrowserIORealNode, though it
                            // derives from the array node, gets its plain MyType rather than
                            // "Array of".
                            if (child.GetType() == typeof(AdbBrowserArrayNode))
                            {
                                item.InnerText = String.Format("Array of {0}", child.MyType);
                            } else
                            {
                                item.InnerText = child.MyType;
                            }
                            row.AppendChild(item);
                            item = _doc.CreateElement("source");
                            item.InnerText = child.Source;
                            row.AppendChild(item);
                        }
                    }

                }
                return _doc.DocumentElement;
            }
        }

        /// <summary>
        /// Runs only while the single child is the placeholder (Name null), so fields are read at
        /// most once per node and real children are never replaced. It needs _record to be
        /// non-null; OnExpand and Description both check this first.
        /// </summary>
        private void UpdateChildren()
        {
            if (Children.Count == 1 && Children[0].Name == null)
            {
                Children.Clear();

                // clear out the old first child (marked with a null name)
                var fields = new List<System.Reflection.FieldInfo>();

                // get complete list of items
                var stk = new Stack<Type>();
                // Types are pushed from the runtime type up to, but not including, AdbBaseRecord,
                // then popped. The most basic subclass's fields therefore come first and the
                // runtime type's fields last. For example, Derived : Middle : AdbBaseRecord pushes
                // Derived then Middle and pops Middle first.
                Type recordType = _record.GetType();
                while (!(recordType == null || recordType == typeof(AdbBaseRecord)))
                {
                    stk.Push(recordType);
                    recordType = recordType.BaseType;
                }

                while (stk.Count > 0)
                {
                    recordType = stk.Pop();
                    // DeclaredOnly keeps each level from repeating inherited fields. Only public
                    // instance fields carrying AdbFieldIdent, looked up without inheritance, are
                    // kept, and only when exactly one such attribute is present.
                    var fieldslist = recordType.GetFields(System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public).Where(x => x.IsDefined(typeof(AdbFieldIdent), false));
                    foreach (var field in fieldslist)
                    {
                        var att = field.GetCustomAttributes(typeof(AdbFieldIdent), false);
                        if (att.Length == 1)
                        {
                            fields.Add(field);
                        }
                    }
                }

                foreach (var field in fields)
                {
                    var attr = field.GetCustomAttributes(typeof(AdbFieldIdent), false);
                    if (attr.Length == 1)
                    {
                        AdbFieldIdent id = (attr[0] as AdbFieldIdent);

                        string[] items = field.DeclaringType.ToString().Split(new char[] { '.' });
                        // Source is the short name of the class that declares the field; it is
                        // copied into the row's source element.
                        string source = items[items.Length - 1];

                        // Branches are tried in order and the first match wins. Any generic type
                        // other than Nullable<> is treated as a keyed collection, and its first
                        // two generic arguments become the key and value types. Nullable fields
                        // such as double? fall through to the scalar branch.
                        if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() != typeof(Nullable<>))
                        {
                            Type[] generics = field.FieldType.GetGenericArguments();
                            Children.Add(new AdbBrowserArrayNode(_record, id.Id, generics[0], generics[1], field.Name) { Source = source });
                        }
                        else if (field.FieldType == typeof(AdbIOReal))
                        {
                            string iounit;
                            // The IO node's Output is 2 only when the scalar is an AdbIOReal whose
                            // Value for Calculated at index 0 is non-null; otherwise it is 0. The
                            // unit text returned here is not used.
                            AdbIOReal iosrc = _record.ScalarValue(id.Id.ToString(), out iounit) as AdbIOReal;
                            Children.Add(new AdbBrowserIORealNode(_record, id.Id, field.Name) { Source = source, Output = ((iosrc != null) ? ((iosrc.Value(new object[] { "Calculated" }, 0) != null) ? 2 : 0) : 0) });
                        }
                        else if (field.FieldType == typeof(AdbPropertyHolder))
                        {
                            AdbPropertyHolder rec = _record.ScalarReference(id.Id.ToString()) as AdbPropertyHolder;
                            // Property holders are always given Output 2, and a null reference
                            // still gets a node, shown as (null).
                            Children.Add(new AdbPropertyHolderNode(rec, field.Name, field.FieldType) { Source = source, Output = 2 });
                        }
                        else if (field.FieldType.IsSubclassOf(typeof(AdbBaseRecord)))
                        {
                            AdbBaseRecord rec = _record.ScalarReference(id.Id.ToString()) as AdbBaseRecord;
                            Children.Add(new AdbBrowserRecordNode(rec, field.Name, field.FieldType) { Source = source, Output = (rec != null) ? rec.CreatedForOutput : 0 });
                        }
                        else
                        {
                            // propType is only a display label; any field type not listed shows as
                            // string.
                            string propType = "string";
                            if (field.FieldType == typeof(double))
                                propType = "double";
                            else if (field.FieldType == typeof(double?))
                                propType = "double?";
                            else if (field.FieldType == typeof(int))
                                propType = "int";
                            else if (field.FieldType == typeof(int?))
                                propType = "int?";
                            else if (field.FieldType == typeof(bool))
                                propType = "bool";
                            else if (field.FieldType == typeof(bool?))
                                propType = "bool?";
                            else if (field.FieldType == typeof(AdbIOReal))
                                propType = "double?";
                            string unitrow;
                            int? unitrowval = null;
                            // ScalarValue returns the value and, through unitrow, the unit row as
                            // text.
                            object propVal = _record.ScalarValue(id.Id.ToString(), out unitrow);
                            if (propVal is string)
                            {
                                // Strings over 52 characters are cut to their first 50 characters
                                // plus "...". For example, a 60-character string becomes 53
                                // characters, while a 51- or 52-character string is kept whole.
                                if (propVal.ToString().Length > 52)
                                {
                                    propVal = propVal.ToString().Substring(0, 50) + "...";
                                }
                            }
                            // Empty, "0" or non-numeric unit text leaves UnitRow null, so no unit
                            // data is written; "7" gives UnitRow 7.
                            if (!String.IsNullOrEmpty(unitrow) && unitrow != "0")
                            {
                                int val = 0;
                                if (Int32.TryParse(unitrow, out val))
                                {
                                    unitrowval = val;
                                }
                            }
                            // This leaf has a non-null Name, so it can never be taken for a
                            // placeholder by a later UpdateChildren.
                            Children.Add(new AdbBrowserNode() { Name = field.Name, NodeName = field.Name, Value = (propVal == null ? "null" : propVal.ToString()), UnitRow = unitrowval, Source = source, MyType = propType, Output = _record.IsOutput(id.Id) });
                        }
                    }
                }
            }

        }

        /// <summary>
        /// A node for a null record has no placeholder and nothing to load.
        /// </summary>
        public override void OnExpand()
        {
            if (isNull)
                return;

            UpdateChildren();
        }
    }

    /// <summary>
    /// Node for an AdbPropertyHolder reference; its values come from the holder's property table
    /// rather than from reflected fields.
    /// </summary>
    public class AdbPropertyHolderNode : AdbBrowserNode
    {
        /// <summary>
        /// Follows the same naming rules as the record node, but adds no placeholder child. The
        /// tree therefore shows no expander, and the table rows are reached only through
        /// Description.
        /// </summary>
        public AdbPropertyHolderNode(AdbPropertyHolder record, string name, Type recordType)
           {
               _record = record;

               String[] sname = null;
               if (recordType != null)
               {
                   sname = recordType.ToString().Split(new char[] { '.' });
               }
               else if (_record != null)
               {
                   sname = _record.GetType().ToString().Split(new char[] { '.' });
               }
               if (sname != null)
               {
                   _recordType = sname[sname.Length - 1];
               }
               else
               {
                   _recordType = null;
               }

               if (_record != null)
               {
                   NodeName = name;
                   string[] nameParts = _record.GetType().ToString().Split(new char[] { '.' });
                   MyType = nameParts[nameParts.Length - 1];
                   Name = String.Format("{0} ({1})", name, MyType);
               }
               else
               {
                   NodeName = name;
                   Name = name + " (null)";
                   MyType = "null";
               }
           }

        private AdbPropertyHolder _record { get; set; }
        private string _recordType { get; set; }

        public override string Value { get { if (_record == null) { return "null"; } else { return _record.MyGuid.ToString(); } } set { base.Value = value; } }

        /// <summary>
        /// Builds Name, Type and Value rows. For a non-null holder it then adds an empty separator
        /// row and one double-typed row per row of the property table.
        /// </summary>
        public override XmlElement Description
        {
            get
            {
                if (_doc == null)
                {
                    _doc = new XmlDocument();
                    _doc.LoadXml("<data/>");

                    XmlElement row = _doc.CreateElement("row");
                    _doc.DocumentElement.AppendChild(row);
                    XmlElement item = _doc.CreateElement("attr");
                    item.InnerText = "Name";
                    row.AppendChild(item);
                    item = _doc.CreateElement("val");
                    item.InnerText = NodeName;
                    row.AppendChild(item);
                    item = _doc.CreateElement("typ");
                    item.InnerText = "string";
                    row.AppendChild(item);

                    row = _doc.CreateElement("row");
                    _doc.DocumentElement.AppendChild(row);
                    item = _doc.CreateElement("attr");
                    item.InnerText = "Type";
                    row.AppendChild(item);
                    item = _doc.CreateElement("val");
                    item.InnerText = _recordType;
                    row.AppendChild(item);

                    row = _doc.CreateElement("row");
                    _doc.DocumentElement.AppendChild(row);
                    item = _doc.CreateElement("attr");
                    item.InnerText = "Value";
                    row.AppendChild(item);
                    item = _doc.CreateElement("val");
                    item.InnerText = Value;
                    row.AppendChild(item);
                    item = _doc.CreateElement("typ");
                    item.InnerText = (_recordType == null ? "null" : MyType);
                    row.AppendChild(item);

                    if (_record != null)
                    {
                        row = _doc.CreateElement("row");
                        _doc.DocumentElement.AppendChild(row);

                        // extract table - note that the contract is for the Unit names to be returned as part of the property table in the Units column
                        var table = _record.GetPropertyTable();
                        // A null table leaves only the separator row after the Value row.
                        if (table != null)
                        {
                            foreach (System.Data.DataRow dr in table.Rows)
                            {
                                row = _doc.CreateElement("row");
                                _doc.DocumentElement.AppendChild(row);
                                item = _doc.CreateElement("attr");

                                // component ID fields 
                                Guid compsrc = dr.Field<Guid>("Component");
                                string compid = "";
                                if (compsrc != Guid.Empty)
                                {
                                    if (_record.Top.RecordMap.ContainsKey(compsrc))
                                    {
                                        AdbComponent comp = (_record.Top.RecordMap[compsrc].Record) as AdbComponent;
                                        if (comp != null)
                                        {
                                            compid = comp.ID;
                                        }
                                    }
                                }
                                string wetDry = dr.Field<string>("WetDry");

                                var pb = dr.Field<double>("PressureBasis");
                                // A value equal to 1e29 is written as empty text; any other value
                                // is written in the invariant culture with its dot changed to an
                                // underscore. For example, 1.01325 gives 1_01325 and 25 gives 25.
                                string pbText = (pb == 1e29 ? "" : pb.ToString(CultureInfo.InvariantCulture).Replace('.', '_'));

                                var tb = dr.Field<double>("TempBasis");
                                string tbText = (tb == 1e29 ? "" : tb.ToString(CultureInfo.InvariantCulture).Replace('.', '_'));

                                var lvpct = dr.Field<double>("LVPct");
                                string lvpctText = (lvpct == 1e29 ? "" : lvpct.ToString(CultureInfo.InvariantCulture).Replace('.', '_'));

                                // attr joins the eight fields with commas, and empty fields leave
                                // adjacent commas. For example, name H, substream S1, phase Vap
                                // and all other fields empty give H,S1,Vap,,,,,.
                                item.InnerText = String.Format("{0},{1},{2},{3},{4},{5},{6},{7}", dr.Field<string>("Name"), dr.Field<string>("Substream"), dr.Field<string>("Phase"), compid, wetDry, pbText, tbText, lvpctText);
                                row.AppendChild(item);

                                // The value is formatted with G9 in the current culture, giving
                                // nine significant digits: 101325.123456 becomes 101325.123. A
                                // space and the unit name follow only when a string Units column
                                // exists.
                                if (table.Columns.Contains("Units") && table.Columns["Units"].DataType == typeof(string))
                                {
                                    item = _doc.CreateElement("val");
                                    item.InnerText = dr.Field<double>("Value").ToString("G9") + " " + dr.Field<string>("Units");
                                    row.AppendChild(item);
                                }
                                else
                                {
                                    item = _doc.CreateElement("val");
                                    item.InnerText = dr.Field<double>("Value").ToString("G9");
                                    row.AppendChild(item);
                                }
                                item = _doc.CreateElement("typ");
                                item.InnerText = "double";
                                row.AppendChild(item);

                                // Unit lists are added only when the table has an int UnitRow
                                // column with a non-zero value in this row.
                                if (table.Columns.Contains("UnitRow") && table.Columns["UnitRow"].DataType == typeof(int))
                                {
                                    if (dr.Field<int>("UnitRow") != 0)
                                    {
                                        item = _doc.CreateElement("unit");
                                        item.InnerText = dr.Field<int>("UnitRow").ToString();
                                        row.AppendChild(item);
                                        FillInUnits(row, dr.Field<int>("UnitRow"));
                                    }
                                }

                                item = _doc.CreateElement("source");
                                item.InnerText = "AdbPropertyHolder";
                                row.AppendChild(item);
                            }
                        }
                    }

                }
                return _doc.DocumentElement;
            }
        }
    }

    /// <summary>
    /// Node for a keyed collection that the record holds under the Array guid; it shows the entry
    /// count and one child per entry.
    /// </summary>
    public class AdbBrowserArrayNode : AdbBrowserNode
    {
        /// <summary>
        /// record must be non-null, because Elements is read here to decide on a placeholder.
        /// MyType is valueType.Name, which for a nullable type such as double? is Nullable`1 rather
        /// than the inner type's name.
        /// </summary>
        public AdbBrowserArrayNode(AdbBaseRecord record, Guid array, Type keyType, Type valueType, string name)
        {
            _record = record;
            Array = array;
            NodeName = name;
            MyType = valueType.Name;
            Name = String.Format("{0} ({1})", name, MyType);
            // An empty collection gets no placeholder, so it shows no expander.
            if (Elements.Count > 0) Children.Add(new AdbBrowserNode());
        }

        protected AdbBaseRecord _record { get; set; }
        protected Guid Array { get; set; }

        // the collection that the record holds under Array, empty where it holds none
        private IDictionary Elements { get { return (_record.ScalarReference(Array.ToString()) as IDictionary) ?? new Hashtable(); } }

        /// <summary>
        /// The count is read from the record on every call, so it follows changes to the
        /// collection.
        /// </summary>
        public override string Value { get { return Elements.Count.ToString(); } set { base.Value = value; } }

        /// <summary>
        /// Builds a Name row, then one row per entry. OnExpand runs first so entries are loaded
        /// even if the node was never expanded. These rows carry no unit, out or source elements.
        /// </summary>
        public override XmlElement Description
        {
            get
            {
                if (_doc == null)
                {
                    _doc = new XmlDocument();
                    _doc.LoadXml("<data/>");
                    AddRow("Name", NodeName, "string");
                    OnExpand();
                    foreach (AdbBrowserNode child in Children)
                    {
                        AddRow(child.NodeName, child.Value, child.MyType);
                    }
                }
                return _doc.DocumentElement;
            }
        }

        private void AddRow(string attr, string val, string typ)
        {
            XmlElement row = _doc.CreateElement("row");
            _doc.DocumentElement.AppendChild(row);
            XmlElement item = _doc.CreateElement("attr");
            item.InnerText = attr;
            row.AppendChild(item);
            item = _doc.CreateElement("val");
            item.InnerText = val;
            row.AppendChild(item);
            item = _doc.CreateElement("typ");
            item.InnerText = typ;
            row.AppendChild(item);
        }

        /// <summary>
        /// Replaces the placeholder once, with one child per dictionary entry. Each key's ToString
        /// becomes both Name and NodeName. Record values become record nodes typed by their runtime
        /// type, since the declared type passed is null. Other values, including null, become leaf
        /// nodes that show ToString or null and use the collection's MyType.
        /// </summary>
        public override void OnExpand()
        {
            if (Children.Count == 1 && Children[0].Name == null)
            {
                Children.Clear();
                foreach (DictionaryEntry element in Elements)
                {
                    string key = element.Key.ToString();
                    if (element.Value is AdbBaseRecord)
                        Children.Add(new AdbBrowserRecordNode((AdbBaseRecord)element.Value, key, null));
                    else
                        Children.Add(new AdbBrowserNode() { Name = key, NodeName = key, Value = (element.Value == null ? "null" : element.Value.ToString()), MyType = MyType });
                }
            }
        }
    }

    /// <summary>
    /// IO value node: it reuses the array node's entry handling for the same guid, but its Value is
    /// the record's scalar value under that guid rather than an entry count.
    /// </summary>
    public class AdbBrowserIORealNode : AdbBrowserArrayNode
    {
        /// <summary>
        /// Keys are typed string and values double?, so MyType is Nullable`1.
        /// </summary>
        public AdbBrowserIORealNode(AdbBaseRecord record, Guid ioId, string name) : base(record, ioId, typeof(string), typeof(double?), name)
        {
        }

        public override string Value
        {
            get
            {
                string val = null;
                if (_record != null)
                {
                    string u;
                    // The unit text from ScalarValue is not used; a null record or a null scalar
                    // gives a null Value.
                    object s =_record.ScalarValue(Array.ToString(), out u);
                    if (s != null) { val = s.ToString(); }
                }
                return val;
            }

            set
            {
                base.Value = value;
            }
        }
    }
}
