/*
 * Reads the selection's column span, counts non-empty cells, writes header, formula and fill
 * formatting, and filters or deletes defined names on a worksheet. Row blocks come from
 * EnumerateBlocks and are shared by the counting and formula passes. The asp constant serves both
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
        private const int asp = 1;

        public static RowBlock GetSelectionSpan(Application u)
        {
            // Anything selected that is not a Range makes the cast yield null, so callers get
            // null.
            Range w = u.Selection as Range;
            if (w == null)
            {
                return null;
            }

            ColumnSelection v;
            // Only the first area of a multi-area selection is used.
            v.Area = w.Areas[asp];
            int x = v.Area.Column;
            // Last column is first plus width minus one; a C:E selection gives 3 + 3 - 1 = 5.
            int y = (x + v.Area.Columns.Count) - asp;
            return new RowBlock(x, y,
                x == y
                    ? ColumnLetter(x, ref v)
                    : ColumnLetter(x, ref v) + StringPool.GetString225() + ColumnLetter(y, ref v));
        }

        public static int CountFilledCells(Application u, Worksheet v, int w, int x)
        {
            double y = 0d;
            // Each block contributes CountA over its rows between columns w and x, and the double
            // total is truncated on return.
            foreach ((int, int) ad in EnumerateBlocks(v))
            {
                int aa = ad.Item1;
                int ab = ad.Item2;
                Range ac = v.Range[v.Cells[aa, w], v.Cells[ab, x]];
                // Type.Missing fills the 29 optional arguments that the interop signature
                // requires.
                y += u.WorksheetFunction.CountA(ac, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            }

            return (int) y;
        }

        private static void WriteMergedHeader(Worksheet u, int v, int w, string x)
        {
            Range y = u.Range[u.Cells[asp, v], u.Cells[asp, w]];
            y.Merge();
            ((Range) y.Cells[asp, asp]).Value2 = x;
            SheetStyler.StyleHeader(y);
        }

        private static void FillWhite(Worksheet u, int v, int w)
        {
            // Clamping to row 1 still paints a header row on an empty sheet.
            int x = Math.Max(asp, SheetOperations.LastUsedRow(u));
            u.Range[u.Cells[asp, v], u.Cells[x, w]].Interior.Color = 16777215;
        }

        private static void WriteBlockFormulas(Worksheet u, int v, int w)
        {
            foreach ((int, int) ad in EnumerateBlocks(u))
            {
                int y = ad.Item1;
                int z = ad.Item2;
                // A block with no rows below its first row has nothing to sum and is skipped.
                if (z <= y)
                {
                    continue;
                }

                // Block rows 5..9 in column B put a formula over B6..B9 into B5, built from
                // relative A1 addresses.
                for (int aa = v; aa <= w; aa++)
                {
                    string ab = ((Range) u.Cells[y + asp, aa]).Address[false, false, XlReferenceStyle.xlA1],
                        ac = ((Range) u.Cells[z, aa]).Address[false, false, XlReferenceStyle.xlA1];
                    ((Range) u.Cells[y, aa]).Formula =
                        StringPool.GetString224() + ab + StringPool.GetString225() + ac + StringPool.GetString226();
                }

                SheetStyler.StyleTableBody(u.Range[u.Cells[y, v], u.Cells[y, w]], r => true);
                Range ak = u.Range[u.Cells[y + asp, v], u.Cells[z, w]];
                // Body rows are overwritten with zero, so the formulas read as zero until new
                // values are entered.
                ak.Value2 = 0;
                SheetStyler.StyleColumnHighlights(ak, r => false);
            }
        }

        private static IEnumerable<(Name Name, string)> GetUserNames(Worksheet u)
        {
            Workbook v = (Workbook) u.Parent;
            foreach (Name w in u.Names.Cast<Name>().Concat<Name>(v.Names.Cast<Name>()))
            {
                string x = w.Name;
                // Any sheet prefix up to '!' is dropped; with no '!' IndexOf gives -1, so the full
                // name is kept.
                string y = x.Substring(x.IndexOf('!') + asp);
                if (y.StartsWith(StringPool.GetString835(), StringComparison.Ordinal) ||
                    y.StartsWith(StringPool.GetString535(), StringComparison.Ordinal) ||
                    y.StartsWith(StringPool.GetString815(), StringComparison.Ordinal))
                {
                    continue;
                }

                yield return (w, y);
            }
        }

        private static Range TryGetRefersToRange(Name u)
        {
            try
            {
                // RefersToRange throws a COMException when a name does not point at a range, so
                // such names yield null.
                return u.RefersToRange;
            }
            catch (COMException)
            {
                return null;
            }
        }

        private static void TryDeleteName(Names u, string v)
        {
            try
            {
                // Item throws for a name that is not present, and that error is swallowed.
                u.Item(v, Type.Missing, Type.Missing).Delete();
            }
            catch (COMException)
            {
            }
        }

        private static string ColumnLetter(int u, ref ColumnSelection v)
        {
            string address = ((Range) v.Area.Worksheet.Cells[asp, u])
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
