/*
 * Reads the selection's column span, counts non-empty cells, writes header, formula and fill
 * formatting, and filters or deletes defined names on a worksheet. Row blocks come from
 * EnumerateBlocks and are shared by the counting and formula passes. The FirstIndex constant serves both
 * as Excel's 1-based first index and as a one-row or one-column offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using App.Text;
using Microsoft.Office.Interop.Excel;

namespace App.Excel
{
    internal static partial class ExcelHelper
    {
        private const int FirstIndex = 1;

        public static RowBlock GetSelectionSpan(Application application)
        {
            // Anything selected that is not a Range makes the cast yield null, so callers get
            // null.
            Range selection = application.Selection as Range;
            if (selection == null)
            {
                return null;
            }

            ColumnSelection selected;
            // Only the first area of a multi-area selection is used.
            selected.Area = selection.Areas[FirstIndex];
            int firstColumn = selected.Area.Column;
            // Last column is first plus width minus one; a C:E selection gives 3 + 3 - 1 = 5.
            int lastColumn = firstColumn + selected.Area.Columns.Count - FirstIndex;
            return new RowBlock(firstColumn, lastColumn,
                firstColumn == lastColumn
                    ? ColumnLetter(firstColumn, ref selected)
                    : ColumnLetter(firstColumn, ref selected) + StringPool.GetString225() + ColumnLetter(lastColumn, ref selected));
        }

        public static int CountFilledCells(Application application, Worksheet sheet, int firstColumn, int lastColumn)
        {
            double count = 0d;
            // Each block contributes CountA over its rows between firstColumn and lastColumn, and the double
            // total is truncated on return.
            foreach ((int, int) block in EnumerateBlocks(sheet))
            {
                int firstRow = block.Item1;
                int lastRow = block.Item2;
                Range cells = sheet.Range[sheet.Cells[firstRow, firstColumn], sheet.Cells[lastRow, lastColumn]];
                // Type.Missing fills the 29 optional arguments that the interop signature
                // requires.
                count += application.WorksheetFunction.CountA(cells, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            }

            return (int) count;
        }

        private static void WriteMergedHeader(Worksheet sheet, int firstColumn, int lastColumn, string title)
        {
            Range header = sheet.Range[sheet.Cells[FirstIndex, firstColumn], sheet.Cells[FirstIndex, lastColumn]];
            header.Merge();
            ((Range) header.Cells[FirstIndex, FirstIndex]).Value2 = title;
            SheetStyler.StyleHeader(header);
        }

        private static void FillWhite(Worksheet sheet, int firstColumn, int lastColumn)
        {
            // Clamping to row 1 still paints a header row on an empty sheet.
            int lastRow = Math.Max(FirstIndex, SheetOperations.LastUsedRow(sheet));
            sheet.Range[sheet.Cells[FirstIndex, firstColumn], sheet.Cells[lastRow, lastColumn]].Interior.Color = SheetStyler.WhiteColor;
        }

        private static void WriteBlockFormulas(Worksheet sheet, int firstColumn, int lastColumn)
        {
            foreach ((int, int) block in EnumerateBlocks(sheet))
            {
                int firstRow = block.Item1;
                int lastRow = block.Item2;
                // A block with no rows below its first row has nothing to sum and is skipped.
                if (lastRow <= firstRow)
                {
                    continue;
                }

                // Block rows 5..9 in column B put a formula over B6..B9 into B5, built from
                // relative A1 addresses.
                for (int column = firstColumn; column <= lastColumn; column++)
                {
                    string firstAddress = ((Range) sheet.Cells[firstRow + FirstIndex, column]).Address[false, false, XlReferenceStyle.xlA1],
                        lastAddress = ((Range) sheet.Cells[lastRow, column]).Address[false, false, XlReferenceStyle.xlA1];
                    ((Range) sheet.Cells[firstRow, column]).Formula =
                        StringPool.GetString224() + firstAddress + StringPool.GetString225() + lastAddress + StringPool.GetString226();
                }

                SheetStyler.StyleTableBody(sheet.Range[sheet.Cells[firstRow, firstColumn], sheet.Cells[firstRow, lastColumn]], r => true);
                Range body = sheet.Range[sheet.Cells[firstRow + FirstIndex, firstColumn], sheet.Cells[lastRow, lastColumn]];
                // Body rows are overwritten with zero, so the formulas read as zero until new
                // values are entered.
                body.Value2 = 0;
                SheetStyler.StyleColumnHighlights(body, r => false);
            }
        }

        private static IEnumerable<(Name Name, string)> GetUserNames(Worksheet sheet)
        {
            Workbook workbook = (Workbook) sheet.Parent;
            foreach (Name name in sheet.Names.Cast<Name>().Concat<Name>(workbook.Names.Cast<Name>()))
            {
                string fullName = name.Name;
                // Any sheet prefix up to '!' is dropped; with no '!' IndexOf gives -1, so the full
                // name is kept.
                string shortName = fullName.Substring(fullName.IndexOf('!') + FirstIndex);
                if (shortName.StartsWith(StringPool.GetString835(), StringComparison.Ordinal) ||
                    shortName.StartsWith(StringPool.GetString535(), StringComparison.Ordinal) ||
                    shortName.StartsWith(StringPool.GetString815(), StringComparison.Ordinal))
                {
                    continue;
                }

                yield return (name, shortName);
            }
        }

        private static Range TryGetRefersToRange(Name name)
        {
            try
            {
                // RefersToRange throws a COMException when a name does not point at a range, so
                // such names yield null.
                return name.RefersToRange;
            }
            catch (COMException)
            {
                return null;
            }
        }

        private static void TryDeleteName(Names names, string name)
        {
            try
            {
                // Item throws for a name that is not present, and that error is swallowed.
                names.Item(name, Type.Missing, Type.Missing).Delete();
            }
            catch (COMException)
            {
            }
        }

        private static string ColumnLetter(int column, ref ColumnSelection selected)
        {
            string address = ((Range) selected.Area.Worksheet.Cells[FirstIndex, column])
                .Address[false, false, XlReferenceStyle.xlA1];
            // The row-1 address of column 28 is "AB1", so trimming the '1' leaves "AB".
            return (address ?? StringPool.GetString18()).TrimEnd('1');
        }

        [StructLayout(LayoutKind.Auto)] private struct ColumnSelection
        {
            public Range Area;
        }
    }
}
