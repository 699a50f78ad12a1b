/*
 * Each test gets a fresh workbook whose first sheet is "Plan", while all tests share one Excel and
 * point ExcelDna and PanelController's private application at it. Questions are added by calling
 * the controller's private methods through reflection with cells selected, then running the queued
 * macros. Results are read from the log sheet named by QuestionSheet.SheetName: columns 1-4 hold
 * the number, sheet, address and text, and column 7 holds the name of a workbook name that binds
 * the question to its cells.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App.Widgets;
using ExcelDna.Integration;
using fennoVan.AddIn.Commands;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

// The questions page's actions on the Excel stand-in, called as the panel calls them once past the
// licence gate that nobody can get through. The panel controller is one per process, so the class
// shares the panel's collection.
[Collection("Panel")]
public class QuestionsTests : IDisposable
{
    private static readonly Excel.Application App = new Excel.Application();
    private readonly Excel.Workbook book;
    private readonly Excel.Worksheet plan;

    public QuestionsTests()
    {
        ExcelDnaUtil.Application = App;
        // Set in every constructor because other classes in the collection set this same field to
        // their own Excel.
        typeof(PanelController).GetField("_application", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, App);
        book = App.Workbooks.Add();
        plan = (Excel.Worksheet)book.Worksheets[1];
        plan.Name = "Plan";
    }

    public void Dispose()
    {
        // Runs any macros still queued, so none is left waiting when the workbooks close.
        ExcelAsyncUtil.RunQueuedMacros();
        App.Workbooks.Close();
    }

    /// <summary>
    /// Finds a non-public static method by name; exceptions it throws arrive wrapped in
    /// TargetInvocationException.
    /// </summary>
    private static void Call(string method, params object[] args) =>
        typeof(PanelController).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);

    private void Ask(string cells, string text)
    {
        // AddQuestion works on the current selection, so the sheet is activated and the cells
        // selected first; the write itself runs as a queued macro.
        plan.Activate();
        plan.Range[cells].Select();
        Call("AddQuestion", text);
        ExcelAsyncUtil.RunQueuedMacros();
    }

    private Excel.Worksheet Log => (Excel.Worksheet)book.Worksheets[QuestionSheet.SheetName];

    /// <summary>
    /// Cell values come back as Excel stores them, so the question number reads as a double, 1d and
    /// not 1.
    /// </summary>
    private object[] Row(int row) => Enumerable.Range(1, 4).Select(c => Log.Cells[row, c].Value2).ToArray();

    /// <summary>Runs act while a timer answers each message box it opens with the given button.</summary>
    private static void Answering(DialogResult answer, Action act)
    {
        using (var timer = new Timer { Interval = 150 })
        {
            timer.Tick += (s, e) =>
            {
                var box = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
                // Setting DialogResult on a modal form closes it with that result, as a button
                // click would.
                if (box != null) box.DialogResult = answer;
            };
            timer.Start();
            act();
        }
    }

    [Fact]
    public void AskingWritesANumberedRowBoundToTheCellsAndUndoTakesItBack()
    {
        // The two-area selection is logged as "B2:C3;E5", with ';' between areas, while the bound
        // name still refers to the areas as "B2:C3,E5".
        Ask("B2:C3,E5", "why?");
        Ask("A1", "and this?");

        Assert.Same(plan, App.ActiveSheet);
        Assert.Equal(new object[] { 1d, "Plan", "B2:C3;E5", "why?" }, Row(2));
        Assert.Equal(new object[] { 2d, "Plan", "A1", "and this?" }, Row(3));
        Assert.Equal("B2:C3,E5", book.Names.Item(Log.Cells[2, 7].Value2).RefersToRange.Address[false, false]);

        Assert.Equal(UndoCommand.UndoCommandName, App.UndoProcedure);
        // Undo takes back only the second question: its row empties and its name goes, leaving one
        // name.
        UndoCommand.RunUndo();
        Assert.Null(Log.Cells[3, 1].Value2);
        Assert.Equal(1, book.Names.Count);
    }

    [Fact]
    public void GoingToAQuestionUnhidesItsRowsAndColumnsAndCentresThem()
    {
        Ask("D100:E101", "hidden?");
        plan.Rows[100].Hidden = true;
        plan.Range["E1"].EntireColumn.Hidden = true;
        var question = QuestionSheet.ReadQuestions(book).Single();

        // Hidden row 100 and column E are unhidden; ScrollRow 80 puts the question's first row,
        // 100, twenty rows below the top of the window.
        QuestionSheet.SelectQuestion(App, book, question);

        Assert.Same(plan, App.ActiveSheet);
        Assert.Equal("D100:E101", ((Excel.Range)App.Selection).Address[false, false]);
        Assert.False((bool)plan.Rows[100].Hidden);
        Assert.False((bool)plan.Range["E1"].EntireColumn.Hidden);
        Assert.Equal(80, App.ActiveWindow.ScrollRow);
    }

    [Fact]
    public void DeletingAfterYesRemovesRowsAndNamesAndRenumbers()
    {
        foreach (var cell in new[] { "A1", "A2", "A3" }) Ask(cell, cell);
        // Keeps questions 1 and 2; answering No deletes nothing, and Yes removes both, so the A3
        // question moves up to row 2 as number 1 and its name is the only one left.
        var picked = QuestionSheet.ReadQuestions(book).Where(q => q.Number() != 3).ToList();

        Answering(DialogResult.No, () => Call("DeleteQuestions", picked));
        Assert.Equal(3, QuestionSheet.ReadQuestions(book).Count);

        Answering(DialogResult.Yes, () => Call("DeleteQuestions", picked));
        Assert.Equal(new object[] { 1d, "Plan", "A3", "A3" }, Row(2));
        Assert.Null(Log.Cells[3, 1].Value2);
        Assert.Equal("A3", book.Names.Cast<Excel.Name>().Single().RefersToRange.Address[false, false]);
    }

    [Fact]
    public void OpeningTheSheetCreatesItOnceAndTheListFollowsTheLiveBinding()
    {
        Call("OpenQuestionSheet");
        Assert.Same(Log, App.ActiveSheet);
        Assert.Equal("Текст вопроса", Log.Cells[1, 4].Value2);
        Assert.Empty(QuestionSheet.ReadQuestions(book));

        Ask("C4", "moved?");
        Ask("F6", "gone?");
        // The inserted row moves C4 to C5 through the live name; the second question loses its
        // name, so it keeps its logged F6 and reads as hidden.
        plan.Rows[1].Insert();
        book.Names.Item(Log.Cells[3, 7].Value2).Delete();
        Call("OpenQuestionSheet");

        // Opening the sheet again reuses the log instead of adding a third sheet.
        Assert.Equal(2, book.Worksheets.Count);
        var list = QuestionSheet.ReadQuestions(book);
        Assert.Equal(new[] { "1 Plan C5 moved? False", "2 Plan F6 gone? True" },
            list.Select(q => $"{q.Number()} {q.Sheet()} {q.Address()} {q.Text()} {q.IsHidden()}"));
        Assert.Equal(Environment.UserName, list[0].Author);

        // A binding formula whose terms wrap the cells in ПРОСТР( ) reads as their sheet and cells.
        Log.Cells[3, 7].Formula = "=ПРОСТР(Plan!F6)+ПРОСТР(Plan!G7)";
        Assert.Equal("2 Plan F6;G7 False", QuestionSheet.ReadQuestions(book).Select(q => $"{q.Number()} {q.Sheet()} {q.Address()} {q.IsHidden()}").Last());
    }
}
