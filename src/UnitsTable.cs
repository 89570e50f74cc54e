/*
 * Loads unit conversion rows from the embedded rcunits resource, once, in the UnitsTable static
 * constructor, and converts values between a stored unit and a chosen display unit for WPF
 * multi-bindings. Each row is a header line followed by one line per unit, giving a name and
 * linear factors A and B. Rows are stored in their table order starting at slot 1, the index used
 * by nodes' UnitRow values and by the converter. UnitConverter keeps the unit chosen by its last
 * Convert so that ConvertBack can reverse it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.IO;
using System.Globalization;

namespace AdbBrowser
{
    /// <summary>
    /// Parses a line of the form name [A [B]] split on spaces; A defaults to 1 and B to 0, and
    /// numbers are read in the invariant culture. For example, "x 2 10" gives A 2 and B 10, and a
    /// stored value v shows as (v - B) / A.
    /// </summary>
    public class UnitConv
    {
        public string Name { get; set; }
        public double A { get; set; }
        public double B { get; set; }
        public static char[] sep = new char[] {' '};
        public UnitConv(string line)
        {
            A = 1;
            B = 0;
            string[] items = line.Split(sep, StringSplitOptions.RemoveEmptyEntries);
            Name = items[0];
            if (items.Length > 1) { A = Double.Parse(items[1], System.Globalization.CultureInfo.InvariantCulture); }
            if (items.Length > 2) { B = Double.Parse(items[2], System.Globalization.CultureInfo.InvariantCulture); }
        }
    }

    public class UnitRow
    {
        public int RowNumber { get; set; }
        public string Name { get; set; }
        public Dictionary<string, UnitConv> Conversions { get; set; }
        public UnitConv[] Columns { get; set; }

        /// <summary>
        /// The header holds the row number, the unit count and the name; exactly that many
        /// following lines are read from sr as units. A repeated unit name keeps both entries in
        /// Columns but only the later one in Conversions.
        /// </summary>
        public UnitRow(string line, StreamReader sr)
        {

            string[] items = line.Split(UnitConv.sep, StringSplitOptions.RemoveEmptyEntries);
            RowNumber = Int32.Parse(items[0]);
            int numInRow = Int32.Parse(items[1]);
            Name = items[2];
            Columns = new UnitConv[numInRow];
            Conversions = new Dictionary<string, UnitConv>();
            for (int i = 0; i < numInRow; i++)
            {
                line = sr.ReadLine();
                Columns[i] = new UnitConv(line);
                Conversions[Columns[i].Name] = Columns[i];
            }
        }
    }

    public class UnitsTable
    {
        static UnitsTable()
        {
            byte[] data = Properties.Resources.rcunits;
            MemoryStream ms = new MemoryStream(data);
            StreamReader sr = new StreamReader(ms);

            // find ADD UNITS
            string line = "";
            // The resource must contain a line starting with ADD UNITS, and a line starting with
            // ENDTABLE after it.
            while (!line.StartsWith("ADD UNITS"))
            {
                line = sr.ReadLine();
            }

            // ADD UNITS
            line = sr.ReadLine();
            string[] items = line.Split(UnitConv.sep, StringSplitOptions.RemoveEmptyEntries);
            // The array size is the first plus the third number on the line after ADD UNITS. For
            // example, 10 and 5 give lastRow 15 and 16 slots, with slot 0 left empty.
            int lastRow = Int32.Parse(items[0]) + Int32.Parse(items[2]);
            Rows = new UnitRow[lastRow + 1];
            int rowNum = 1;
            NamedRows = new Dictionary<string, UnitRow>();

            while (true)
            {
                line = sr.ReadLine();
                if (line.StartsWith("ENDTABLE"))
                {
                    break;
                }
                // In an #IFDEF block the lines up to and including #ELSE are skipped and the
                // alternative lines are read; an #ENDIF line is skipped.
                if (line.StartsWith("#IFDEF"))
                {
                    while (!line.StartsWith("#ELSE"))
                    {
                        line = sr.ReadLine();
                    }
                    line = sr.ReadLine();
                }
                if (line.StartsWith("#ENDIF"))
                {
                    line = sr.ReadLine();
                }
                UnitRow uRow = new UnitRow(line, sr);
                // Slots are filled in order of appearance, not by the row number in each header.
                Rows[rowNum] = uRow;
                NamedRows[uRow.Name] = uRow;
                rowNum++;
            }

            // Every row starts with unit set 1.
            CurrentUnitsSet = new int[lastRow + 1];
            for (int i = 1; i <= lastRow; ++i)
            {
                CurrentUnitsSet[i] = 1;
            }
        }


        public static UnitRow[] Rows { get; set; }
        public static Dictionary<string, UnitRow> NamedRows { get; set; }

        public static int[] CurrentUnitsSet { get; set; }
    }


    public class UnitConverter : IMultiValueConverter
    {
        private UnitConv _shown;

        /// <summary>
        /// values hold the stored value text, the column index and the row index. The stored value
        /// v is mapped to the shown unit as (v - B) / A; for example, A 2 and B 10 turn 30 into 10.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string sval = null;
            _shown = null;

            if (values != null && values[0] != DependencyProperty.UnsetValue)
            {
                sval = (string) values[0];
            }

            // Unless there are exactly three set values, the raw text is returned. Unparsable
            // numbers also return it and leave _shown null.
            if (values == null || values.Length != 3 || values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue || values[2] == DependencyProperty.UnsetValue) return sval;

            double dval;
            int si, di;
            
            if (Double.TryParse((string) values[0], NumberStyles.Any, CultureInfo.CurrentCulture, out dval) && 
                Int32.TryParse((string) values[1], out si) && Int32.TryParse((string) values[2], out di))
            {
                UnitConv c = UnitsTable.Rows[di].Columns[si];
                _shown = c;
                sval = ((dval - c.B) / c.A).ToString();
            }
            return sval;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            object[] ret = new object[] { Binding.DoNothing, Binding.DoNothing, Binding.DoNothing };
            double dval;
            if (value != null && value != DependencyProperty.UnsetValue && Double.TryParse((string)value, out dval))
            {
                // Reverses the last Convert: shown 10 with A 2 and B 10 gives 30. Only the first
                // binding is updated; the index bindings get DoNothing.
                ret[0] = (_shown == null ? dval : dval * _shown.A + _shown.B).ToString();
            }
            return ret;
        }

    }
}
