// Stand-in for ExtendedGrid's export code (not available here): writes rows of text to a CSV file or to an .xlsx workbook.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace ExtendedGrid.Core.Classes
{
    public static class TableWriter
    {
        // UTF-8 with a byte order mark, so that Excel reads it as UTF-8; CRLF line ends.
        public static void WriteCsv(string file, IList<string[]> rows)
        {
            using (StreamWriter writer = new StreamWriter(file, false, new UTF8Encoding(true)))
            {
                writer.NewLine = "\r\n";
                foreach (string[] row in rows)
                {
                    writer.WriteLine(string.Join(",", row.Select(Quote)));
                }
            }
        }

        // One worksheet named after the title, each value an inline string cell.
        public static void WriteXlsx(string file, string title, IList<string[]> rows)
        {
            using (SpreadsheetDocument document = SpreadsheetDocument.Create(file, SpreadsheetDocumentType.Workbook))
            {
                WorkbookPart workbookPart = document.AddWorkbookPart();
                WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                SheetData sheetData = new SheetData();

                for (int r = 0; r < rows.Count; r++)
                {
                    Row row = new Row { RowIndex = (uint)(r + 1) };
                    for (int c = 0; c < rows[r].Length; c++)
                    {
                        Text text = new Text(CleanXml(rows[r][c])) { Space = SpaceProcessingModeValues.Preserve };
                        row.Append(new Cell
                        {
                            CellReference = ColumnName(c) + (r + 1),
                            DataType = CellValues.InlineString,
                            InlineString = new InlineString(text)
                        });
                    }
                    sheetData.Append(row);
                }

                worksheetPart.Worksheet = new Worksheet(sheetData);
                workbookPart.Workbook = new Workbook(new Sheets(new Sheet
                {
                    Id = workbookPart.GetIdOfPart(worksheetPart),
                    SheetId = 1,
                    Name = SheetName(title)
                }));
            }
        }

        private static string Quote(string value)
        {
            if (value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
            {
                return value;
            }
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        // Excel's sheet names: at most 31 characters, none of []:*?/\ and not empty.
        private static string SheetName(string title)
        {
            string name = new string((title ?? "").Where(ch => "[]:*?/\\".IndexOf(ch) < 0).ToArray());
            if (name.Length > 31)
            {
                name = name.Substring(0, 31);
            }
            return name.Trim() == "" ? "Sheet1" : name;
        }

        // 0 -> A, 25 -> Z, 26 -> AA.
        private static string ColumnName(int index)
        {
            string name = "";
            for (int n = index + 1; n > 0; n = (n - 1) / 26)
            {
                name = (char)('A' + (n - 1) % 26) + name;
            }
            return name;
        }

        // Drops control characters that XML cannot hold.
        private static string CleanXml(string value)
        {
            return new string(value.Where(ch => ch >= ' ' || ch == '\t' || ch == '\n' || ch == '\r').ToArray());
        }
    }
}
