/*
 * Stand-in for Excel's Range and the objects reached through it (Microsoft.Office.Interop.Excel:
 * Range, Areas, the Address/Range/Borders/Errors indexed properties, Interior, Font, Border,
 * Error, Comment). A Range is a sheet and a list of rectangular areas; values, formulas and
 * their results, number formats, fills, fonts, borders, merges, hidden rows and columns and
 * comments are read from and written to ClosedXML. Value2 gives a scalar for one cell and a
 * 1-based object[,] for several, with doubles for numbers and dates and Int32 codes for errors.
 * Areas that run to the sheet's last row or column are cut at the used area where cells are
 * read or written one by one; whole rows and columns take their formats as row or column styles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Each object here is a short-lived view that holds a Range, or a sheet and a cell, and reads
    /// or writes ClosedXML on every call. The only state kept outside ClosedXML is the comment
    /// shapes and ignored error checks on Worksheet, and the plain values of an Interior or
    /// CellFont that has no range. Multi-cell getters go through Common, which gives null when the
    /// cells disagree. Format setters go through Style, so a whole row, column or sheet is styled
    /// in one step rather than cell by cell.
    /// </summary>
    internal enum RangeKind { Cells, Rows, Columns }

    /// <summary>One rectangle of cells, 1-based and inclusive.</summary>
    internal readonly struct Area
    {
        internal const int MaxRows = 1048576, MaxColumns = 16384;
        internal static readonly Area Sheet = new Area(1, 1, MaxRows, MaxColumns);
        internal readonly int R1, C1, R2, C2;

        internal Area(int r1, int c1, int r2, int c2)
        {
            if (Math.Min(r1, r2) < 1 || Math.Max(r1, r2) > MaxRows || Math.Min(c1, c2) < 1 || Math.Max(c1, c2) > MaxColumns)
                throw Com.Error("The reference is outside the sheet.");
            R1 = Math.Min(r1, r2); R2 = Math.Max(r1, r2);
            C1 = Math.Min(c1, c2); C2 = Math.Max(c1, c2);
        }

        internal bool WholeRows => C1 == 1 && C2 == MaxColumns;
        internal bool WholeColumns => R1 == 1 && R2 == MaxRows;
        internal long Cells => (long)(R2 - R1 + 1) * (C2 - C1 + 1);
        internal bool Contains(int row, int column) => row >= R1 && row <= R2 && column >= C1 && column <= C2;

        internal Area? Intersect(Area other)
        {
            int r1 = Math.Max(R1, other.R1), c1 = Math.Max(C1, other.C1), r2 = Math.Min(R2, other.R2), c2 = Math.Min(C2, other.C2);
            return r1 > r2 || c1 > c2 ? (Area?)null : new Area(r1, c1, r2, c2);
        }

        internal string Address(bool rowAbsolute, bool columnAbsolute)
        {
            string Row(int r) => (rowAbsolute ? "$" : "") + r;
            string Col(int c) => (columnAbsolute ? "$" : "") + Letters(c);
            if (WholeRows) return Row(R1) + ":" + Row(R2);
            if (WholeColumns) return Col(C1) + ":" + Col(C2);
            string first = Col(C1) + Row(R1);
            return R1 == R2 && C1 == C2 ? first : first + ":" + Col(C2) + Row(R2);
        }

        internal static string Letters(int column)
        {
            string letters = "";
            for (; column > 0; column = (column - 1) / 26) letters = (char)('A' + (column - 1) % 26) + letters;
            return letters;
        }

        internal static string QuoteSheet(string name) =>
            name.All(ch => char.IsLetterOrDigit(ch) || ch == '_' || ch == '.') && !char.IsDigit(name[0])
                ? name : "'" + name.Replace("'", "''") + "'";

        private static readonly Regex Reference = new Regex(
            @"^\s*(?:(?:'(?<sheet>(?:[^']|'')+)'|(?<sheet>[^'!:,]+))!)?(?<a>\$?[A-Za-z]{0,3}\$?\d*)(?::(?<b>\$?[A-Za-z]{0,3}\$?\d*))?\s*$");
        private static readonly Regex Part = new Regex(@"^\$?(?<col>[A-Za-z]*)\$?(?<row>\d*)$");

        /// <summary>The areas of an A1 reference such as "B2", "A1:C3", "5:9", "C:E" or "Sheet1!A1,C3"; null when it is not one.</summary>
        internal static List<Area> Parse(string reference, out string sheet)
        {
            sheet = null;
            var areas = new List<Area>();
            foreach (string piece in reference.Split(','))
            {
                var m = Reference.Match(piece);
                if (!m.Success) return null;
                if (m.Groups["sheet"].Success) sheet = m.Groups["sheet"].Value.Replace("''", "'");
                var (r1, c1) = End(m.Groups["a"].Value);
                var (r2, c2) = m.Groups["b"].Success ? End(m.Groups["b"].Value) : (r1, c1);
                bool cells = r1 > 0 && c1 > 0 && r2 > 0 && c2 > 0;
                bool columns = m.Groups["b"].Success && r1 == 0 && r2 == 0 && c1 > 0 && c2 > 0;
                bool rows = m.Groups["b"].Success && c1 == 0 && c2 == 0 && r1 > 0 && r2 > 0;
                if (!cells && !columns && !rows) return null;
                if (Math.Max(r1, r2) > MaxRows || Math.Max(c1, c2) > MaxColumns) return null;
                areas.Add(columns ? new Area(1, c1, MaxRows, c2) : rows ? new Area(r1, 1, r2, MaxColumns) : new Area(r1, c1, r2, c2));
            }
            return areas;
        }

        private static (int, int) End(string text)
        {
            var m = Part.Match(text);
            if (!m.Success || text.Length == 0) return (-1, -1);
            int column = 0;
            foreach (char ch in m.Groups["col"].Value.ToUpperInvariant()) column = column * 26 + ch - 'A' + 1;
            int.TryParse(m.Groups["row"].Value, out int row);
            return (row, column);
        }
    }

    internal static class Colors
    {
        internal const int White = 16777215;
        internal static XLColor FromExcel(object bgr)
        {
            int value = Convert.ToInt32(bgr, CultureInfo.InvariantCulture);
            return XLColor.FromArgb(value & 0xFF, (value >> 8) & 0xFF, (value >> 16) & 0xFF);
        }

        /// <summary>
        /// A color whose Color property throws gives the fallback: 0 for fonts and White for fills.
        /// Excel reports a resolved RGB number for every cell.
        /// </summary>
        internal static int ToExcel(XLColor color, int fallback = 0)
        {
            try
            {
                var c = color.Color;
                return c.R | c.G << 8 | c.B << 16;
            }
            catch (Exception) { return fallback; }
        }

        internal static int Fill(IXLFill fill) => fill.PatternType == XLFillPatternValues.None ? White : ToExcel(fill.BackgroundColor, White);
    }

    public class Range : IEnumerable
    {
        internal readonly Worksheet Sheet;
        internal readonly Area[] Parts;
        private readonly RangeKind kind;

        internal Range(Worksheet sheet, IEnumerable<Area> parts, RangeKind kind = RangeKind.Cells)
        {
            Sheet = sheet;
            Parts = parts.ToArray();
            this.kind = kind;
        }

        private Area First => Parts[0];
        private IXLWorksheet Xl => Sheet.Xl;

        public Application Application => Sheet.Application;
        public Worksheet Worksheet => Sheet;
        public object Parent => Sheet;
        public int Row => First.R1;
        public int Column => First.C1;
        /// <summary>
        /// Counts above int.MaxValue are capped here; Excel's Count raises an overflow error
        /// instead, for example on Cells of a whole sheet.
        /// </summary>
        public int Count => (int)Math.Min(int.MaxValue, kind == RangeKind.Rows ? Parts.Sum(a => (long)a.R2 - a.R1 + 1)
            : kind == RangeKind.Columns ? Parts.Sum(a => (long)a.C2 - a.C1 + 1) : Parts.Sum(a => a.Cells));
        public Range Cells => new Range(Sheet, Parts);
        public Range Rows => new Range(Sheet, Parts, RangeKind.Rows);
        public Range Columns => new Range(Sheet, Parts, RangeKind.Columns);
        public Range EntireRow => new Range(Sheet, Parts.Select(a => new Area(a.R1, 1, a.R2, Area.MaxColumns)), RangeKind.Rows);
        public Range EntireColumn => new Range(Sheet, Parts.Select(a => new Area(1, a.C1, Area.MaxRows, a.C2)), RangeKind.Columns);
        public Areas Areas => new Areas(this);
        public AddressIndexer Address => new AddressIndexer(this);
        public Interior Interior => new Interior(this);
        public CellFont Font => new CellFont(this);
        public Borders Borders => new Borders(this);
        public Errors Errors => new Errors(this);
        internal string SheetAddress => string.Join(",", Parts.Select(a => Area.QuoteSheet(Sheet.Name) + "!" + a.Address(true, true)));

        /// <summary>Cells[row, column] counts from the first area's top-left cell; a single index counts rows of Rows, columns of Columns and cells otherwise; a string is an A1 reference inside the range.</summary>
        public Range this[object RowIndex, object ColumnIndex = null]
        {
            get
            {
                var a = First;
                if (Com.Given(ColumnIndex))
                {
                    int column = ColumnIndex is string letters ? Area.Parse(letters + "1", out _)?[0].C1 ?? 0 : Convert.ToInt32(ColumnIndex);
                    int row = a.R1 + Convert.ToInt32(RowIndex) - 1;
                    return new Range(Sheet, new[] { new Area(row, a.C1 + column - 1, row, a.C1 + column - 1) });
                }
                if (RowIndex is string reference)
                {
                    var p = (Area.Parse(reference, out _) ?? throw Com.Error("Bad reference: " + reference))[0];
                    return new Range(Sheet, new[] { new Area(
                        p.WholeColumns ? a.R1 : a.R1 + p.R1 - 1, p.WholeRows ? a.C1 : a.C1 + p.C1 - 1,
                        p.WholeColumns ? a.R2 : a.R1 + p.R2 - 1, p.WholeRows ? a.C2 : a.C1 + p.C2 - 1) }, kind);
                }
                int n = Convert.ToInt32(RowIndex) - 1;
                if (kind == RangeKind.Rows) return new Range(Sheet, new[] { new Area(a.R1 + n, a.C1, a.R1 + n, a.C2) }, kind);
                if (kind == RangeKind.Columns) return new Range(Sheet, new[] { new Area(a.R1, a.C1 + n, a.R2, a.C1 + n) }, kind);
                int width = a.C2 - a.C1 + 1;
                return new Range(Sheet, new[] { new Area(a.R1 + n / width, a.C1 + n % width, a.R1 + n / width, a.C1 + n % width) });
            }
        }

        public IEnumerator GetEnumerator()
        {
            foreach (var a in Parts)
            {
                if (kind == RangeKind.Rows)
                    for (int r = a.R1; r <= a.R2; r++) yield return new Range(Sheet, new[] { new Area(r, a.C1, r, a.C2) }, kind);
                else if (kind == RangeKind.Columns)
                    for (int c = a.C1; c <= a.C2; c++) yield return new Range(Sheet, new[] { new Area(a.R1, c, a.R2, c) }, kind);
                else
                {
                    var w = ClipWrite(a);
                    for (int r = w.R1; r <= w.R2; r++)
                        for (int c = w.C1; c <= w.C2; c++) yield return new Range(Sheet, new[] { new Area(r, c, r, c) });
                }
            }
        }

        // ---- values and formulas ----

        public object Value2 { get => Read(Value2Of); set => Write(value); }
        public object Value { get => Read(ValueOf); set => Write(value); }
        public object Formula { get => Read(FormulaOf); set => Write(value); }

        /// <summary>True or false when all cells agree, else null.</summary>
        public object HasFormula => Common(c => c.HasFormula);

        /// <summary>The displayed text, through the number format; null when the cells show different texts.</summary>
        public object Text => Common(c =>
        {
            // The column width is not taken into account. Excel's Text gives "#" marks when a
            // number is too wide for its column.
            try { return c.GetFormattedString(); }
            catch (Exception) { return "#NAME?"; }
        });

        public object NumberFormat
        {
            get => Common(c => FormatCode(c.Style.NumberFormat));
            set => Style(s => s.NumberFormat.Format = (string)value);
        }

        private object Read(Func<IXLCell, object> get)
        {
            var a = First;
            if (a.Cells == 1) return get(Xl.Cell(a.R1, a.C1));
            var values = (object[,])Array.CreateInstance(typeof(object), new[] { a.R2 - a.R1 + 1, a.C2 - a.C1 + 1 }, new[] { 1, 1 });
            if (ClipRead(a) is Area used)
                for (int r = used.R1; r <= used.R2; r++)
                    for (int c = used.C1; c <= used.C2; c++) values[r - a.R1 + 1, c - a.C1 + 1] = get(Xl.Cell(r, c));
            return values;
        }

        /// <summary>An object[,] fills the first area from its top-left cell; anything else goes into every cell, a formula shifted the way Excel fills it.</summary>
        private void Write(object value)
        {
            // Only an object[,] is spread over cells, and cells beyond the array's size are left
            // untouched. Excel also accepts a one-dimensional array as a row, and it fills the
            // range's cells that the array does not reach with #N/A.
            if (value is object[,] array)
            {
                var a = First;
                int rows = Math.Min(array.GetLength(0), a.R2 - a.R1 + 1), columns = Math.Min(array.GetLength(1), a.C2 - a.C1 + 1);
                for (int i = 0; i < rows; i++)
                    for (int j = 0; j < columns; j++)
                        Put(Xl.Cell(a.R1 + i, a.C1 + j), array[array.GetLowerBound(0) + i, array.GetLowerBound(1) + j]);
                return;
            }
            string r1c1 = null;
            foreach (var cell in WriteCells())
            {
                if (r1c1 != null) cell.FormulaR1C1 = r1c1;
                else
                {
                    Put(cell, value);
                    if (cell.HasFormula) r1c1 = cell.FormulaR1C1;
                }
            }
        }

        internal static void Put(IXLCell cell, object value)
        {
            switch (value)
            {
                case null:
                case System.Reflection.Missing _:
                case string s0 when s0.Length == 0:
                    cell.Clear(XLClearOptions.Contents);
                    break;
                case string s when s.Length > 1 && s[0] == '=':
                    cell.FormulaA1 = s.Substring(1);
                    break;
                case string s when s[0] == '\'':
                    cell.Value = s.Substring(1);
                    break;
                // Only plain numbers are recognised in text. Excel also turns text such as "50%"
                // or a date into a number, with a matching format.
                case string s when cell.Style.NumberFormat.Format != "@"
                    && double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out double number) && !double.IsNaN(number) && !double.IsInfinity(number):
                    cell.Value = number;
                    break;
                case string s:
                    cell.Value = s;
                    break;
                case bool b:
                    cell.Value = b;
                    break;
                case DateTime t:
                    cell.Value = t;
                    break;
                case TimeSpan t:
                    cell.Value = t;
                    break;
                default:
                    cell.Value = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    break;
            }
        }

        private static object ValueOf(IXLCell cell)
        {
            XLCellValue v;
            try { v = cell.Value; }
            catch (Exception) { return ErrorCode(XLError.NameNotRecognized); }
            return ValueOf(v);
        }

        internal static object ValueOf(XLCellValue v)
        {
            switch (v.Type)
            {
                case XLDataType.Blank: return null;
                case XLDataType.Boolean: return v.GetBoolean();
                case XLDataType.Number: return v.GetNumber();
                case XLDataType.Text: return v.GetText();
                case XLDataType.Error: return ErrorCode(v.GetError());
                case XLDataType.DateTime: return v.GetDateTime();
                default: return v.GetTimeSpan().TotalDays;
            }
        }

        private static object Value2Of(IXLCell cell)
        {
            object value = ValueOf(cell);
            return value is DateTime t ? t.ToOADate() : value;
        }

        private static object FormulaOf(IXLCell cell)
        {
            if (cell.HasFormula) return "=" + cell.FormulaA1;
            object value = Value2Of(cell);
            return value is bool b ? (b ? "TRUE" : "FALSE") : value is int ? cell.Value.ToString(CultureInfo.InvariantCulture)
                : Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
        }

        /// <summary>Excel's Int32 code for an error value, such as -2146826281 for #DIV/0!.</summary>
        internal static int ErrorCode(XLError error) =>
            unchecked((int)0x800A0000) + new[] { 2000, 2007, 2015, 2023, 2029, 2036, 2042 }[(int)error];

        private static string FormatCode(IXLNumberFormat format)
        {
            if (!string.IsNullOrEmpty(format.Format)) return format.Format;
            // Only these built-in format ids are mapped, and any other id reads as "General".
            // Excel reports the real format code of every built-in format.
            switch (format.NumberFormatId)
            {
                case 1: return "0";
                case 2: return "0.00";
                case 3: return "#,##0";
                case 4: return "#,##0.00";
                case 9: return "0%";
                case 10: return "0.00%";
                case 14: return "m/d/yyyy";
                case 22: return "m/d/yyyy h:mm";
                case 49: return "@";
                default: return "General";
            }
        }

        // ---- cells, clipping and styles ----

        /// <summary>The last row and column that hold anything.</summary>
        private (int Row, int Column) Extent()
        {
            var used = Xl.RangeUsed(XLCellsUsedOptions.All);
            return used == null ? (1, 1) : (used.RangeAddress.LastAddress.RowNumber, used.RangeAddress.LastAddress.ColumnNumber);
        }

        private Area? ClipRead(Area a)
        {
            if (a.R2 < Area.MaxRows && a.C2 < Area.MaxColumns) return a;
            var (row, column) = Extent();
            int r2 = Math.Min(a.R2, row), c2 = Math.Min(a.C2, column);
            return r2 < a.R1 || c2 < a.C1 ? (Area?)null : new Area(a.R1, a.C1, r2, c2);
        }

        internal Area ClipWrite(Area a)
        {
            if (a.R2 < Area.MaxRows && a.C2 < Area.MaxColumns) return a;
            var (row, column) = Extent();
            return new Area(a.R1, a.C1, a.R2 == Area.MaxRows ? Math.Max(a.R1, row) : a.R2, a.C2 == Area.MaxColumns ? Math.Max(a.C1, column) : a.C2);
        }

        internal IEnumerable<IXLCell> ReadCells()
        {
            foreach (var a in Parts)
                if (ClipRead(a) is Area used)
                    for (int r = used.R1; r <= used.R2; r++)
                        for (int c = used.C1; c <= used.C2; c++) yield return Xl.Cell(r, c);
        }

        /// <summary>The cells a write reaches; inside a merged area only its top-left cell.</summary>
        private IEnumerable<IXLCell> WriteCells()
        {
            bool merged = Xl.MergedRanges.Any();
            foreach (var a in Parts.Select(ClipWrite))
                for (int r = a.R1; r <= a.R2; r++)
                    for (int c = a.C1; c <= a.C2; c++)
                    {
                        var cell = Xl.Cell(r, c);
                        if (merged && cell.IsMerged() && !cell.MergedRange().FirstCell().Address.Equals(cell.Address)) continue;
                        yield return cell;
                    }
        }

        /// <summary>What all the cells share, or null when they differ.</summary>
        internal object Common(Func<IXLCell, object> read)
        {
            object first = null;
            bool any = false;
            foreach (var cell in ReadCells().DefaultIfEmpty(Xl.Cell(Row, Column)))
            {
                object value = read(cell);
                if (!any)
                {
                    first = value;
                    any = true;
                }
                else if (!Equals(first, value)) return null;
            }
            return first;
        }

        internal void Style(Action<IXLStyle> set)
        {
            foreach (var a in Parts)
            {
                if (a.WholeRows && a.WholeColumns) set(Xl.Style);
                else if (a.WholeColumns) set(Xl.Columns(a.C1, a.C2).Style);
                else if (a.WholeRows) set(Xl.Rows(a.R1, a.R2).Style);
                else
                {
                    var w = ClipWrite(a);
                    set(Xl.Range(w.R1, w.C1, w.R2, w.C2).Style);
                }
            }
        }

        public object WrapText
        {
            get => Common(c => c.Style.Alignment.WrapText);
            set => Style(s => s.Alignment.WrapText = Convert.ToBoolean(value));
        }

        /// <summary>
        /// xlHAlignFill, xlHAlignCenterAcrossSelection and xlHAlignDistributed are not mapped.
        /// Setting one of them throws from First, and reading one gives default(XlHAlign); Excel
        /// sets and reports all of them.
        /// </summary>
        private static readonly (XlHAlign, XLAlignmentHorizontalValues)[] HAligns =
        {
            (XlHAlign.xlHAlignGeneral, XLAlignmentHorizontalValues.General), (XlHAlign.xlHAlignLeft, XLAlignmentHorizontalValues.Left),
            (XlHAlign.xlHAlignCenter, XLAlignmentHorizontalValues.Center), (XlHAlign.xlHAlignRight, XLAlignmentHorizontalValues.Right),
            (XlHAlign.xlHAlignJustify, XLAlignmentHorizontalValues.Justify),
        };

        /// <summary>
        /// xlVAlignDistributed is not mapped, so setting it throws and reading it gives
        /// default(XlVAlign), unlike Excel.
        /// </summary>
        private static readonly (XlVAlign, XLAlignmentVerticalValues)[] VAligns =
        {
            (XlVAlign.xlVAlignTop, XLAlignmentVerticalValues.Top), (XlVAlign.xlVAlignCenter, XLAlignmentVerticalValues.Center),
            (XlVAlign.xlVAlignBottom, XLAlignmentVerticalValues.Bottom), (XlVAlign.xlVAlignJustify, XLAlignmentVerticalValues.Justify),
        };

        public object HorizontalAlignment
        {
            get => Common(c => HAligns.FirstOrDefault(p => p.Item2 == c.Style.Alignment.Horizontal).Item1);
            set => Style(s => s.Alignment.Horizontal = HAligns.First(p => (int)p.Item1 == Convert.ToInt32(value)).Item2);
        }

        public object VerticalAlignment
        {
            get => Common(c => VAligns.FirstOrDefault(p => p.Item2 == c.Style.Alignment.Vertical).Item1);
            set => Style(s => s.Alignment.Vertical = VAligns.First(p => (int)p.Item1 == Convert.ToInt32(value)).Item2);
        }

        // ---- rows and columns ----

        private bool ColumnsMode => kind == RangeKind.Columns || (First.WholeColumns && !First.WholeRows);

        /// <summary>Whether the rows (for a range of whole columns: the columns) are hidden; null when they differ.</summary>
        public object Hidden
        {
            get
            {
                var flags = Parts.SelectMany(a => ColumnsMode
                    ? Enumerable.Range(a.C1, a.C2 - a.C1 + 1).Select(c => Xl.Column(c).IsHidden)
                    : Enumerable.Range(a.R1, a.R2 - a.R1 + 1).Select(r => Xl.Row(r).IsHidden)).Distinct().ToList();
                return flags.Count == 1 ? (object)flags[0] : null;
            }
            // A range of partial rows hides or shows its whole rows here. Excel raises an error
            // when Hidden is set on a range that is not made of entire rows or columns.
            set
            {
                bool hide = Convert.ToBoolean(value);
                foreach (var a in Parts)
                {
                    if (ColumnsMode)
                    {
                        if (hide) Xl.Columns(a.C1, a.C2).Hide();
                        else Xl.Columns(a.C1, a.C2).Unhide();
                    }
                    else if (hide) Xl.Rows(a.R1, a.R2).Hide();
                    else Xl.Rows(a.R1, a.R2).Unhide();
                }
            }
        }

        public object ColumnWidth
        {
            get => SameOrNull(Enumerable.Range(Column, First.C2 - First.C1 + 1).Select(c => Xl.Column(c).Width));
            set
            {
                foreach (var a in Parts) Xl.Columns(a.C1, a.C2).Width = Convert.ToDouble(value);
            }
        }

        public object RowHeight
        {
            get => SameOrNull(Enumerable.Range(Row, First.R2 - First.R1 + 1).Select(r => Xl.Row(r).Height));
            set
            {
                foreach (var a in Parts) Xl.Rows(a.R1, a.R2).Height = Convert.ToDouble(value);
            }
        }

        private static object SameOrNull(IEnumerable<double> values)
        {
            var distinct = values.Distinct().Take(2).ToList();
            return distinct.Count == 1 ? (object)distinct[0] : null;
        }

        private double ColumnPoints(int column) => Xl.Column(column).IsHidden ? 0 : (Xl.Column(column).Width * 7 + 5) * 0.75;
        private double RowPoints(int row) => Xl.Row(row).IsHidden ? 0 : Xl.Row(row).Height;

        /// <summary>Position and size in points, from the column widths and row heights.</summary>
        public object Left => Enumerable.Range(1, Column - 1).Sum(ColumnPoints);
        public object Top => Enumerable.Range(1, Row - 1).Sum(RowPoints);
        public object Width => Enumerable.Range(Column, First.C2 - First.C1 + 1).Sum(ColumnPoints);
        public object Height => Enumerable.Range(Row, First.R2 - First.R1 + 1).Sum(RowPoints);

        /// <summary>Inserts cells the size of the range, shifting down or right; whole rows and columns insert rows and columns, whole rows moving the shapes below down.</summary>
        public object Insert(object Shift = null, object CopyOrigin = null)
        {
            // CopyOrigin is ignored. In Excel it chooses whether the new cells take their formats
            // from above or left, or from below or right.
            var a = First;
            if (a.WholeRows)
            {
                double top = (double)Top;
                Xl.Row(a.R1).InsertRowsAbove(a.R2 - a.R1 + 1);
                Sheet.Shapes.ShiftRows(top, (double)Height);
            }
            else if (a.WholeColumns) Xl.Column(a.C1).InsertColumnsBefore(a.C2 - a.C1 + 1);
            else if (Com.Given(Shift) ? Convert.ToInt32(Shift) == (int)XlInsertShiftDirection.xlShiftDown : a.C2 - a.C1 >= a.R2 - a.R1)
                Xl.Range(a.R1, a.C1, a.R2, a.C2).InsertRowsAbove(a.R2 - a.R1 + 1);
            else Xl.Range(a.R1, a.C1, a.R2, a.C2).InsertColumnsBefore(a.C2 - a.C1 + 1);
            return true;
        }

        /// <summary>Deletes the cells, shifting up or left; whole rows and columns delete rows and columns, whole rows with their shapes, moving the shapes below up.</summary>
        public object Delete(object Shift = null)
        {
            foreach (var a in Parts.OrderByDescending(p => p.R1).ThenByDescending(p => p.C1))
            {
                if (a.WholeRows)
                {
                    var rows = new Range(Sheet, new[] { a });
                    double top = (double)rows.Top, height = (double)rows.Height;
                    Xl.Rows(a.R1, a.R2).Delete();
                    Sheet.Shapes.ShiftRows(top, -height);
                }
                else if (a.WholeColumns) Xl.Columns(a.C1, a.C2).Delete();
                else Xl.Range(a.R1, a.C1, a.R2, a.C2).Delete(
                    (Com.Given(Shift) ? Convert.ToInt32(Shift) == (int)XlDeleteShiftDirection.xlShiftUp : a.R2 - a.R1 <= a.C2 - a.C1)
                        ? XLShiftDeletedCells.ShiftCellsUp : XLShiftDeletedCells.ShiftCellsLeft);
            }
            return true;
        }

        /// <summary>Copies values, formulas, formats and the shapes that lie in the range to Destination's top-left cell, in this or another workbook; with no Destination it marks the range as copied.</summary>
        public object Copy(object Destination = null)
        {
            // Without a Destination, only CutCopyMode is set and nothing reaches the clipboard.
            // Excel's Copy puts the range on the clipboard.
            if (!(Destination is Range target))
            {
                Application.CutCopyMode = XlCutCopyMode.xlCopy;
                return true;
            }
            var a = First;
            var d = target.First;
            if (a.WholeRows)
                for (int i = 0; i <= a.R2 - a.R1; i++) Xl.Row(a.R1 + i).CopyTo(target.Xl.Row(d.R1 + i));
            else if (a.WholeColumns)
                for (int i = 0; i <= a.C2 - a.C1; i++) Xl.Column(a.C1 + i).CopyTo(target.Xl.Column(d.C1 + i));
            else Xl.Range(a.R1, a.C1, a.R2, a.C2).CopyTo(target.Xl.Cell(d.R1, d.C1));
            Sheet.Shapes.CopyTo(a, target.Sheet, d.R1, d.C1);
            return true;
        }

        public object Clear() => Clear(XLClearOptions.All);
        public object ClearContents() => Clear(XLClearOptions.Contents);
        public object ClearFormats() => Clear(XLClearOptions.AllFormats);

        private object Clear(XLClearOptions options)
        {
            foreach (var a in Parts.Select(ClipWrite)) Xl.Range(a.R1, a.C1, a.R2, a.C2).Clear(options);
            return true;
        }

        public object Merge(object Across = null)
        {
            foreach (var a in Parts.Select(ClipWrite))
            {
                if (Across is true)
                    for (int r = a.R1; r <= a.R2; r++) Xl.Range(r, a.C1, r, a.C2).Merge();
                else Xl.Range(a.R1, a.C1, a.R2, a.C2).Merge();
            }
            return true;
        }

        public object UnMerge()
        {
            foreach (var a in Parts.Select(ClipWrite)) Xl.Range(a.R1, a.C1, a.R2, a.C2).Unmerge();
            return true;
        }

        public object MergeCells => Common(c => c.IsMerged());

        // ---- selection and navigation ----

        /// <summary>Selects the range on the active sheet and raises SheetSelectionChange; a range on another sheet can't be selected.</summary>
        public object Select()
        {
            if (Application.ActiveSheet != Sheet) throw Com.Error("Select method of Range class failed.");
            Sheet.Selection = this;
            Sheet.ActiveCell = new Range(Sheet, new[] { new Area(Row, Column, Row, Column) });
            Application.SelectionChanged(Sheet, this);
            return true;
        }

        /// <summary>Moves the active cell inside the selection, or selects the range.</summary>
        public object Activate()
        {
            if (Application.ActiveSheet == Sheet && Sheet.Selection is Range selection && selection.Parts.Any(p => p.Contains(Row, Column)))
                Sheet.ActiveCell = new Range(Sheet, new[] { new Area(Row, Column, Row, Column) });
            else Select();
            return true;
        }

        /// <summary>Ctrl+arrow from the top-left cell: to the end of the filled block, or to the next filled cell, or to the sheet's edge.</summary>
        public Range End(XlDirection Direction)
        {
            bool vertical = Direction == XlDirection.xlUp || Direction == XlDirection.xlDown;
            int step = Direction == XlDirection.xlUp || Direction == XlDirection.xlToLeft ? -1 : 1;
            int position = vertical ? Row : Column, limit = step < 0 ? 1 : vertical ? Area.MaxRows : Area.MaxColumns;
            var filled = new HashSet<int>((vertical ? Xl.Column(Column).CellsUsed(XLCellsUsedOptions.Contents)
                : Xl.Row(Row).CellsUsed(XLCellsUsedOptions.Contents)).Select(c => vertical ? c.Address.RowNumber : c.Address.ColumnNumber));
            if (position != limit)
            {
                if (filled.Contains(position) && filled.Contains(position + step))
                    while (position != limit && filled.Contains(position + step)) position += step;
                else
                {
                    var next = filled.Where(p => step > 0 ? p > position : p < position).ToList();
                    position = next.Count == 0 ? limit : step > 0 ? next.Min() : next.Max();
                }
            }
            return vertical ? new Range(Sheet, new[] { new Area(position, Column, position, Column) })
                : new Range(Sheet, new[] { new Area(Row, position, Row, position) });
        }

        public Range get_End(XlDirection Direction) => End(Direction);

        /// <summary>The cells of one kind (constants or formulas of the types in Value, blanks, comments, visible cells, the last cell) within the used area; throws a COMException when there are none. A single cell searches the whole sheet, as in Excel.</summary>
        public Range SpecialCells(XlCellType Type, object Value = null)
        {
            var used = Sheet.UsedRange;
            if (Type == XlCellType.xlCellTypeLastCell)
                return new Range(Sheet, new[] { new Area(used.First.R2, used.First.C2, used.First.R2, used.First.C2) });
            var scope = Parts.Sum(a => a.Cells) == 1 ? used : Application.Intersect(this, used);
            int mask = Com.Given(Value) ? Convert.ToInt32(Value) : 23;
            Func<IXLCell, bool> match;
            switch (Type)
            {
                case XlCellType.xlCellTypeConstants: match = c => !c.HasFormula && !c.Value.IsBlank && (TypeBit(c.Value) & mask) != 0; break;
                case XlCellType.xlCellTypeFormulas: match = c => c.HasFormula && (TypeBit(c.Value) & mask) != 0; break;
                case XlCellType.xlCellTypeBlanks: match = c => !c.HasFormula && c.Value.IsBlank; break;
                case XlCellType.xlCellTypeComments: match = c => c.HasComment; break;
                // Every type not listed above, such as xlCellTypeAllValidation or
                // xlCellTypeAllFormatConditions, is handled here as visible cells. Excel gives the
                // cells with validation or conditional formats.
                default: match = c => !Xl.Row(c.Address.RowNumber).IsHidden && !Xl.Column(c.Address.ColumnNumber).IsHidden; break;
            }
            var areas = new List<Area>();
            foreach (var cell in scope?.ReadCells() ?? Enumerable.Empty<IXLCell>())
            {
                if (!match(cell)) continue;
                int r = cell.Address.RowNumber, c = cell.Address.ColumnNumber;
                var last = areas.Count > 0 ? areas[areas.Count - 1] : default;
                if (areas.Count > 0 && last.R1 == r && last.C2 == c - 1) areas[areas.Count - 1] = new Area(r, last.C1, r, c);
                else areas.Add(new Area(r, c, r, c));
            }
            // Runs of cells in a row are joined first, then runs that continue the same columns of the row above.
            for (int i = areas.Count - 1; i > 0; i--)
            {
                int above = areas.FindIndex(a => a.R2 == areas[i].R1 - 1 && a.C1 == areas[i].C1 && a.C2 == areas[i].C2);
                if (above < 0) continue;
                areas[above] = new Area(areas[above].R1, areas[above].C1, areas[i].R2, areas[i].C2);
                areas.RemoveAt(i);
            }
            if (areas.Count == 0) throw Com.Error("No cells were found.");
            return new Range(Sheet, areas);
        }

        private static int TypeBit(XLCellValue value) =>
            value.IsText ? 2 : value.IsBoolean ? 4 : value.IsError ? 16 : 1;

        /// <summary>Replaces What in text values; with SearchFormat/ReplaceFormat true it works on the cells that match Application.FindFormat (an empty What takes them all) and gives them Application.ReplaceFormat.</summary>
        public bool Replace(object What, object Replacement, object LookAt = null, object SearchOrder = null, object MatchCase = null,
            object MatchByte = null, object SearchFormat = null, object ReplaceFormat = null)
        {
            string what = Convert.ToString(What) ?? "", with = Convert.ToString(Replacement) ?? "";
            bool whole = Com.Given(LookAt) && Convert.ToInt32(LookAt) == (int)XlLookAt.xlWhole;
            var comparison = MatchCase is true ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            var find = SearchFormat is true ? Application.FindFormat : null;
            var put = ReplaceFormat is true ? Application.ReplaceFormat : null;
            var hits = new List<IXLCell>();
            foreach (var cell in Application.Intersect(this, Sheet.UsedRange)?.ReadCells() ?? Enumerable.Empty<IXLCell>())
            {
                if (find != null && !find.Matches(cell)) continue;
                if (what.Length > 0)
                {
                    // Only text constants are changed here. Excel's Replace also rewrites formula
                    // text and the digits of number constants, and this stub ignores SearchOrder
                    // and MatchByte.
                    if (cell.HasFormula || !cell.Value.IsText) continue;
                    string text = cell.Value.GetText();
                    if (whole ? !string.Equals(text, what, comparison) : text.IndexOf(what, comparison) < 0) continue;
                    cell.Value = whole ? with : Regex.Replace(text, Regex.Escape(what), with.Replace("$", "$$"),
                        comparison == StringComparison.Ordinal ? RegexOptions.None : RegexOptions.IgnoreCase);
                }
                hits.Add(cell);
            }
            foreach (var cell in hits) put?.ApplyTo(new Range(Sheet, new[] { new Area(cell.Address.RowNumber, cell.Address.ColumnNumber, cell.Address.RowNumber, cell.Address.ColumnNumber) }));
            return true;
        }

        // ---- comments ----

        public Comment Comment => Xl.Cell(Row, Column).HasComment ? new Comment(Sheet, Row, Column) : null;

        public Comment AddComment(object Text = null)
        {
            var cell = Xl.Cell(Row, Column);
            if (cell.HasComment) throw Com.Error("The cell already has a comment.");
            var comment = cell.CreateComment();
            if (Com.Given(Text)) comment.AddText((string)Text);
            Sheet.CommentShapes.Remove((Row, Column));
            return new Comment(Sheet, Row, Column);
        }

        public object ClearComments()
        {
            foreach (var cell in ReadCells().Where(c => c.HasComment).ToList())
            {
                Sheet.CommentShapes.Remove((cell.Address.RowNumber, cell.Address.ColumnNumber));
                cell.Clear(XLClearOptions.Comments);
            }
            return true;
        }
    }

    public class Areas : IEnumerable
    {
        private readonly Range range;
        internal Areas(Range range) { this.range = range; }
        public int Count => range.Parts.Length;
        public Range this[int Index] => Index >= 1 && Index <= Count ? new Range(range.Sheet, new[] { range.Parts[Index - 1] }) : throw Com.Error("No such area.");
        public IEnumerator GetEnumerator() => range.Parts.Select(p => new Range(range.Sheet, new[] { p })).GetEnumerator();
    }

    /// <summary>Range.Address[RowAbsolute, ColumnAbsolute, ReferenceStyle, External, RelativeTo]; areas are joined with commas.</summary>
    public class AddressIndexer
    {
        private readonly Range range;
        internal AddressIndexer(Range range) { this.range = range; }

        public string this[object RowAbsolute = null, object ColumnAbsolute = null, object ReferenceStyle = null, object External = null, object RelativeTo = null]
        {
            get
            {
                bool rows = !(RowAbsolute is false), columns = !(ColumnAbsolute is false);
                bool r1c1 = Com.Given(ReferenceStyle) && Convert.ToInt32(ReferenceStyle) == (int)XlReferenceStyle.xlR1C1;
                // R1C1 output is always absolute and ignores RowAbsolute, ColumnAbsolute and
                // RelativeTo. A whole-row area such as rows 5 to 9 prints as "R5C1:R9C16384",
                // where Excel gives "R5:R9" and relative forms such as "R[1]C".
                string text = string.Join(",", range.Parts.Select(a => r1c1
                    ? "R" + a.R1 + "C" + a.C1 + (a.Cells == 1 ? "" : ":R" + a.R2 + "C" + a.C2)
                    : a.Address(rows, columns)));
                if (!(External is true)) return text;
                string plain = range.Sheet.Book.Name + range.Sheet.Name, sheet = "[" + range.Sheet.Book.Name + "]" + range.Sheet.Name;
                return (Area.QuoteSheet(plain) == plain ? sheet : "'" + sheet.Replace("'", "''") + "'") + "!" + text;
            }
        }

        public static implicit operator string(AddressIndexer address) => address[true];
        public override string ToString() => this[true];
    }

    /// <summary>Worksheet.Range[Cell1, Cell2]: an A1 reference or a defined name, or the box spanning two cells or ranges.</summary>
    public class RangeIndexer
    {
        private readonly Worksheet sheet;
        internal RangeIndexer(Worksheet sheet) { this.sheet = sheet; }

        public Range this[object Cell1, object Cell2 = null]
        {
            get
            {
                var first = Cell1 as Range ?? sheet.Resolve(Convert.ToString(Cell1, CultureInfo.InvariantCulture));
                if (!Com.Given(Cell2)) return first;
                var second = Cell2 as Range ?? sheet.Resolve(Convert.ToString(Cell2, CultureInfo.InvariantCulture));
                var a = first.Parts[0];
                var b = second.Parts[0];
                return new Range(sheet, new[] { new Area(Math.Min(a.R1, b.R1), Math.Min(a.C1, b.C1), Math.Max(a.R2, b.R2), Math.Max(a.C2, b.C2)) });
            }
        }
    }

    /// <summary>A range's fill, or the fill that FindFormat/ReplaceFormat hold.</summary>
    public class Interior
    {
        private readonly Range range;
        private object color;
        internal Interior(Range range) { this.range = range; }

        public object Color
        {
            get => range == null ? color : range.Common(c => Colors.Fill(c.Style.Fill));
            set
            {
                if (range == null) color = value;
                else range.Style(s => s.Fill.SetBackgroundColor(Colors.FromExcel(value)).Fill.SetPatternType(XLFillPatternValues.Solid));
            }
        }

        internal bool Matches(IXLCell cell) => color == null || Colors.Fill(cell.Style.Fill) == Convert.ToInt32(color);
        internal void ApplyTo(Range target)
        {
            if (color != null) target.Interior.Color = color;
        }
    }

    /// <summary>A range's font; a shape's font is kept as plain values.</summary>
    public class CellFont
    {
        private readonly Range range;
        private readonly Dictionary<string, object> plain = new Dictionary<string, object>();
        internal CellFont(Range range) { this.range = range; }

        private object Get(string key, Func<IXLFont, object> read) =>
            range != null ? range.Common(c => read(c.Style.Font)) : plain.TryGetValue(key, out object value) ? value : null;

        private void Set(string key, object value, Action<IXLFont> write)
        {
            if (range == null) plain[key] = value;
            else range.Style(s => write(s.Font));
        }

        public object Name { get => Get(nameof(Name), f => f.FontName); set => Set(nameof(Name), value, f => f.FontName = (string)value); }
        public object Size { get => Get(nameof(Size), f => f.FontSize); set => Set(nameof(Size), value, f => f.FontSize = Convert.ToDouble(value)); }
        public object Bold { get => Get(nameof(Bold), f => f.Bold); set => Set(nameof(Bold), value, f => f.Bold = Convert.ToBoolean(value)); }
        public object Italic { get => Get(nameof(Italic), f => f.Italic); set => Set(nameof(Italic), value, f => f.Italic = Convert.ToBoolean(value)); }
        public object Color { get => Get(nameof(Color), f => Colors.ToExcel(f.FontColor)); set => Set(nameof(Color), value, f => f.FontColor = Colors.FromExcel(value)); }
    }

    public class Borders
    {
        private readonly Range range;
        internal Borders(Range range) { this.range = range; }
        public Border this[XlBordersIndex Index] => new Border(range, Index);
    }

    /// <summary>One edge, or the inside lines, of every area of a range.</summary>
    public class Border
    {
        private readonly Range range;
        private readonly XlBordersIndex index;
        internal Border(Range range, XlBordersIndex index)
        {
            this.range = range;
            this.index = index;
        }

        /// <summary>The cells that carry this border, and which of their sides (0 left, 1 right, 2 top, 3 bottom).</summary>
        private IEnumerable<(IXLRange, int)> Targets()
        {
            var xl = range.Sheet.Xl;
            foreach (var a in range.Parts.Select(range.ClipWrite))
            {
                // xlDiagonalDown and xlDiagonalUp yield no target here. Setting them does nothing
                // and reading them gives null, while Excel draws and reports diagonal borders.
                switch (index)
                {
                    case XlBordersIndex.xlEdgeLeft: yield return (xl.Range(a.R1, a.C1, a.R2, a.C1), 0); break;
                    case XlBordersIndex.xlEdgeRight: yield return (xl.Range(a.R1, a.C2, a.R2, a.C2), 1); break;
                    case XlBordersIndex.xlEdgeTop: yield return (xl.Range(a.R1, a.C1, a.R1, a.C2), 2); break;
                    case XlBordersIndex.xlEdgeBottom: yield return (xl.Range(a.R2, a.C1, a.R2, a.C2), 3); break;
                    case XlBordersIndex.xlInsideVertical:
                        if (a.C2 > a.C1) yield return (xl.Range(a.R1, a.C1, a.R2, a.C2 - 1), 1);
                        break;
                    case XlBordersIndex.xlInsideHorizontal:
                        if (a.R2 > a.R1) yield return (xl.Range(a.R1, a.C1, a.R2 - 1, a.C2), 3);
                        break;
                }
            }
        }

        private static XLBorderStyleValues GetSide(IXLBorder b, int side) =>
            side == 0 ? b.LeftBorder : side == 1 ? b.RightBorder : side == 2 ? b.TopBorder : b.BottomBorder;

        private (XlLineStyle, XlBorderWeight, int)? Current()
        {
            var first = Targets().Select(t => (t.Item1.FirstCell().Style.Border, t.Item2)).Cast<(IXLBorder, int)?>().FirstOrDefault();
            if (first == null) return null;
            var (border, side) = first.Value;
            var color = side == 0 ? border.LeftBorderColor : side == 1 ? border.RightBorderColor : side == 2 ? border.TopBorderColor : border.BottomBorderColor;
            var (line, weight) = FromXl(GetSide(border, side));
            return (line, weight, Colors.ToExcel(color));
        }

        private void Apply(XlLineStyle? line, XlBorderWeight? weight, object color)
        {
            foreach (var (cells, side) in Targets())
            {
                var (oldLine, oldWeight) = FromXl(GetSide(cells.FirstCell().Style.Border, side));
                if (oldLine == XlLineStyle.xlLineStyleNone) oldLine = XlLineStyle.xlContinuous;
                var style = ToXl(line ?? oldLine, weight ?? oldWeight);
                var b = cells.Style.Border;
                switch (side)
                {
                    case 0: b.LeftBorder = style; if (color != null) b.LeftBorderColor = Colors.FromExcel(color); break;
                    case 1: b.RightBorder = style; if (color != null) b.RightBorderColor = Colors.FromExcel(color); break;
                    case 2: b.TopBorder = style; if (color != null) b.TopBorderColor = Colors.FromExcel(color); break;
                    default: b.BottomBorder = style; if (color != null) b.BottomBorderColor = Colors.FromExcel(color); break;
                }
            }
        }

        public object LineStyle
        {
            get => Current()?.Item1;
            set => Apply((XlLineStyle)Convert.ToInt32(value), null, null);
        }

        public object Weight
        {
            get => Current()?.Item2;
            set => Apply(null, (XlBorderWeight)Convert.ToInt32(value), null);
        }

        public object Color
        {
            get => Current()?.Item3;
            set => Apply(null, null, value);
        }

        private static XLBorderStyleValues ToXl(XlLineStyle line, XlBorderWeight weight)
        {
            switch (line)
            {
                case XlLineStyle.xlLineStyleNone: return XLBorderStyleValues.None;
                case XlLineStyle.xlDash: return weight == XlBorderWeight.xlThin || weight == XlBorderWeight.xlHairline ? XLBorderStyleValues.Dashed : XLBorderStyleValues.MediumDashed;
                case XlLineStyle.xlDot: return XLBorderStyleValues.Dotted;
                case XlLineStyle.xlDouble: return XLBorderStyleValues.Double;
            }
            // xlDashDot, xlDashDotDot and xlSlantDashDot fall through to a solid line of the given
            // weight. Excel keeps these dash-dot styles.
            return weight == XlBorderWeight.xlHairline ? XLBorderStyleValues.Hair : weight == XlBorderWeight.xlMedium ? XLBorderStyleValues.Medium
                : weight == XlBorderWeight.xlThick ? XLBorderStyleValues.Thick : XLBorderStyleValues.Thin;
        }

        private static (XlLineStyle, XlBorderWeight) FromXl(XLBorderStyleValues style)
        {
            switch (style)
            {
                case XLBorderStyleValues.None: return (XlLineStyle.xlLineStyleNone, XlBorderWeight.xlThin);
                case XLBorderStyleValues.Hair: return (XlLineStyle.xlContinuous, XlBorderWeight.xlHairline);
                case XLBorderStyleValues.Medium: return (XlLineStyle.xlContinuous, XlBorderWeight.xlMedium);
                case XLBorderStyleValues.Thick: return (XlLineStyle.xlContinuous, XlBorderWeight.xlThick);
                case XLBorderStyleValues.Dashed: return (XlLineStyle.xlDash, XlBorderWeight.xlThin);
                case XLBorderStyleValues.MediumDashed: return (XlLineStyle.xlDash, XlBorderWeight.xlMedium);
                case XLBorderStyleValues.Dotted: return (XlLineStyle.xlDot, XlBorderWeight.xlThin);
                case XLBorderStyleValues.Double: return (XlLineStyle.xlDouble, XlBorderWeight.xlThick);
                // ClosedXML's dash-dot styles read back as continuous thin lines. Excel would
                // report xlDashDot, xlDashDotDot or xlSlantDashDot.
                default: return (XlLineStyle.xlContinuous, XlBorderWeight.xlThin);
            }
        }
    }

    /// <summary>Range.Errors[check]: the error checks switched off for the range's cells.</summary>
    public class Errors
    {
        private readonly Range range;
        internal Errors(Range range) { this.range = range; }
        public Error this[XlErrorChecks Index] => new Error(range, Index);
    }

    public class Error
    {
        private readonly Range range;
        private readonly XlErrorChecks check;
        internal Error(Range range, XlErrorChecks check)
        {
            this.range = range;
            this.check = check;
        }

        public bool Ignore
        {
            get => range.Sheet.IgnoredErrors.Contains((range.Row, range.Column, check));
            set
            {
                foreach (var a in range.Parts.Select(range.ClipWrite))
                    for (int r = a.R1; r <= a.R2; r++)
                        for (int c = a.C1; c <= a.C2; c++)
                        {
                            if (value) range.Sheet.IgnoredErrors.Add((r, c, check));
                            else range.Sheet.IgnoredErrors.Remove((r, c, check));
                        }
            }
        }
    }

    /// <summary>A cell's comment (an Excel note), held by ClosedXML; its shape is kept in memory.</summary>
    public class Comment
    {
        private readonly Worksheet sheet;
        private readonly int row, column;
        internal Comment(Worksheet sheet, int row, int column)
        {
            this.sheet = sheet;
            this.row = row;
            this.column = column;
        }

        private IXLComment Xl => sheet.Xl.Cell(row, column).GetComment();
        public object Parent => new Range(sheet, new[] { new Area(row, column, row, column) });
        public string Author => Xl.Author;

        public bool Visible
        {
            get => Xl.Visible;
            set => Xl.Visible = value;
        }

        public Shape Shape
        {
            get
            {
                if (!sheet.CommentShapes.TryGetValue((row, column), out var shape))
                    sheet.CommentShapes[(row, column)] = shape = new Shape(sheet, "Comment " + (sheet.CommentShapes.Count + 1), this) { Width = 108, Height = 59.25f };
                return shape;
            }
        }

        /// <summary>Reads the text; with Text given, replaces it (or, with Overwrite false, inserts it at Start).</summary>
        public string Text(object Text = null, object Start = null, object Overwrite = null)
        {
            if (Com.Given(Text))
            {
                string old = Xl.Text;
                string next = Overwrite is false ? old.Insert(Math.Min(old.Length, Math.Max(0, (Com.Given(Start) ? Convert.ToInt32(Start) : 1) - 1)), (string)Text) : (string)Text;
                Xl.ClearText();
                Xl.AddText(next);
            }
            return Xl.Text;
        }

        public void Delete()
        {
            sheet.CommentShapes.Remove((row, column));
            sheet.Xl.Cell(row, column).Clear(XLClearOptions.Comments);
        }
    }
}
