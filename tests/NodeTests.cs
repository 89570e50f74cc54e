/*
 * Exercises the browser's node tree over the sample store. Open builds the root node from the
 * store's top record. Child expands a node and picks one child by name. Describe flattens a node's
 * name, type, value, unit row, output and source into one pipe-joined string, so a whole child
 * list can be compared at once. The two tests that write files work on a temp copy, which they
 * delete at the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using BelneLia.Adb.CsLayer;
using BelneLia.Adb.Interfaces;
using Xunit;

namespace AdbBrowser.Tests
{
    public class NodeTests
    {
        /// <summary>
        /// A relative name, so the sample must sit in the test run's working directory.
        /// </summary>
        public const string Sample = "sample.ads";

        // as MainWindow opens a file and puts its Top node in the tree
        public static AdbBrowserRecordNode Open(string path)
        {
            // For a missing or unreadable path OpenCreate returns null and TopRecord then throws,
            // which is why the unreadable case is tested through OpenCreate directly.
            IAdbTop top = AdbTop.OpenCreate(path, false, true);
            return new AdbBrowserRecordNode(top.TopRecord() as AdbBaseRecord, "Top", null);
        }

        public static AdbBrowserNode Child(AdbBrowserNode node, string name)
        {
            // Before OnExpand a node holds only a placeholder child. Tests call Child on top more
            // than once, so a second expansion must not duplicate children, or Single would throw.
            node.OnExpand();
            return node.Children.Single(c => c.NodeName == name);
        }

        static string Describe(AdbBrowserNode n)
        {
            // String.Join writes a null or empty part as nothing. For example,
            // "Stages|int|2||0|AdbFlowsheet" has no unit row.
            return String.Join("|", n.NodeName, n.MyType, n.Value, n.UnitRow, n.Output, n.Source);
        }

        [Fact]
        public void OpenShowsTopWithPlaceholderAndUnreadableFileGivesNull()
        {
            var top = Open(Sample);
            Assert.Equal("Top (AdbFlowsheet)", top.Name);
            Assert.Equal("9920caa4-7028-4307-8d4a-4d0fc3e3c155", top.Value);
            // Before expansion the only child is a placeholder whose Name is null.
            Assert.Null(Assert.Single(top.Children).Name);
            Assert.Null(AdbTop.OpenCreate("missing.ads", false, true));
        }

        [Fact]
        public void ExpandingTopListsEachFieldKind()
        {
            var top = Open(Sample);
            top.OnExpand();
            // Fields come with the base class's Description first, and Source names the declaring
            // class. Long text is cut and ends in "...". Numbers are concatenated so they take the
            // current culture's decimal separator, as the node's text does. Duty shows 1523.5, its
            // Calculated entry, ahead of the Specified 1500.
            Assert.Equal(new[]
            {
                "Description|string|Methane and water separation, two-stage flash at r...||0|AdbBlock",
                "Temperature|double|" + 318.15 + "|1|1|AdbFlowsheet",
                "Pressure|double?|" + 250.5 + "|2|0|AdbFlowsheet",
                "Stages|int|2||0|AdbFlowsheet",
                "Trays|int?|null||0|AdbFlowsheet",
                "Converged|bool|True||0|AdbFlowsheet",
                "Active|bool?|False||0|AdbFlowsheet",
                "Feed|AdbStream|8f530cd8-6346-4d08-8235-b73a7b4cec92||1|AdbFlowsheet",
                "Product|null|null||0|AdbFlowsheet",
                "Properties|AdbPropertyHolder|dbe3543a-5ede-46a5-bf88-8803ea3771e2||2|AdbFlowsheet",
                "Duty|Nullable`1|" + 1523.5 + "||2|AdbFlowsheet",
                "Components|AdbComponent|2||0|AdbFlowsheet",
            }, top.Children.Select(Describe));
            // A null record is named with "(null)" and has no children at all, not even a
            // placeholder.
            Assert.Equal("Product (null)", top.Children[8].Name);
            Assert.Empty(top.Children[8].Children);
            // A collection field's type row reads "Array of" plus the element type.
            Assert.Equal("Array of AdbComponent", top.Description.SelectSingleNode("row[attr='Components']/typ").InnerText);
        }

        [Fact]
        public void ExpandingArrayListsRecordsAndIORealListsItsValues()
        {
            var top = Open(Sample);
            var components = Child(top, "Components");
            Assert.Equal("Components (AdbComponent)", components.Name);
            components.OnExpand();
            Assert.Equal(new[] { "WATER (AdbComponent)", "METHANE (AdbComponent)" }, components.Children.Select(c => c.Name));
            Assert.Equal("METHANE", Child(components.Children[1], "ID").Value);
            // The collection's description has a Name row and then one row per item, keyed by the
            // item names.
            Assert.Equal(new[] { "Name", "WATER", "METHANE" }, components.Description.SelectNodes("row/attr").Cast<XmlNode>().Select(n => n.InnerText));

            var duty = Child(top, "Duty");
            duty.OnExpand();
            // Duty's children are its entries by kind, in file order, each typed Nullable`1, with
            // output 0 and an empty source.
            Assert.Equal(new[] { "Specified|Nullable`1|1500||0|", "Calculated|Nullable`1|" + 1523.5 + "||0|" }, duty.Children.Select(Describe));
        }

        [Fact]
        public void NodeWithUnitRowListsItsUnitsFromTheTable()
        {
            var temperature = Child(Open(Sample), "Temperature");
            XmlNode value = temperature.Description.SelectSingleNode("row[attr='Value']");
            // The unit row stays 1 while the selected index among the listed units is 0.
            Assert.Equal("1", value.SelectSingleNode("unit").InnerText);
            Assert.Equal("0", value.SelectSingleNode("UnitValue/@index").Value);
            Assert.Equal(new[] { "K", "C", "F" }, value.SelectNodes("UnitValues/UVal/@name").Cast<XmlNode>().Select(n => n.Value));
        }

        [Fact]
        public void SaveAsWritesAFileThatReopensToTheSameTree()
        {
            // GetTempFileName already creates an empty file, and PurgeCache overwrites it with the
            // renamed document.
            string path = Path.GetTempFileName();
            IAdbTop top = AdbTop.OpenCreate(Sample, false, true);
            top.Rename(path);
            top.PurgeCache();
            Assert.Equal(Open(Sample).Description.OuterXml, Open(path).Description.OuterXml);
            File.Delete(path);
        }

        [Fact]
        public void CompactDropsUnreachedRecordsOnly()
        {
            string path = Path.GetTempFileName();
            // The overwrite flag is needed because the temp file already exists.
            File.Copy(Sample, path, true);
            var top = AdbTop.OpenCreate(path, false, true);
            // Exactly one record is not reached from the top through ref or Component attributes,
            // so 7 records become 6. A second Compact has nothing left to drop and returns 0.
            Assert.Equal(1, top.Compact());
            var reopened = AdbTop.OpenCreate(path, false, true);
            Assert.Equal(6, reopened.RecordMap.Count);
            Assert.False(reopened.RecordMap.ContainsKey(new Guid("2878369a-5800-43ca-b125-680a75fd7794")));
            Assert.Equal(0, reopened.Compact());
            File.Delete(path);
        }
    }
}
