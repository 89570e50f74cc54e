/*
 * Checks the rows that a selected node gives to the property grid. Each row is flattened into its
 * five grid columns, so that header rows, field rows and property-table rows can be compared as
 * strings.
 */
using System;
using System.Linq;
using System.Xml;
using Xunit;

namespace AdbBrowser.Tests
{
    public class PropertiesTests
    {
        // a row as the grid's columns show it: Attribute, Value, Type, Output, Source
        static string Row(XmlNode row)
        {
            // A row without one of these elements gives null, which Join writes as an empty
            // column.
            return String.Join("|", new[] { "attr", "val", "typ", "out", "source" }.Select(c => row.SelectSingleNode(c)?.InnerText));
        }

        [Fact]
        public void SelectedNodesGiveTheirRowsToTheGrid()
        {
            var top = NodeTests.Open(NodeTests.Sample);
            top.OnExpand();
            XmlNodeList rows = top.Properties;
            // Four header rows and then an empty separator row come before the 12 field rows. That
            // puts Description at 5, Temperature at 6, Pressure at 7 and Duty at 15, for 17 rows
            // in all.
            Assert.Equal(new[] { "Name|Top|string||", "Type|AdbFlowsheet|||", "Value|9920caa4-7028-4307-8d4a-4d0fc3e3c155|AdbFlowsheet||", "Output|0|||", "||||" },
                rows.Cast<XmlNode>().Take(5).Select(Row));
            Assert.Equal("Temperature|" + 318.15 + "|double|1|AdbFlowsheet", Row(rows[6]));
            Assert.Equal("Duty|" + 1523.5 + "|Nullable`1|2|AdbFlowsheet", Row(rows[15]));
            Assert.Equal(17, rows.Count);
            Assert.Equal(new[] { "kPa", "bar", "psia" }, rows[7].SelectNodes("UnitValues/UVal/@name").Cast<XmlNode>().Select(n => n.Value));

            var holder = NodeTests.Child(top, "Properties");
            // After the first four rows, each row is one property-table row. Its value is written
            // with G9, a space and the Units text, so an empty unit leaves a trailing space.
            Assert.Equal(new[]
            {
                "TEMP,MIXED,Vapor,,,,,|" + 318.15.ToString("G9") + " K|double||AdbPropertyHolder",
                "MOLEFRAC,MIXED,Liquid,NITROGEN,Wet,101_325,,5|" + 0.25.ToString("G9") + " |double||AdbPropertyHolder",
            }, holder.Properties.Cast<XmlNode>().Skip(4).Select(Row));
            Assert.Equal("1", holder.Properties[4].SelectSingleNode("unit").InnerText);
            // Only the first property row has a unit element; the second has none.
            Assert.Null(holder.Properties[5].SelectSingleNode("unit"));
        }
    }
}
