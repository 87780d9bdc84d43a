// Stand-in for ExtendedGrid's ExtendedDataGrid (not available here): holds items and columns and exports them to an Excel or CSV file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Data;
using ExtendedGrid.Classes;
using ExtendedGrid.Core.Classes;
using ExtendedGrid.Microsoft.Windows.Controls;

namespace ExtendedGrid.ExtendedGridControl
{
    public class ExtendedDataGrid
    {
        public IEnumerable ItemsSource { get; set; }
        public List<DataGridTextColumn> Columns { get; } = new List<DataGridTextColumn>();

        // The table style is ignored: the sheet is written as plain cells.
        public void ExportToExcel(string title, string file, ExcelTableStyle style, bool showColumnHeaders)
        {
            TableWriter.WriteXlsx(file, title, GetRows(showColumnHeaders));
        }

        // A CSV file has no place for the title, so it is not written.
        public void ExportToCsv(string title, string file, bool showColumnHeaders)
        {
            TableWriter.WriteCsv(file, GetRows(showColumnHeaders));
        }

        private List<string[]> GetRows(bool showColumnHeaders)
        {
            List<string[]> rows = new List<string[]>();

            if (showColumnHeaders)
            {
                rows.Add(Columns.ConvertAll(column => Convert.ToString(column.Header)).ToArray());
            }

            if (ItemsSource != null)
            {
                foreach (object item in ItemsSource)
                {
                    rows.Add(Columns.ConvertAll(column => GetValue(item, column)).ToArray());
                }
            }

            return rows;
        }

        // Follows the binding's property path on the item; a missing property or null gives "".
        private static string GetValue(object item, DataGridTextColumn column)
        {
            Binding binding = column.Binding as Binding;
            if (binding == null)
            {
                return "";
            }

            object value = item;
            string path = binding.Path == null ? "" : binding.Path.Path;

            if (path != "" && path != ".")
            {
                foreach (string name in path.Split('.'))
                {
                    PropertyInfo property = value?.GetType().GetProperty(name);
                    value = property?.GetValue(value, null);
                }
            }

            return Convert.ToString(value);
        }
    }
}
