// =============================================================================
//  FILE    : XC_Formatting.cs
//  PURPOSE : Centralised Excel range-formatting helpers.
// =============================================================================

using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;
using App.Text;

namespace App.Excel {
    using Excel = Microsoft.Office.Interop.Excel;

    internal static class SheetStyler {
        public const int OptionOne = 1;
        public const int OptionTwo = 2;
        public const int OptionThree = 3;

        // Preferred font names
        public const string FontName = "Bahnschrift SemiCondensed";
        public const string FontNameLight = "Bahnschrift Light SemiCondensed";
        public const string FontNameSemiBold = "Bahnschrift SemiBold SemiConden";

        // ---- Header styling -------------------------------------------------------

        public const XlBorderWeight ThickBorderWeight = XlBorderWeight.xlThick;

        /// <summary>
        /// Fills the range with the header green, sets 11-point white text centred both ways, and
        /// draws medium white left and right edges so that headers placed side by side stay
        /// visually separate.
        /// </summary>
        public static void StyleHeader(Excel.Range u) {
            u.Interior.Color = HeaderGreen;
            SetFont(u, StringPool.FK(), 11d, WhiteColor);
            u.HorizontalAlignment = XlHAlign.xlHAlignCenter;
            u.VerticalAlignment = XlVAlign.xlVAlignCenter;
            SetBorder(u, XlBordersIndex.xlEdgeLeft, WhiteColor, XlBorderWeight.xlMedium);
            SetBorder(u, XlBordersIndex.xlEdgeRight, WhiteColor, XlBorderWeight.xlMedium);
        }

        // ---- Shaded header rows ---------------------------------------------------

        public static void ShadeRowsByPredicate(Excel.Worksheet u, int v, int w, Func<int, bool> x) {
            // Shades rows 2 and 3 of each column from v to w, both ends included, with one of two
            // mint tints chosen per column by the predicate. If v is greater than w, nothing is
            // shaded, but the range calls below still span the two columns.
            for (int z = v; z <= w; z++) {
                ((Excel.Range)u.Range[u.Cells[2, z], u.Cells[3, z]]).Interior.Color = x(z) ? MintTint : PaleMint;
            }
            // Row 2 holds the label line, so its text wraps, while row 3 gets the same 8.5-point
            // size in grey as a secondary line.
            Excel.Range ak = u.Range[u.Cells[2, v], u.Cells[2, w]];
            SetFont(ak, StringPool.Fk(), 8.5, HeaderGreen);
            ak.WrapText = true;
            Excel.Range y = u.Range[u.Cells[3, v], u.Cells[3, w]];
            SetFont(y, StringPool.FL(), 8.5, GrayTextColor);
            Excel.Range at = u.Range[u.Cells[2, v], u.Cells[3, w]];
            at.HorizontalAlignment = XlHAlign.xlHAlignCenter;
            at.VerticalAlignment = XlVAlign.xlVAlignCenter;
            // Inside vertical borders are drawn only when the block spans more than one column,
            // because a single column has no inside edge to style.
            SetBorder(at, XlBordersIndex.xlInsideVertical, WhiteColor, XlBorderWeight.xlThin, v < w);
            SetBorder(y, XlBordersIndex.xlEdgeBottom, MidGreen, XlBorderWeight.xlMedium);
        }

        // ---- Table body styling ---------------------------------------------------

        public static void StyleTableBody(Excel.Range u, Func<Excel.Range, bool> v) {
            // The base style is applied to the whole range first, and the per-cell loop below
            // overrides only the cells the predicate rejects. This order must be kept, or the
            // overrides would be painted over.
            u.Interior.Color = MintTint;
            SetFont(u, StringPool.FK(), 10d, HeaderGreen);
            u.HorizontalAlignment = XlHAlign.xlHAlignCenter;
            u.VerticalAlignment = XlVAlign.xlVAlignCenter;
            SetBorder(u, XlBordersIndex.xlEdgeTop, SoftGreenBorder, XlBorderWeight.xlThin);
            SetBorder(u, XlBordersIndex.xlEdgeBottom, SoftGreenBorder, XlBorderWeight.xlThin);
            SetBorder(u, XlBordersIndex.xlInsideVertical, MintTint, XlBorderWeight.xlThin, u.Columns.Count > 1);
            // Cells for which the predicate returns false become white with dark text and a full
            // thin box on all four outer edges. Cells that pass keep the mint fill and only the
            // range-level borders.
            foreach (Excel.Range x in u.Cells) {
                if (!v(x)) {
                    x.Interior.Color = WhiteColor;
                    SetFont(x, StringPool.Fk(), 10d, DarkTextColor);
                    foreach (XlBordersIndex aa in AllEdges) {
                        SetBorder(x, aa, SoftGreenBorder, XlBorderWeight.xlThin);
                    }
                }
            }
            // Number formats are set last, per column, from each column's top cell.
            FormatColumnNumbers(u);
        }

