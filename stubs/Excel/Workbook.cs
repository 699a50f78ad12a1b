/*
 * Stand-in for Excel's workbook objects (Microsoft.Office.Interop.Excel: Workbooks, Workbook,
 * Sheets, Worksheet, Tab, Names and Name). ClosedXML holds each workbook: its sheets, cells,
 * defined names, sheet visibility and the .xlsx file it opens and saves; each sheet's text boxes
 * go between the file and the sheet's shapes through Drawings. The stand-in adds what Excel keeps
 * beside the file: which sheet is active, each sheet's selection, ignored error checks. A missing
 * sheet or name throws a COMException, as Excel does.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Workbook.Wrap keeps one Worksheet per ClosedXML sheet, so sheet lookups, enumeration and
    /// names hand back the same object each time and its selection survives; sheet order, names and
    /// visibility are read from the ClosedXML workbook on each call.
    /// </summary>
    public class Workbooks : IEnumerable
    {
        private readonly Application app;
        internal readonly List<Workbook> List = new List<Workbook>();
        private int untitled;
        internal Workbooks(Application app) { this.app = app; }

        public int Count => List.Count;
        public Workbook this[object Index] => (Index is string name
            ? List.FirstOrDefault(w => string.Equals(w.Name, name, StringComparison.OrdinalIgnoreCase))
            : List.ElementAtOrDefault(Convert.ToInt32(Index) - 1)) ?? throw Com.Error("No such workbook.");

        /// <summary>A new workbook with one sheet, or an untitled copy of the template file given.</summary>
        public Workbook Add(object Template = null)
        {
            var xl = Template is string path ? Load(path) : new XLWorkbook();
            if (xl.Worksheets.Count == 0) xl.AddWorksheet("Sheet1");
            return Opened(new Workbook(app, xl, "Book" + ++untitled, ""));
        }

        /// <summary>
        /// Every argument after Filename is ignored in this stub; Excel honours them, for instance
        /// opening the file read-only when ReadOnly is True or using Password to open a protected
        /// file.
        /// </summary>
        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null,
            object Password = null, object WriteResPassword = null, object IgnoreReadOnlyRecommended = null,
            object Origin = null, object Delimiter = null, object Editable = null, object Notify = null,
            object Converter = null, object AddToMru = null, object Local = null, object CorruptLoad = null)
        {
            string full = System.IO.Path.GetFullPath(Filename);
            var open = List.FirstOrDefault(w => string.Equals(w.FullName, full, StringComparison.OrdinalIgnoreCase));
            if (open != null)
            {
                open.Activate();
                return open;
            }
            var book = new Workbook(app, Load(full), System.IO.Path.GetFileName(full), System.IO.Path.GetDirectoryName(full));
            Drawings.Read(book, full);
            return Opened(book);
        }

        public void Close()
        {
            foreach (var book in List.ToList()) book.Close();
        }

        public IEnumerator GetEnumerator() => List.ToList().GetEnumerator();

        private static XLWorkbook Load(string path)
        {
            try { return new XLWorkbook(path); }
            catch (Exception e) { throw Com.Error("Cannot open '" + path + "': " + e.Message); }
        }

        private Workbook Opened(Workbook book)
        {
            List.Add(book);
            book.Activate();
            return book;
        }
    }

    public class Workbook
    {
        internal readonly XLWorkbook Xl;
        internal readonly Window Window;
        private readonly Dictionary<IXLWorksheet, Worksheet> wrappers = new Dictionary<IXLWorksheet, Worksheet>();
        private string name, folder;
        private Worksheet active;

        internal Workbook(Application app, XLWorkbook xl, string name, string folder)
        {
            Application = app;
            Xl = xl;
            this.name = name;
            this.folder = folder;
            Window = new Window(this);
            Worksheets = new Sheets(this);
            Names = new Names(this, null);
            active = Worksheets.Cast<Worksheet>().FirstOrDefault(s => s.Xl.TabActive && s.IsShown)
                ?? Worksheets.Cast<Worksheet>().First(s => s.IsShown);
        }

        public Application Application { get; }
        public object Parent => Application;
        public string Name => name;
        /// <summary>The folder of the file, or "" for a workbook that was never saved.</summary>
        public string Path => folder;
        public string FullName => folder.Length == 0 ? name : System.IO.Path.Combine(folder, name);
        public Sheets Worksheets { get; }
        public Sheets Sheets => Worksheets;
        public Names Names { get; }
        public Windows Windows => new Windows(new[] { Window });
        public object ActiveSheet => active;
        public bool Saved { get; set; } = true;

        public void Activate() => Application.Activated(this);

        public void Save()
        {
            if (folder.Length == 0) SaveAs(System.IO.Path.Combine(Environment.CurrentDirectory, name));
            else
            {
                Xl.Save();
                Drawings.Write(this, FullName);
            }
            Saved = true;
        }

        /// <summary>
        /// Every argument after Filename is ignored here, so the file is always written by
        /// ClosedXML whatever FileFormat says; Excel uses FileFormat to choose the saved file's
        /// type.
        /// </summary>
        public void SaveAs(object Filename = null, object FileFormat = null, object Password = null, object WriteResPassword = null,
            object ReadOnlyRecommended = null, object CreateBackup = null, object AccessMode = null, object ConflictResolution = null,
            object AddToMru = null, object TextCodepage = null, object TextVisualLayout = null, object Local = null)
        {
            string full = System.IO.Path.GetFullPath((string)Filename);
            if (System.IO.Path.GetExtension(full).Length == 0) full += ".xlsx";
            try
            {
                Xl.SaveAs(full);
                Drawings.Write(this, full);
            }
            catch (Exception e) { throw Com.Error("Cannot save '" + full + "': " + e.Message); }
            name = System.IO.Path.GetFileName(full);
            folder = System.IO.Path.GetDirectoryName(full);
            Saved = true;
        }

        /// <summary>Raises WorkbookBeforeClose; unless it is cancelled, saves when SaveChanges is true and closes.</summary>
        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            if (Application.CancelClose(this)) return;
            // Only SaveChanges True saves here; when SaveChanges is omitted and the workbook has
            // unsaved changes, Excel asks the user, whereas this stub closes without saving.
            if (SaveChanges is true)
            {
                if (Com.Given(Filename)) SaveAs(Filename);
                else Save();
            }
            Application.Closed(this);
            Xl.Dispose();
        }

        internal Worksheet Wrap(IXLWorksheet sheet)
        {
            if (!wrappers.TryGetValue(sheet, out var wrapper)) wrappers[sheet] = wrapper = new Worksheet(this, sheet);
            return wrapper;
        }

        internal IEnumerable<Worksheet> All => Xl.Worksheets.OrderBy(s => s.Position).Select(Wrap).ToList();

        internal void SetActive(Worksheet sheet)
        {
            if (active == sheet) return;
            active = sheet;
            foreach (var s in All) s.Xl.TabActive = s == sheet;
            if (Application.ActiveWorkbook == this) Application.SheetActivated(sheet);
        }

        /// <summary>Makes another shown sheet active when the active one is hidden or deleted.</summary>
        internal void Leave(Worksheet sheet)
        {
            if (active == sheet) SetActive(All.First(s => s != sheet && s.IsShown));
        }

        internal void Forget(Worksheet sheet) => wrappers.Remove(sheet.Xl);
    }

    public class Sheets : IEnumerable
    {
        private readonly Workbook book;
        internal Sheets(Workbook book) { this.book = book; }

        public int Count => book.Xl.Worksheets.Count;

        public Worksheet this[object Index]
        {
            get
            {
                IXLWorksheet sheet = null;
                if (Index is string name) book.Xl.Worksheets.TryGetWorksheet(name, out sheet);
                else if (Index is int || Index is short || Index is long || Index is double)
                    sheet = book.Xl.Worksheets.FirstOrDefault(s => s.Position == Convert.ToInt32(Index));
                return sheet == null ? throw Com.Error("Subscript out of range.") : book.Wrap(sheet);
            }
        }

        /// <summary>Adds a sheet before Before, after After, or else before the active sheet, and activates it.</summary>
        public Worksheet Add(object Before = null, object After = null, object Count = null, object Type = null)
        {
            // Count and Type are ignored, so a single worksheet is added even when Count is
            // larger; Excel adds Count sheets.
            int position = Before is Worksheet before ? before.Index
                : After is Worksheet after ? after.Index + 1
                : ((Worksheet)book.ActiveSheet).Index;
            int number = this.Count + 1;
            while (book.Xl.Worksheets.Contains("Sheet" + number)) number++;
            var sheet = book.Wrap(book.Xl.Worksheets.Add("Sheet" + number, position));
            sheet.Activate();
            return sheet;
        }

        public IEnumerator GetEnumerator() => book.All.GetEnumerator();
    }

    public class Worksheet
    {
        internal readonly IXLWorksheet Xl;
        internal readonly Workbook Book;
        /// <summary>Error checks switched off per cell through Range.Errors.</summary>
        internal readonly HashSet<(int, int, XlErrorChecks)> IgnoredErrors = new HashSet<(int, int, XlErrorChecks)>();
        internal readonly Dictionary<(int, int), Shape> CommentShapes = new Dictionary<(int, int), Shape>();
        internal object Selection;
        internal Range ActiveCell;

        internal Worksheet(Workbook book, IXLWorksheet sheet)
        {
            Book = book;
            Xl = sheet;
            Shapes = new Shapes(this);
            Names = new Names(book, this);
            ActiveCell = new Range(this, new[] { new Area(1, 1, 1, 1) });
            Selection = ActiveCell;
        }

        public Application Application => Book.Application;
        public object Parent => Book;
        public int Index => Xl.Position;
        public Names Names { get; }
        public Shapes Shapes { get; }
        public Tab Tab => new Tab(this);

        public string Name
        {
            get => Xl.Name;
            set
            {
                try { Xl.Name = value; }
                catch (ArgumentException e) { throw Com.Error(e.Message); }
            }
        }

        public XlSheetVisibility Visible
        {
            get => Xl.Visibility == XLWorksheetVisibility.Visible ? XlSheetVisibility.xlSheetVisible
                : Xl.Visibility == XLWorksheetVisibility.Hidden ? XlSheetVisibility.xlSheetHidden : XlSheetVisibility.xlSheetVeryHidden;
            set
            {
                if (value == XlSheetVisibility.xlSheetVisible) Xl.Visibility = XLWorksheetVisibility.Visible;
                else
                {
                    if (!Book.All.Any(s => s != this && s.IsShown)) throw Com.Error("A workbook must keep at least one visible sheet.");
                    Xl.Visibility = value == XlSheetVisibility.xlSheetHidden ? XLWorksheetVisibility.Hidden : XLWorksheetVisibility.VeryHidden;
                    Book.Leave(this);
                }
            }
        }

        internal bool IsShown => Xl.Visibility == XLWorksheetVisibility.Visible;

        public Range Cells => new Range(this, new[] { Area.Sheet });
        public Range Rows => new Range(this, new[] { Area.Sheet }, RangeKind.Rows);
        public Range Columns => new Range(this, new[] { Area.Sheet }, RangeKind.Columns);
        public RangeIndexer Range => new RangeIndexer(this);
        public Range get_Range(object Cell1, object Cell2 = null) => Range[Cell1, Cell2];

        /// <summary>The box around every cell that holds a value, a formula, a format, a comment or a merge; A1 on an empty sheet.</summary>
        public Range UsedRange
        {
            get
            {
                var used = Xl.RangeUsed(XLCellsUsedOptions.All);
                return new Range(this, new[] { used == null ? new Area(1, 1, 1, 1)
                    : new Area(used.RangeAddress.FirstAddress.RowNumber, used.RangeAddress.FirstAddress.ColumnNumber,
                        used.RangeAddress.LastAddress.RowNumber, used.RangeAddress.LastAddress.ColumnNumber) });
            }
        }

        /// <summary>Activates the workbook and this sheet; a hidden sheet can't be activated.</summary>
        public void Activate()
        {
            if (!IsShown) throw Com.Error("Activate method of Worksheet class failed.");
            Book.Activate();
            Book.SetActive(this);
        }

        /// <summary>
        /// Replace is ignored and the sheet only becomes active; in Excel, Replace False adds the
        /// sheet to the current selection, grouping the sheets.
        /// </summary>
        public void Select(object Replace = null) => Activate();

        /// <summary>
        /// No confirmation is asked in this stub; Excel can ask before deleting a sheet unless
        /// Application.DisplayAlerts is False.
        /// </summary>
        public void Delete()
        {
            if (!Book.All.Any(s => s != this && s.IsShown)) throw Com.Error("A workbook must keep at least one visible sheet.");
            Book.Leave(this);
            Book.Forget(this);
            Xl.Delete();
        }

        /// <summary>Evaluates a formula (with or without its '=') on this sheet; the result reads as Value2 does, a failure as an error code.</summary>
        public object Evaluate(object Name)
        {
            object value;
            try { value = Excel.Range.ValueOf(Xl.Evaluate(((string)Name).TrimStart('='))); }
            catch (Exception) { return Excel.Range.ErrorCode(XLError.NameNotRecognized); }
            return value is DateTime t ? t.ToOADate() : value;
        }

        /// <summary>Copies the sheet before Before or after After, possibly into another workbook, and activates the copy.</summary>
        public void Copy(object Before = null, object After = null)
        {
            // With neither Before nor After, the copy lands in this workbook just before the
            // sheet; Excel instead puts the copy in a new workbook.
            var anchor = Before as Worksheet ?? After as Worksheet ?? this;
            int position = After is Worksheet ? anchor.Index + 1 : anchor.Index;
            var target = anchor.Book;
            string copyName = Name;
            for (int n = 2; target.Xl.Worksheets.Contains(copyName); n++) copyName = Name + " (" + n + ")";
            var copy = target.Wrap(Xl.CopyTo(target.Xl, copyName, position));
            copy.Visible = XlSheetVisibility.xlSheetVisible;
            copy.Activate();
        }

        /// <summary>The range an A1 reference ("B2", "A1:C3", "5:9", "C:E", "A1,C3", with an optional sheet prefix) or a sheet or workbook name points at.</summary>
        internal Range Resolve(string reference)
        {
            var parts = Area.Parse(reference, out string sheetName);
            if (parts != null && (sheetName == null || string.Equals(sheetName, Name, StringComparison.OrdinalIgnoreCase)))
                return new Range(this, parts);
            foreach (var names in new[] { Names, Book.Names })
            {
                var found = names.Find(reference);
                if (found?.RefersToRangeOrNull is Range range && range.Sheet == this) return range;
            }
            throw Com.Error("Method 'Range' of object '_Worksheet' failed: " + reference);
        }
    }

    public class Tab
    {
        private readonly Worksheet sheet;
        internal Tab(Worksheet sheet) { this.sheet = sheet; }
        public object Color
        {
            get => Colors.ToExcel(sheet.Xl.TabColor);
            set => sheet.Xl.TabColor = Colors.FromExcel(value);
        }
    }

    /// <summary>A workbook's names (both scopes; a sheet's name reads as Sheet!Label) or one sheet's names.</summary>
    public class Names : IEnumerable
    {
        private readonly Workbook book;
        private readonly Worksheet sheet;
        internal Names(Workbook book, Worksheet sheet)
        {
            this.book = book;
            this.sheet = sheet;
        }

        private IEnumerable<Name> List => (sheet == null
                ? book.Xl.DefinedNames.Select(n => new DefinedName(book, null, n))
                    .Concat(book.All.SelectMany(s => s.Xl.DefinedNames.Select(n => new DefinedName(book, s, n))))
                : sheet.Xl.DefinedNames.Select(n => new DefinedName(book, sheet, n)))
            .OrderBy(n => n.Name, StringComparer.OrdinalIgnoreCase).ToList<Name>();

        public int Count => List.Count();
        public IEnumerator GetEnumerator() => List.GetEnumerator();

        public Name Item(object Index = null, object IndexLocal = null, object RefersTo = null)
        {
            // IndexLocal and RefersTo are ignored, so a name can be found only by its name or
            // position; Excel can also look a name up by what it refers to.
            var found = Index is string name ? Find(name)
                : Com.Given(Index) ? List.ElementAtOrDefault(Convert.ToInt32(Index) - 1) as DefinedName : null;
            return found ?? throw Com.Error("No such name: " + Index);
        }

        internal DefinedName Find(string name)
        {
            var (owner, label) = Split(name);
            var scope = owner ?? sheet;
            if (scope != null) return scope.Xl.DefinedNames.TryGetValue(label, out var local) ? new DefinedName(book, scope, local) : null;
            return book.Xl.DefinedNames.TryGetValue(label, out var global) ? new DefinedName(book, null, global) : null;
        }

        /// <summary>Adds or replaces a name. RefersTo is a Range or a formula such as "=Sheet1!$A$1" or "=16777215".</summary>
        public Name Add(object Name = null, object RefersTo = null, object Visible = null, object MacroType = null,
            object ShortcutKey = null, object Category = null, object NameLocal = null, object RefersToLocal = null,
            object CategoryLocal = null, object RefersToR1C1 = null, object RefersToR1C1Local = null)
        {
            var (owner, label) = Split((string)Name);
            var scope = (owner ?? sheet)?.Xl.DefinedNames ?? book.Xl.DefinedNames;
            if (scope.Contains(label)) scope.Delete(label);
            IXLDefinedName added;
            try
            {
                // RefersToR1C1, NameLocal and the other Local arguments are ignored; Excel also
                // accepts the name and its formula through them.
                added = scope.Add(label, RefersTo is Range range ? range.SheetAddress : ((string)RefersTo).TrimStart('='));
            }
            catch (ArgumentException e) { throw Com.Error(e.Message); }
            if (Com.Given(Visible)) added.Visible = Convert.ToBoolean(Visible);
            return new DefinedName(book, owner ?? sheet, added);
        }

        private (Worksheet, string) Split(string name)
        {
            int bang = name.LastIndexOf('!');
            if (bang < 0) return (null, name);
            string owner = name.Substring(0, bang).Trim('\'').Replace("''", "'");
            return (book.Worksheets[owner], name.Substring(bang + 1));
        }
    }

    public interface Name
    {
        string Name { get; set; }
        object RefersTo { get; set; }
        Range RefersToRange { get; }
        bool Visible { get; set; }
        object Parent { get; }
        void Delete();
    }

    internal sealed class DefinedName : Name
    {
        private readonly Workbook book;
        private readonly Worksheet sheet;
        private readonly IXLDefinedName xl;
        internal DefinedName(Workbook book, Worksheet sheet, IXLDefinedName xl)
        {
            this.book = book;
            this.sheet = sheet;
            this.xl = xl;
        }

        public object Parent => (object)sheet ?? book;

        public string Name
        {
            get => sheet == null ? xl.Name : Area.QuoteSheet(sheet.Name) + "!" + xl.Name;
            set
            {
                try { xl.Name = value.Substring(value.LastIndexOf('!') + 1); }
                catch (ArgumentException e) { throw Com.Error(e.Message); }
            }
        }

        public object RefersTo
        {
            get => "=" + xl.RefersTo;
            set => xl.SetRefersTo(((string)value).TrimStart('='));
        }

        public bool Visible
        {
            get => xl.Visible;
            set => xl.Visible = value;
        }

        public Range RefersToRange => RefersToRangeOrNull ?? throw Com.Error("The name does not refer to a range.");

        internal Range RefersToRangeOrNull
        {
            get
            {
                var ranges = xl.IsValid ? xl.Ranges.ToList() : new List<IXLRange>();
                if (ranges.Count == 0 || ranges.Any(r => r.Worksheet != ranges[0].Worksheet)) return null;
                return new Range(book.Wrap(ranges[0].Worksheet), ranges.Select(r => new Area(
                    r.RangeAddress.FirstAddress.RowNumber, r.RangeAddress.FirstAddress.ColumnNumber,
                    r.RangeAddress.LastAddress.RowNumber, r.RangeAddress.LastAddress.ColumnNumber)));
            }
        }

        public void Delete() => xl.Delete();
    }
}
