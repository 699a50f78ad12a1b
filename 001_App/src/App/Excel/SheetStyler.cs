// =============================================================================
//  FILE    : SheetStyler.cs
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
        public static void StyleHeader(Excel.Range range) {
            range.Interior.Color = HeaderGreen;
            SetFont(range, StringPool.FK(), 11d, WhiteColor);
            range.HorizontalAlignment = XlHAlign.xlHAlignCenter;
            range.VerticalAlignment = XlVAlign.xlVAlignCenter;
            SetBorder(range, XlBordersIndex.xlEdgeLeft, WhiteColor, XlBorderWeight.xlMedium);
            SetBorder(range, XlBordersIndex.xlEdgeRight, WhiteColor, XlBorderWeight.xlMedium);
        }

        // ---- Shaded header rows ---------------------------------------------------

        public static void ShadeRowsByPredicate(Excel.Worksheet sheet, int firstColumn, int lastColumn, Func<int, bool> useMint) {
            // Shades rows 2 and 3 of each column from firstColumn to lastColumn, both ends included, with one of two
            // mint tints chosen per column by the predicate. If firstColumn is greater than lastColumn, nothing is
            // shaded, but the range calls below still span the two columns.
            for (int column = firstColumn; column <= lastColumn; column++) {
                ((Excel.Range)sheet.Range[sheet.Cells[2, column], sheet.Cells[3, column]]).Interior.Color = useMint(column) ? MintTint : PaleMint;
            }
            // Row 2 holds the label line, so its text wraps, while row 3 gets the same 8.5-point
            // size in grey as a secondary line.
            Excel.Range labelRow = sheet.Range[sheet.Cells[2, firstColumn], sheet.Cells[2, lastColumn]];
            SetFont(labelRow, StringPool.Fk(), 8.5, HeaderGreen);
            labelRow.WrapText = true;
            Excel.Range secondRow = sheet.Range[sheet.Cells[3, firstColumn], sheet.Cells[3, lastColumn]];
            SetFont(secondRow, StringPool.FL(), 8.5, GrayTextColor);
            Excel.Range headerRows = sheet.Range[sheet.Cells[2, firstColumn], sheet.Cells[3, lastColumn]];
            headerRows.HorizontalAlignment = XlHAlign.xlHAlignCenter;
            headerRows.VerticalAlignment = XlVAlign.xlVAlignCenter;
            // Inside vertical borders are drawn only when the block spans more than one column,
            // because a single column has no inside edge to style.
            SetBorder(headerRows, XlBordersIndex.xlInsideVertical, WhiteColor, XlBorderWeight.xlThin, firstColumn < lastColumn);
            SetBorder(secondRow, XlBordersIndex.xlEdgeBottom, MidGreen, XlBorderWeight.xlMedium);
        }

        // ---- Table body styling ---------------------------------------------------

        public static void StyleTableBody(Excel.Range range, Func<Excel.Range, bool> keepMint) {
            // The base style is applied to the whole range first, and the per-cell loop below
            // overrides only the cells the predicate rejects. This order must be kept, or the
            // overrides would be painted over.
            range.Interior.Color = MintTint;
            SetFont(range, StringPool.FK(), 10d, HeaderGreen);
            range.HorizontalAlignment = XlHAlign.xlHAlignCenter;
            range.VerticalAlignment = XlVAlign.xlVAlignCenter;
            SetBorder(range, XlBordersIndex.xlEdgeTop, SoftGreenBorder, XlBorderWeight.xlThin);
            SetBorder(range, XlBordersIndex.xlEdgeBottom, SoftGreenBorder, XlBorderWeight.xlThin);
            SetBorder(range, XlBordersIndex.xlInsideVertical, MintTint, XlBorderWeight.xlThin, range.Columns.Count > 1);
            // Cells for which the predicate returns false become white with dark text and a full
            // thin box on all four outer edges. Cells that pass keep the mint fill and only the
            // range-level borders.
            foreach (Excel.Range cell in range.Cells) {
                if (!keepMint(cell)) {
                    cell.Interior.Color = WhiteColor;
                    SetFont(cell, StringPool.Fk(), 10d, DarkTextColor);
                    foreach (XlBordersIndex edge in AllEdges) {
                        SetBorder(cell, edge, SoftGreenBorder, XlBorderWeight.xlThin);
                    }
                }
            }
            // Number formats are set last, per column, from each column's top cell.
            FormatColumnNumbers(range);
        }

        public static void StyleColumnHighlights(Excel.Range range, Func<Excel.Range, bool> isHighlighted) {
            range.Interior.Color = WhiteColor;
            SetFont(range, StringPool.Fk(), 9.5, DarkTextColor);
            range.HorizontalAlignment = XlHAlign.xlHAlignCenter;
            range.VerticalAlignment = XlVAlign.xlVAlignCenter;
            SetBorder(range, XlBordersIndex.xlInsideHorizontal, LightGrayGreen, XlBorderWeight.xlThin, range.Rows.Count > 1);
            SetBorder(range, XlBordersIndex.xlInsideVertical, PaleGrayGreen, XlBorderWeight.xlThin, range.Columns.Count > 1);
            SetBorder(range, XlBordersIndex.xlEdgeBottom, BorderGray, XlBorderWeight.xlThin);
            // The predicate is tested once per whole column. Matching columns change only their
            // fill and font colour, so the borders drawn above stay in place.
            foreach (Excel.Range column in range.Columns) {
                if (isHighlighted(column)) {
                    column.Interior.Color = OffWhite;
                    column.Font.Color = GreenFontColor;
                }
            }
            FormatColumnNumbers(range);
        }

        public static void ApplyEdgeBorders(Excel.Worksheet sheet, int firstColumn, int lastColumn, int lastRow) {
            // The block runs from row 2 down to lastRow and from firstColumn to lastColumn. Only its
            // outer left and right edges get the thick accent line.
            Excel.Range block = sheet.Range[sheet.Cells[2, firstColumn], sheet.Cells[lastRow, lastColumn]];
            SetBorder(block, XlBordersIndex.xlEdgeLeft, ThickBorderColor, XlBorderWeight.xlThick);
            SetBorder(block, XlBordersIndex.xlEdgeRight, ThickBorderColor, XlBorderWeight.xlThick);
        }

        public static void ApplyLeftBorder(Excel.Worksheet sheet, int column, int lastRow) {
            // Draws a thick accent line down the left edge of the column, from row 2 to lastRow.
            SetBorder((Excel.Range)sheet.Range[sheet.Cells[2, column], sheet.Cells[lastRow, column]],
              XlBordersIndex.xlEdgeLeft, ThickBorderColor, XlBorderWeight.xlThick);
        }

        // ---- Low-level primitives -------------------------------------------------

        public static void FormatColumnNumbers(Excel.Range range) {
            foreach (Excel.Range column in range.Columns) {
                // The first cell of each column decides the format for the whole column, so a
                // column whose top cell differs from the rest is reformatted to match that top
                // cell.
                Excel.Range topCell = column.Cells[1, 1] as Excel.Range;
                // A null or non-string format, such as the value Excel returns for mixed formats,
                // falls back to a default text before the contains test. The result picks one of
                // two pieces, which is inserted twice into the assembled format.
                string part = ((topCell != null ? topCell.NumberFormat : null) as string ?? StringPool.GetString18())
                           .Contains(StringPool.Fl())
                           ? StringPool.Fm()
                           : StringPool.FM();
                column.NumberFormat = StringPool.FN() + part + StringPool.Fn() + part + StringPool.FO();
            }
        }

        public static void SetFont(
            Excel.Range range, string fontName, double size, int color)
        {
            range.Font.Name = fontName;
            range.Font.Size = size;
            // Bold and italic are always cleared, so any emphasis set earlier on the range is
            // lost.
            range.Font.Bold = false;
            range.Font.Italic = false;
            range.Font.Color = color;
        }

        public static void SetBorder(
            Excel.Range range,
            XlBordersIndex edge,
            int color,
            XlBorderWeight weight,
            bool draw = true)
        {
            // Passing false skips the border entirely. Callers use this to avoid inside borders on
            // single-row or single-column ranges.
            if (!draw) return;
            Excel.Border border = range.Borders[edge];
            // The line style is set before the weight and colour so that the edge is drawn as a
            // continuous line.
            border.LineStyle = XlLineStyle.xlContinuous;
            border.Weight = weight;
            border.Color = color;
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
        public static int ToRgb(int red, int green, int blue)
            => red + green * 0x100 + blue * 0x10000;

        // ---- Error suppression ---------------------------------------------------

        public static void IgnoreFormulaErrors(Excel.Worksheet sheet, int referenceRow, IEnumerable<int> rows) {
            Excel.Range usedRange = sheet.UsedRange;
            // This is the last used column: a used range starting at column 3 with 5 columns gives
            // 3 + 5 − 1 = 7, and columns 1 to 7 are then scanned.
            int lastColumn = usedRange.Column + usedRange.Columns.Count - 1;
            List<int> formulaColumns = new List<int>();
            for (int column = 1; column <= lastColumn; column++) {
                // referenceRow serves as the reference row. Only the columns where its cell holds a
                // formula are processed. HasFormula is read as an object and checked to be a bool
                // before it is used.
                object hasFormula = ((Excel.Range)sheet.Cells[referenceRow, column]).HasFormula;
                if (hasFormula is bool && (bool)hasFormula)
                    formulaColumns.Add(column);
            }
            // For every listed row, the inconsistent-formula and omitted-cells warnings are
            // switched off in each formula column found above.
            foreach (int row in rows) {
                foreach (int column in formulaColumns) {
                    try {
                        Errors errors = ((Excel.Range)sheet.Cells[row, column]).Errors;
                        errors[XlErrorChecks.xlInconsistentFormula].Ignore = true;
                        errors[XlErrorChecks.xlOmittedCells].Ignore = true;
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
