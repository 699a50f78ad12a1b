/*
 * Stand-in for Excel's Application object (Microsoft.Office.Interop.Excel.Application and
 * _Application), its windows and panes, WorksheetFunction, the find/replace formats and Office's
 * CommandBars. The workbooks themselves live in ClosedXML (Workbook.cs); what Excel keeps on screen
 * is plain state here: the active workbook, sheet, selection and window, the macro caller, key
 * bindings, the undo entry, the status bar and the commands run through CommandBars, so a host or a
 * test can set and read them. The application events are raised when the state they describe
 * changes, unless EnableEvents is false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    public delegate void AppEvents_SheetActivateEventHandler(object Sh);
    public delegate void AppEvents_WorkbookActivateEventHandler(Workbook Wb);
    public delegate void AppEvents_WindowActivateEventHandler(Workbook Wb, Window Wn);
    public delegate void AppEvents_WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);
    public delegate void AppEvents_SheetSelectionChangeEventHandler(object Sh, Range Target);

    public interface _Application
    {
        Range Intersect(Range Arg1, Range Arg2, params object[] Args);
        Range Union(Range Arg1, Range Arg2, params object[] Args);
    }

    public class Application : _Application
    {
        public Application()
        {
            Workbooks = new Workbooks(this);
            WorksheetFunction = new WorksheetFunction();
        }

        public event AppEvents_SheetActivateEventHandler SheetActivate;
        public event AppEvents_WorkbookActivateEventHandler WorkbookActivate;
        public event AppEvents_WindowActivateEventHandler WindowActivate;
        public event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
        public event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;

        public Workbooks Workbooks { get; }
        public Workbook ActiveWorkbook { get; private set; }
        public object ActiveSheet => ActiveWorkbook?.ActiveSheet;
        public Range ActiveCell => (ActiveSheet as Worksheet)?.ActiveCell;
        public object Selection => (ActiveSheet as Worksheet)?.Selection;
        public Window ActiveWindow => ActiveWorkbook?.Window;
        public Windows Windows => new Windows(Workbooks.List.Select(w => w.Window));
        public WorksheetFunction WorksheetFunction { get; }
        public Microsoft.Office.Core.CommandBars CommandBars { get; } = new Microsoft.Office.Core.CommandBars();
        public CellFormat FindFormat { get; } = new CellFormat();
        public CellFormat ReplaceFormat { get; } = new CellFormat();

        /// <summary>Excel's Caller: the name of the shape whose macro runs, or a cell reference. The host sets it before it runs a macro.</summary>
        public object Caller { get; set; }
        public object this[object Index] => Caller;

        public bool ScreenUpdating { get; set; } = true;
        public bool EnableEvents { get; set; } = true;
        public bool DisplayAlerts { get; set; } = true;
        public object StatusBar { get; set; } = false;
        public int Hwnd { get; set; }
        public XlCutCopyMode CutCopyMode { get; set; }

        /// <summary>Keys rebound through OnKey, with the procedure each now runs.</summary>
        public Dictionary<string, string> KeyBindings { get; } = new Dictionary<string, string>();
        public void OnKey(string Key, object Procedure = null)
        {
            if (Com.Given(Procedure)) KeyBindings[Key] = Procedure.ToString();
            else KeyBindings.Remove(Key);
        }

        /// <summary>The entry that OnUndo put at the top of Excel's undo list, and the macro it runs.</summary>
        public string UndoText { get; private set; }
        public string UndoProcedure { get; private set; }
        public void OnUndo(string Text, string Procedure)
        {
            UndoText = Text;
            UndoProcedure = Procedure;
        }

        /// <summary>InputBox records its prompt and returns InputBoxResult, which the host sets (false is Cancel).</summary>
        public string InputBoxPrompt { get; private set; }
        public object InputBoxResult { get; set; } = false;
        public object InputBox(string Prompt, object Title = null, object Default = null, object Left = null, object Top = null,
            object HelpFile = null, object HelpContextID = null, object Type = null)
        {
            InputBoxPrompt = Prompt;
            return InputBoxResult;
        }

        public void Goto(object Reference = null, object Scroll = null)
        {
            var range = Reference as Range ?? throw Com.Error("Reference is not a range.");
            range.Worksheet.Activate();
            if (Scroll is true)
            {
                ActiveWindow.ScrollRow = range.Row;
                ActiveWindow.ScrollColumn = range.Column;
            }
            range.Select();
        }

        public Range Intersect(Range Arg1, Range Arg2, params object[] Args)
        {
            var parts = Arg1.Parts.ToList();
            foreach (var other in new[] { Arg2 }.Concat(Args.OfType<Range>()))
            {
                if (other.Sheet != Arg1.Sheet) throw Com.Error("Ranges are on different sheets.");
                parts = parts.SelectMany(a => other.Parts.Select(b => a.Intersect(b))).Where(a => a.HasValue).Select(a => a.Value).ToList();
            }
            return parts.Count == 0 ? null : new Range(Arg1.Sheet, parts);
        }

        public Range Union(Range Arg1, Range Arg2, params object[] Args)
        {
            var all = new[] { Arg1, Arg2 }.Concat(Args.OfType<Range>()).ToList();
            if (all.Any(r => r.Sheet != Arg1.Sheet)) throw Com.Error("Ranges are on different sheets.");
            return new Range(Arg1.Sheet, all.SelectMany(r => r.Parts));
        }

        internal void Activated(Workbook book)
        {
            if (ActiveWorkbook == book) return;
            ActiveWorkbook = book;
            if (book == null || !EnableEvents) return;
            WorkbookActivate?.Invoke(book);
            WindowActivate?.Invoke(book, book.Window);
        }

        internal void SheetActivated(Worksheet sheet)
        {
            if (EnableEvents) SheetActivate?.Invoke(sheet);
        }

        internal void SelectionChanged(Worksheet sheet, Range target)
        {
            if (EnableEvents) SheetSelectionChange?.Invoke(sheet, target);
        }

        internal bool CancelClose(Workbook book)
        {
            bool cancel = false;
            if (EnableEvents) WorkbookBeforeClose?.Invoke(book, ref cancel);
            return cancel;
        }

        internal void Closed(Workbook book)
        {
            Workbooks.List.Remove(book);
            if (ActiveWorkbook == book) Activated(Workbooks.List.LastOrDefault());
        }
    }

    internal static class Com
    {
        internal static COMException Error(string message) => new COMException(message, unchecked((int)0x800A03EC));
        internal static bool Given(object value) => value != null && !(value is Missing);
    }

    public class Windows : IEnumerable
    {
        private readonly List<Window> list;
        internal Windows(IEnumerable<Window> windows) { list = windows.ToList(); }
        public int Count => list.Count;
        public Window this[object Index] => list[Convert.ToInt32(Index) - 1];
        public IEnumerator GetEnumerator() => list.GetEnumerator();
    }

    /// <summary>A workbook's one window. The view state is plain; gridlines and frozen panes go to the active sheet's ClosedXML view, so they are saved.</summary>
    public class Window
    {
        private const int ShownRows = 40, ShownColumns = 16;
        private readonly Workbook book;
        private bool frozen;
        internal Window(Workbook book) { this.book = book; }

        public object Parent => book;
        public string Caption => book.Name;
        public int Hwnd { get; set; }
        public bool Visible { get; set; } = true;
        public int ScrollRow { get; set; } = 1;
        public int ScrollColumn { get; set; } = 1;
        public int SplitRow { get; set; }
        public int SplitColumn { get; set; }
        private Worksheet Sheet => book.ActiveSheet as Worksheet;

        public bool DisplayGridlines
        {
            get => Sheet?.Xl.ShowGridLines ?? true;
            set { if (Sheet != null) Sheet.Xl.ShowGridLines = value; }
        }

        /// <summary>Freezes at SplitRow/SplitColumn, or above and left of the active cell when no split is set.</summary>
        public bool FreezePanes
        {
            get => frozen;
            set
            {
                frozen = value;
                if (!value) SplitRow = SplitColumn = 0;
                else if (SplitRow == 0 && SplitColumn == 0 && Sheet?.ActiveCell is Range cell)
                {
                    SplitRow = Math.Max(0, cell.Row - ScrollRow);
                    SplitColumn = Math.Max(0, cell.Column - ScrollColumn);
                }
                Sheet?.Xl.SheetView.Freeze(SplitRow, SplitColumn);
            }
        }

        public Range VisibleRange => Sheet == null ? null
            : new Range(Sheet, new[] { new Area(ScrollRow, ScrollColumn, Math.Min(Area.MaxRows, ScrollRow + ShownRows - 1), Math.Min(Area.MaxColumns, ScrollColumn + ShownColumns - 1)) });

        public Panes Panes => new Panes(this);
        public int PointsToScreenPixelsX(int Points) => (int)Math.Round(Points * 96 / 72.0);
        public int PointsToScreenPixelsY(int Points) => (int)Math.Round(Points * 96 / 72.0);
        public void Activate() => book.Activate();
    }

    public class Panes
    {
        private readonly Window window;
        internal Panes(Window window) { this.window = window; }
        public int Count => 1;
        public Pane this[int Index] => Index == 1 ? new Pane(window) : throw Com.Error("No such pane.");
    }

    public class Pane
    {
        private readonly Window window;
        internal Pane(Window window) { this.window = window; }
        public Range VisibleRange => window.VisibleRange;
        public int ScrollRow { get => window.ScrollRow; set => window.ScrollRow = value; }
        public int ScrollColumn { get => window.ScrollColumn; set => window.ScrollColumn = value; }
        public int PointsToScreenPixelsX(int Points) => window.PointsToScreenPixelsX(Points);
        public int PointsToScreenPixelsY(int Points) => window.PointsToScreenPixelsY(Points);
    }

    public class WorksheetFunction
    {
        /// <summary>Counts the non-empty cells of the ranges and the other values given.</summary>
        public double CountA(object Arg1, params object[] Args)
        {
            double count = 0;
            foreach (object arg in new[] { Arg1 }.Concat(Args).Where(Com.Given))
                count += arg is Range range ? range.ReadCells().Count(c => !c.Value.IsBlank) : 1;
            return count;
        }
    }

    /// <summary>The format that Range.Replace looks for (FindFormat) or puts in its place (ReplaceFormat).</summary>
    public class CellFormat
    {
        public Interior Interior { get; private set; } = new Interior(null);
        public void Clear() => Interior = new Interior(null);
        internal bool Matches(ClosedXML.Excel.IXLCell cell) => Interior.Matches(cell);
        internal void ApplyTo(Range cell) => Interior.ApplyTo(cell);
    }
}

namespace Microsoft.Office.Core
{
    /// <summary>Runs no command: it records what ExecuteMso was asked to run, and reports every command enabled but those in Disabled.</summary>
    public class CommandBars
    {
        public List<string> Executed { get; } = new List<string>();
        public HashSet<string> Disabled { get; } = new HashSet<string>();
        public void ExecuteMso(string idMso) => Executed.Add(idMso);
        public bool GetEnabledMso(string idMso) => !Disabled.Contains(idMso);
    }
}