        public static void StyleColumnHighlights(Excel.Range u, Func<Excel.Range, bool> v) {
            u.Interior.Color = WhiteColor;
            SetFont(u, StringPool.Fk(), 9.5, DarkTextColor);
            u.HorizontalAlignment = XlHAlign.xlHAlignCenter;
            u.VerticalAlignment = XlVAlign.xlVAlignCenter;
            SetBorder(u, XlBordersIndex.xlInsideHorizontal, LightGrayGreen, XlBorderWeight.xlThin, u.Rows.Count > 1);
            SetBorder(u, XlBordersIndex.xlInsideVertical, PaleGrayGreen, XlBorderWeight.xlThin, u.Columns.Count > 1);
            SetBorder(u, XlBordersIndex.xlEdgeBottom, BorderGray, XlBorderWeight.xlThin);
            // The predicate is tested once per whole column. Matching columns change only their
            // fill and font colour, so the borders drawn above stay in place.
            foreach (Excel.Range x in u.Columns) {
                if (v(x)) {
                    x.Interior.Color = OffWhite;
                    x.Font.Color = GreenFontColor;
                }
            }
            FormatColumnNumbers(u);
        }

        public static void ApplyEdgeBorders(Excel.Worksheet u, int v, int w, int x) {
            // The block runs from row 2 down to row x and from column v to column w. Only its
            // outer left and right edges get the thick accent line.
            Excel.Range ac = u.Range[u.Cells[2, v], u.Cells[x, w]];
            SetBorder(ac, XlBordersIndex.xlEdgeLeft, ThickBorderColor, XlBorderWeight.xlThick);
            SetBorder(ac, XlBordersIndex.xlEdgeRight, ThickBorderColor, XlBorderWeight.xlThick);
        }

        public static void ApplyLeftBorder(Excel.Worksheet u, int v, int w) {
            // Draws a thick accent line down the left edge of column v, from row 2 to row w.
            SetBorder((Excel.Range)u.Range[u.Cells[2, v], u.Cells[w, v]],
              XlBordersIndex.xlEdgeLeft, ThickBorderColor, XlBorderWeight.xlThick);
        }

        // ---- Low-level primitives -------------------------------------------------

        public static void FormatColumnNumbers(Excel.Range u) {
            foreach (Excel.Range z in u.Columns) {
                // The first cell of each column decides the format for the whole column, so a
                // column whose top cell differs from the rest is reformatted to match that top
                // cell.
                Excel.Range x = z.Cells[1, 1] as Excel.Range;
                // A null or non-string format, such as the value Excel returns for mixed formats,
                // falls back to a default text before the contains test. The result picks one of
                // two pieces, which is inserted twice into the assembled format.
                string w = ((x != null ? x.NumberFormat : null) as string ?? StringPool.GetString18())
                           .Contains(StringPool.Fl())
                           ? StringPool.Fm()
                           : StringPool.FM();
                z.NumberFormat = StringPool.FN() + w + StringPool.Fn() + w + StringPool.FO();
            }
        }

        public static void SetFont(
            Excel.Range u, string v, double w, int x)
        {
            u.Font.Name = v;
            u.Font.Size = w;
            // Bold and italic are always cleared, so any emphasis set earlier on the range is
            // lost.
            u.Font.Bold = false;
            u.Font.Italic = false;
            u.Font.Color = x;
        }

