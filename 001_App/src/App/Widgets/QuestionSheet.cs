/*
 * Keeps a question log on its own worksheet, where row 1 holds headers and each later row is one
 * question. Adding a question creates the sheet on demand, binds the cells to a new hidden
 * workbook name and appends a row. Reading turns rows back into MergeRequest objects and prefers
 * the live binding over the stored address text. Deleting removes rows together with their names
 * and closes the gaps in numbering. Selecting merges the stored addresses, activates and selects
 * them, and centres them in the window.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using App.Text;

namespace App.Widgets
{
    using Excel = Microsoft.Office.Interop.Excel;

    /// <summary>
    /// Лист вопросов книги: чтение, добавление, удаление и переход к ячейкам вопроса.
    /// </summary>
    internal static partial class QuestionSheet
    {
        /// <summary>Имя техлиста.</summary>
        public const string SheetName = "Вопросы";
        /// <summary>
        /// Prefix of every hidden name created for a question; deletion, reading and the overlap
        /// scan test it to tell question names from other workbook names.
        /// </summary>
        private const string RangeNamePrefix = "ptoPRO_Q_";

        private static readonly string FieldsSeparator = StringPool.GetString286();
        private static readonly string NamesSeparator = StringPool.GetString281();

        /// <summary>
        /// Header texts for row 1, in the column order that every Cell(ws, row, n) call relies on:
        /// number, sheet, address, text, date, author, binding, overlapping names.
        /// </summary>
        private static readonly string[] Headers = {
            "№", "Лист", "Ячейка", "Текст вопроса", "Дата", "Автор", "Статус", "Мета"
        };

        /// <summary>Читает вопросы из листа вопросов; пустой список, если листа нет.</summary>
        public static List<MergeRequest> ReadQuestions(Excel.Workbook workbook)
        {
            var list = new List<MergeRequest>();
            var ws = GetExisting(workbook);
            if (ws == null) return list;
            // LastRow looks only at column 1, so on a sheet with just headers it returns 1 and the
            // loop does not run.
            int last = LastRow(ws);
            for (int row = 2; row <= last; row++)
            {
                string listed = Cell(ws, row, 2);
                // A row without a sheet name is not a question; the same test decides which rows
                // get a number when renumbering.
                if (listed.Length == 0) continue;
                // Cell reads the displayed text, and a number that does not parse leaves number at
                // 0.
                int.TryParse(Cell(ws, row, 1), NumberStyles.Integer,
                    CultureInfo.InvariantCulture, out int number);
                var (sheet, cell, hidden) = ReadReference(workbook, ws, row);
                // The live binding wins: the sheet and address text from columns 2 and 3 are used
                // only when ReadReference returns null for them.
                list.Add(new MergeRequest(row, number,
                    sheet ?? listed, cell ?? Cell(ws, row, 3),
                    Cell(ws, row, 4), Cell(ws, row, 5), Cell(ws, row, 6), hidden));
            }
            return list;
        }

        /// <summary>Дописывает вопрос в конец листа вопросов и запоминает привязку под скрытым именем.</summary>
        public static void AddQuestionRow(Excel.Workbook workbook, Excel.Range range, string text)
        {
            var ws = GetOrCreate(workbook);
            // Max keeps the new row below the header even when column 1 is empty.
            int row = Math.Max(2, LastRow(ws) + 1);
            // Taking the maximum plus one rather than the count keeps numbers unique when there
            // are gaps; with no questions DefaultIfEmpty gives 0, so the first number is 1.
            int number = ReadQuestions(workbook).Select(q => q.Number()).DefaultIfEmpty(0).Max() + 1;
            // Twelve hex digits of a fresh GUID make a distinct name, and the false argument
            // creates it as an invisible name.
            string name = RangeNamePrefix + Guid.NewGuid().ToString("N").Substring(0, 12);
            workbook.Names.Add(name, range, false);

            ws.Cells[row, 1].Value2 = (double)number;
            ws.Cells[row, 2].Value2 = range.Worksheet.Name;
            ws.Cells[row, 3].Value2 = Address(range);
            ws.Cells[row, 4].Value2 = text;
            // Stored as an OLE Automation date number and displayed through the column 5 format
            // set in EnsureLayout.
            ws.Cells[row, 5].Value2 = DateTime.Now.ToOADate();
            ws.Cells[row, 6].Value2 = Environment.UserName;
            ws.Cells[row, 7].Value2 = name;
            // OverlappingNames is lazy and runs here, after the new name was added; its prefix
            // check skips that name.
            ws.Cells[row, 8].Value2 = string.Join(NamesSeparator, OverlappingNames(range));
            EnsureLayout(ws);
        }

        /// <summary>Удаляет переданные вопросы с листа вместе с их скрытыми именами и перенумеровывает оставшиеся.</summary>
        public static void DeleteQuestions(Excel.Workbook workbook, IEnumerable<MergeRequest> questions)
        {
            var ws = GetExisting(workbook);
            if (ws == null) return;
            // Rows are deleted from the bottom up, so each deletion shifts only rows already
            // handled and the remaining Row() values still point at their rows.
            foreach (var question in questions.OrderByDescending(q => q.Row()))
            {
                string name = Cell(ws, question.Row(), 7);
                if (name.StartsWith(RangeNamePrefix, StringComparison.Ordinal))
                {
                    // A name that is already gone makes Item throw; this is ignored so that the
                    // row is still deleted.
                    try { workbook.Names.Item(name).Delete(); }
                    catch (System.Runtime.InteropServices.COMException) { }
                }
                ws.Rows[question.Row()].Delete(Excel.XlDeleteShiftDirection.xlShiftUp);
            }
            int number = 1;
            // LastRow is recomputed on each pass, and numbers run 1, 2, 3 over rows with a sheet
            // name, so deleting question 2 of 1, 2, 3 turns the last one into 2.
            for (int row = 2; row <= LastRow(ws); row++)
                if (Cell(ws, row, 2).Length != 0) ws.Cells[row, 1].Value2 = (double)number++;
        }

        /// <summary>Фокус на ячейку вопроса: указанный лист, выделение и перевод на экран.</summary>
        public static void SelectQuestion(Excel.Application app, Excel.Workbook workbook, MergeRequest question)
        {
            if (question.IsHidden())
                throw new InvalidOperationException("Ячейки из скрытого диапазона на экран не выносятся.");

            // Indexing by a sheet name that no longer exists throws a COMException, which reaches
            // the caller.
            Excel.Worksheet ws = workbook.Worksheets[question.Sheet()];
            // Each trimmed piece is an address on this one sheet, and Union merges the pieces into
            // one multi-area range.
            var areas = question.Address().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(address => address.Trim()).ToList();
            // With no addresses nothing is selected and the screen is left as it was.
            if (areas.Count == 0) return;
            Excel.Range all = ws.Range[areas[0]];
            foreach (string address in areas.Skip(1)) all = app.Union(all, ws.Range[address]);

            // Screen updating stays off while the sheet is switched and scrolled, and the finally
            // block turns it back on even when a step throws. Select works only on the active
            // sheet and ScrollToReference uses the active window, so Activate must come before
            // both.
            app.ScreenUpdating = false;
            try
            {
                RevealRange(ws, all);
                ws.Activate();
                all.Select();
                ScrollToReference(app, all);
            }
            finally { app.ScreenUpdating = true; }
        }

        /// <summary>Открывает лист вопросов, при необходимости создавая его.</summary>
        public static void ActivateSheet(Excel.Workbook workbook)
        {
            GetOrCreate(workbook).Activate();
        }

        /// <summary>
        /// Куда привязан вопрос: по формуле в служебном столбце, иначе по скрытому имени.
        /// hidden = true, когда привязка недоступна: ссылка испорчена или имя не найдено.
        /// </summary>
        private static (string sheet, string cell, bool hidden) ReadReference(Excel.Workbook workbook, Excel.Worksheet log, int row)
        {
            // Column 7 holds either a formula pointing at the question cells or the text of a
            // hidden name, and a formula takes priority.
            Excel.Range binding = log.Cells[row, 7];
            // HasFormula comes back as an object, so it is tested as bool before use.
            object hasFormula = binding.HasFormula;
            if (hasFormula is bool && (bool)hasFormula)
            {
                string formula = binding.Formula as string ?? "";
                if (formula.Contains("скрыл вопрос"))
                    return (null, null, true);
                return ParseReferenceFormula(formula);
            }
            string name = Cell(log, row, 7);
            // Text without the prefix is no binding at all: the caller falls back to columns 2 and
            // 3 and the question is not hidden.
            if (!name.StartsWith(RangeNamePrefix, StringComparison.Ordinal))
                return (null, null, false);
            try
            {
                Excel.Name bound = workbook.Names.Item(name);
                if ((bound.RefersTo as string ?? "").Contains("скрыл вопрос"))
                    return (null, null, true);
                // RefersToRange throws when the name no longer refers to a range; the catch below
                // then reports the question as hidden.
                Excel.Range target = bound.RefersToRange;
                return (target.Worksheet.Name, Address(target), false);
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                return (null, null, true);
            }
        }

        /// <summary>
        /// Parses a reference formula term by term. Example: =Лист1!A1+'My Sheet'!B2 splits on the
        /// plus sign into two terms; the first gives sheet Лист1, and the cells A1 and B2 are
        /// joined with FieldsSeparator. Only the first term's sheet is kept, and terms without an
        /// exclamation mark are skipped. If no term remains, everything is null and the question is
        /// not hidden.
        /// </summary>
        private static (string sheet, string cell, bool hidden) ParseReferenceFormula(string formula)
        {
            string sheet = null;
            var cells = new List<string>();
            foreach (string term in formula.TrimStart('=').Split('+'))
            {
                string part = term.Trim();
                if (part.StartsWith("ПРОСТР", StringComparison.OrdinalIgnoreCase))
                    part = part.Substring("ПРОСТР(".Length).TrimEnd(')');
                int bang = part.LastIndexOf('!');
                if (bang < 0) continue;
                string sheetName = part.Substring(0, bang);
                if (sheetName.StartsWith("'") && sheetName.EndsWith("'") && sheetName.Length >= 2)
                    sheetName = sheetName.Substring(1, sheetName.Length - 2); // имя листа с пробелами Excel берёт в кавычки
                // A doubled apostrophe inside a quoted sheet name stands for one apostrophe.
                if (sheet == null) sheet = sheetName.Replace("''", "'");
                cells.Add(part.Substring(bang + 1).Replace("\"", ""));
            }
            return cells.Count == 0 ? (null, null, false) : (sheet, string.Join(FieldsSeparator, cells), false);
        }

        /// <summary>Выносит все области видимого адреса в центр видимой части окна, чтобы ни одна не уехала за край экрана.</summary>
        private static void ScrollToReference(Excel.Application app, Excel.Range range)
        {
            // Any COM failure while scrolling is swallowed, so the selection already made stays in
            // place.
            try
            {
                // Bounding box of all areas. Example: areas at rows 100–105 and 118–120 give top
                // 100 and bottom 120.
                int top = int.MaxValue, bottom = 0, left = int.MaxValue, right = 0;
                foreach (Excel.Range area in range.Areas)
                {
                    top = Math.Min(top, area.Row);
                    bottom = Math.Max(bottom, area.Row + area.Rows.Count - 1);
                    left = Math.Min(left, area.Column);
                    right = Math.Max(right, area.Column + area.Columns.Count - 1);
                }
                Excel.Window window = app.ActiveWindow;
                int visibleRows = Math.Max(1, window.VisibleRange.Rows.Count - window.SplitRow);
                int visibleCols = Math.Max(1, window.VisibleRange.Columns.Count - window.SplitColumn);
                // Centre of the box minus half the visible span, never above the first row past a
                // frozen split. Example: top 100, bottom 120, 40 visible rows and no split give
                // 100 + 10 − 20 = 90.
                window.ScrollRow = Math.Max(window.SplitRow + 1, top + (bottom - top) / 2 - visibleRows / 2);
                window.ScrollColumn = Math.Max(window.SplitColumn + 1, left + (right - left) / 2 - visibleCols / 2);
            }
            catch (System.Runtime.InteropServices.COMException)
            {
            }
        }

        /// <summary>
        /// Имена книги, диапазоны которых пересекаются с областью вопроса на том же листе;
        /// собственные имена вопросов и служебные имена пропускаются, каждое имя — один раз.
        /// </summary>
        private static IEnumerable<string> OverlappingNames(Excel.Range area)
        {
            Excel.Worksheet sheet = area.Worksheet;
            // Names are read from the workbook that owns the sheet, so no workbook argument is
            // needed.
            Excel.Workbook workbook = (Excel.Workbook)sheet.Parent;
            var seen = new HashSet<string>();
            foreach (Excel.Name name in workbook.Names)
            {
                // Sheet-scoped names come as Sheet!Label and only the label is compared and
                // returned; with no exclamation mark IndexOf gives −1 and the whole name is kept.
                string label = name.Name.Substring(name.Name.IndexOf('!') + 1);
                if (label.StartsWith(RangeNamePrefix, StringComparison.Ordinal) || label.StartsWith("жрпс", StringComparison.Ordinal)) continue;
                Excel.Range range;
                // Names that do not refer to a range throw here and are skipped.
                try { range = name.RefersToRange; }
                catch (System.Runtime.InteropServices.COMException) { continue; }
                if (range == null || range.Worksheet.Name != sheet.Name) continue;
                // Intersect returns null when the two ranges do not overlap.
                if (sheet.Application.Intersect(area, range) == null) continue;
                // The same label on several sheets is returned only once.
                if (!seen.Add(label)) continue;
                yield return label;
            }
        }

        private static Excel.Worksheet GetExisting(Excel.Workbook workbook)
        {
            // Indexing a missing sheet throws a COMException, which becomes null so that callers
            // can test for absence.
            try { return workbook.Worksheets[SheetName]; }
            catch (System.Runtime.InteropServices.COMException) { return null; }
        }

        private static Excel.Worksheet GetOrCreate(Excel.Workbook workbook)
        {
            var ws = GetExisting(workbook);
            if (ws != null) return ws;
            // Adding a sheet makes it active, so the sheet that was active before is remembered
            // and reactivated at the end. It is null when the active sheet is not a worksheet, and
            // then nothing is reactivated.
            var current = workbook.ActiveSheet as Excel.Worksheet;
            var after = (Excel.Worksheet)workbook.Worksheets[workbook.Worksheets.Count];
            ws = (Excel.Worksheet)workbook.Worksheets.Add(After: after);
            ws.Name = SheetName;
            for (int i = 0; i < Headers.Length; i++) ws.Cells[1, i + 1].Value2 = Headers[i];
            EnsureLayout(ws);
            if (current != null) current.Activate();
            return ws;
        }

        private static void EnsureLayout(Excel.Worksheet ws)
        {
            // Widths are set only for the six visible columns; columns 7 and 8 are hidden below.
            double[] widths = { 8, 18, 32, 60, 20, 18 };
            for (int i = 0; i < widths.Length; i++) ws.Columns[i + 1].ColumnWidth = widths[i];
            ws.Columns[7].Hidden = true; // имя привязки
            ws.Columns[8].Hidden = true; // имена пересекающихся диапазонов
            ws.Columns[4].WrapText = true;
            ws.Columns[5].NumberFormat = "dd.mm.yyyy hh:mm";
            Excel.Range head = ws.Rows[1];
            head.Font.Bold = true;
            head.Interior.Color = 0xD9D9D9;
        }

        /// <summary>
        /// Row of the last non-empty cell in column 1, found by jumping up from the bottom row of
        /// the sheet; for an empty column it is 1.
        /// </summary>
        private static int LastRow(Excel.Worksheet ws) => ws.Cells[ws.Rows.Count, 1].End(Excel.XlDirection.xlUp).Row;
        /// <summary>
        /// Every area becomes a relative A1 address without dollar signs, and the areas are joined
        /// with FieldsSeparator.
        /// </summary>
        private static string Address(Excel.Range range) => string.Join(FieldsSeparator, range.Areas.Cast<Excel.Range>().Select(r => r.Address[false, false, Excel.XlReferenceStyle.xlA1] ?? ""));
        /// <summary>
        /// Trimmed displayed text of the cell, so numbers and dates come back as formatted and an
        /// empty cell gives an empty string.
        /// </summary>
        private static string Cell(Excel.Worksheet ws, int row, int col) =>
            (ws.Cells[row, col].Text as string ?? "").Trim();
    }
}
