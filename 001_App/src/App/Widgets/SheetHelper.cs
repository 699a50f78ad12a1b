/*
 * Reads and formats worksheet content through Excel Interop. ReadColumns walks a selection and
 * pairs each distinct column's first selected cell, used as the caption, with the cell directly
 * below it, used as the value. HasSheet looks up a worksheet by name. The private writers format a
 * two-column block in columns A and B: WriteTitleRow merges one row into a title, and
 * WriteLabelRow fills a label row, each passing edge styling to ApplyMediumBorder or
 * ApplyThinBorders. IsNonZero reads a cell's raw number with a small tolerance. CreateSheet
 * builds a new sheet from ReadColumns' entries with these writers.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Office.Interop.Excel;

namespace App.Widgets
{
    internal static class SheetHelper
    {
        /// <summary>
        /// Only the first cell met in each column counts, in area order and then cell order. A
        /// selection B2:C3 gives entries from B2 and C2, with values from B3 and C3; a later area
        /// that touches column B adds nothing.
        /// </summary>
        public static List<Notice> ReadColumns(Range range)
        {
            Worksheet sheet = range.Worksheet;
            List<Notice> columns = new List<Notice>();
            HashSet<int> seenColumns = new HashSet<int>();
            foreach (Range area in range.Areas)
            foreach (Range cell in area.Cells)
                if (seenColumns.Add(cell.Column))
                {
                    // Text is the displayed text; when it isn't a string the pooled fallback is
                    // used, and both caption and value are trimmed.
                    string caption = (cell.Text as string ?? App.Text.StringPool.GetString18()).Trim();
                    string value = (((Range)sheet.Cells[cell.Row + 1, cell.Column]).Text as string ?? App.Text.StringPool.GetString18()).Trim();
                    // A blank caption is replaced by the cell's relative A1 address, such as C2,
                    // so every entry still has a label.
                    columns.Add(new Notice(
                        cell.Column,
                        caption.Length == 0 ? ((string)cell.Address[false, false, XlReferenceStyle.xlA1] ?? App.Text.StringPool.GetString18()) : caption,
                        value));
                }
            return columns;
        }

        public static bool HasSheet(Workbook workbook, string sheetName)
        {
            // Only the requested name is trimmed, and case is ignored, so " Data " matches a sheet
            // named DATA.
            return workbook.Worksheets.Cast<Worksheet>().Any(sheet => string.Equals(sheet.Name, sheetName.Trim(), System.StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Adds a sheet after the source, titled with the new name above a label row with the
        /// source's name, then one bordered row per entry: the caption in A and the value in B, as
        /// a number when the text reads as one. The result holds the new name, the entry count,
        /// the count of entries with a non-zero value and the captions of the others.
        /// </summary>
        public static ReleaseInfo CreateSheet(Application app, Worksheet source, List<Notice> columns, string sheetName)
        {
            Worksheet sheet = (Worksheet)((Workbook)source.Parent).Worksheets.Add(System.Type.Missing, source);
            sheet.Name = sheetName;
            WriteTitleRow(sheet, 1, sheetName, 14);
            WriteLabelRow(sheet, 2, source.Name);
            List<string> withoutValue = new List<string>();
            int row = 3;
            foreach (Notice column in columns)
            {
                sheet.Cells[row, 1].Value2 = column.Caption();
                sheet.Cells[row, 2].Value2 = double.TryParse(column.Value, NumberStyles.Number, CultureInfo.CurrentCulture, out double number) ? (object)number : column.Value;
                if (!IsNonZero(sheet, row, 2))
                    withoutValue.Add(column.Caption());
                row++;
            }
            ApplyThinBorders(sheet.Range[sheet.Cells[3, 1], sheet.Cells[row - 1, 2]]);
            return new ReleaseInfo(sheet.Name, columns.Count, columns.Count - withoutValue.Count, withoutValue);
        }

        private static bool IsNonZero(Worksheet sheet, int row, int column)
        {
            object value = ((Range)sheet.Cells[row, column]).Value2;
            // Value2 holds numbers as double, so text, booleans and empty cells give false, and
            // magnitudes up to 1e-12 count as zero.
            return value is double number ? System.Math.Abs(number) > 1e-12 : false;
        }

        private static void WriteTitleRow(Worksheet sheet, int row, string title, int fontSize)
        {
            // The range is merged first, so the title goes into the top-left cell of the merged
            // area.
            Range titleRange = sheet.Range[sheet.Cells[row, 1], sheet.Cells[row, 2]];
            titleRange.Merge();
            titleRange.Cells[1, 1].Value2 = title;
            titleRange.Font.Bold = true;
            titleRange.Font.Size = fontSize;
            titleRange.WrapText = true;
            titleRange.HorizontalAlignment = XlHAlign.xlHAlignCenter;
            titleRange.VerticalAlignment = XlVAlign.xlVAlignCenter;
            foreach (XlBordersIndex edge in new[] { XlBordersIndex.xlEdgeLeft, XlBordersIndex.xlEdgeRight, XlBordersIndex.xlEdgeTop, XlBordersIndex.xlEdgeBottom })
                ApplyMediumBorder(titleRange.Borders[edge]);
        }

        private static void WriteLabelRow(Worksheet sheet, int row, string text)
        {
            sheet.Cells[row, 1].Value2 = App.Text.StringPool.GetString26();
            sheet.Cells[row, 2].Value2 = text;
            Range labelRange = sheet.Range[sheet.Cells[row, 1], sheet.Cells[row, 2]];
            labelRange.Font.Bold = true;
            labelRange.HorizontalAlignment = XlHAlign.xlHAlignCenter;
            ApplyThinBorders(labelRange);
        }

        private static void ApplyThinBorders(Range range)
        {
            foreach (XlBordersIndex edge in new[] { XlBordersIndex.xlEdgeLeft, XlBordersIndex.xlEdgeRight, XlBordersIndex.xlEdgeTop, XlBordersIndex.xlEdgeBottom, XlBordersIndex.xlInsideVertical, XlBordersIndex.xlInsideHorizontal })
            {
                // A one-row range has no inner horizontal edge, so that border is skipped.
                if (edge == XlBordersIndex.xlInsideHorizontal && range.Rows.Count == 1)
                    continue;
                Border border = range.Borders[edge];
                border.LineStyle = XlLineStyle.xlContinuous;
                border.Weight = XlBorderWeight.xlThin;
            }
        }

        private static void ApplyMediumBorder(Border border)
        {
            border.LineStyle = XlLineStyle.xlContinuous;
            border.Weight = XlBorderWeight.xlMedium;
        }
    }
}