        public static void SetBorder(
            Excel.Range u,
            XlBordersIndex v,
            int w,
            XlBorderWeight x,
            bool y = true)
        {
            // Passing false skips the border entirely. Callers use this to avoid inside borders on
            // single-row or single-column ranges.
            if (!y) return;
            Excel.Border z = u.Borders[v];
            // The line style is set before the weight and colour so that the edge is drawn as a
            // continuous line.
            z.LineStyle = XlLineStyle.xlContinuous;
            z.Weight = x;
            z.Color = w;
        }

        // ---- Colour helpers -------------------------------------------------------

        public static readonly int DeepGreen = ToRgb(8, 51, 38);
        public static readonly int HeaderGreen = ToRgb(11, 77, 54);
        public static readonly int AccentGreen = ToRgb(16, 124, 65);
        public static readonly int MidGreen = ToRgb(31, 168, 106);
        /// <summary>
        /// SoftGreen and SoftGreenBorder hold the same value, and GreenFontColor equals
        /// AccentGreen.
        /// </summary>
        public static readonly int SoftGreen = ToRgb(138, 221, 181);
        public static readonly int MintTint = ToRgb(223, 246, 234);
        public static readonly int PaleMint = ToRgb(241, 251, 245);
        public static readonly int LightMint = ToRgb(185, 248, 211);
        public static readonly int WhiteColor = ToRgb(255, 255, 255);

        public static readonly int DarkTextColor = ToRgb(22, 42, 34);
        public static readonly int GrayTextColor = ToRgb(74, 94, 85);
        public static readonly int OffWhite = ToRgb(244, 248, 246);
        public static readonly int GreenFontColor = ToRgb(16, 124, 65);
        public static readonly int LightGrayGreen = ToRgb(225, 236, 230);
        public static readonly int PaleGrayGreen = ToRgb(236, 243, 239);
        public static readonly int SoftGreenBorder = ToRgb(138, 221, 181);
        public static readonly int BorderGray = ToRgb(183, 206, 194);
        /// <summary>
        /// Static initialisers run in text order, so AccentGreen must stay declared above this
        /// line. Otherwise this field would read 0.
        /// </summary>
        public static readonly int ThickBorderColor = AccentGreen;

        /// <summary>
        /// Lists only the four outer edges, not the inside or diagonal ones. It is used to draw a
        /// box around a single cell.
        /// </summary>
        private static readonly XlBordersIndex[] AllEdges = new[]
        {
            XlBordersIndex.xlEdgeLeft, XlBordersIndex.xlEdgeRight,
            XlBordersIndex.xlEdgeTop,  XlBordersIndex.xlEdgeBottom
        };

        /// <summary>
        /// Packs the colour with red in the low byte, the order Excel's Color property expects. For
        /// example, ToRgb(11, 77, 54) = 11 + 77·256 + 54·65536 = 3558667.
        /// </summary>
        public static int ToRgb(int u, int v, int w)
            => u + v * 0x100 + w * 0x10000;

        // ---- Error suppression ---------------------------------------------------

        public static void IgnoreFormulaErrors(Excel.Worksheet u, int v, IEnumerable<int> w) {
            Excel.Range x = u.UsedRange;
            // This is the last used column: a used range starting at column 3 with 5 columns gives
            // 3 + 5 − 1 = 7, and columns 1 to 7 are then scanned.
            int y = x.Column + x.Columns.Count - 1;
            List<int> z = new List<int>();
            for (int aa = 1; aa <= y; aa++) {
                // Row v serves as the reference row. Only the columns where its cell holds a
                // formula are processed. HasFormula is read as an object and checked to be a bool
                // before it is used.
                object ab = ((Excel.Range)u.Cells[v, aa]).HasFormula;
                if (ab is bool && (bool)ab)
                    z.Add(aa);
            }
            // For every listed row, the inconsistent-formula and omitted-cells warnings are
            // switched off in each formula column found above.
            foreach (int ad in w) {
                foreach (int af in z) {
                    try {
                        Errors ag = ((Excel.Range)u.Cells[ad, af]).Errors;
                        ag[XlErrorChecks.xlInconsistentFormula].Ignore = true;
                        ag[XlErrorChecks.xlOmittedCells].Ignore = true;
                    } catch (System.Runtime.InteropServices.COMException) {
                        // The first COMException ends the whole method, so any remaining cells and
                        // rows are left unchanged.
                        return;
                    }
                }
            }
        }
    }
}
