using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using App.Excel;
using App.Text;
using ExcelDna.Integration;
using fennoVan.AddIn.Commands;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Xunit;
using Application = Microsoft.Office.Interop.Excel.Application;

// The cell commands, called below the licence gate with the Excel stand-in, as the ribbon runs them
// once the gate lets them through. Dialogs are answered by a timer, as a person would.
[Collection("Excel")]
public class CellCommandsTests
{
    private static Worksheet NewSheet(out Application app)
    {
        // Excel's main window, which owns the add-in's dialogs.
        app = new Application { Hwnd = new Form().Handle.ToInt32() };
        ExcelDnaUtil.Application = app;
        return (Worksheet)app.Workbooks.Add().Worksheets[1];
    }

    /// <summary>
    /// Runs the command while a timer hands each newly shown dialog (the newest visible form, once
    /// it differs from the last one answered) to the next answer. Extra dialogs are closed and fail
    /// the count.
    /// </summary>
    private static void Answering(Action command, params Action<Form>[] answers)
    {
        int next = 0;
        Form last = null;
        using (var timer = new Timer { Interval = 100 })
        {
            timer.Tick += (s, e) =>
            {
                Form top = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
                if (top == null || top == last) return;
                last = top;
                Action<Form> answer = next < answers.Length ? answers[next] : f => f.Close();
                next++;
                top.BeginInvoke(new Action(() => answer(top)));
            };
            timer.Start();
            command();
        }
        Assert.Equal(answers.Length, next);
    }

    private static Action<Form> Press(DialogResult result) => form => form.DialogResult = result;

    private static T Find<T>(Control root, Func<T, bool> match) where T : Control =>
        root is T found && match(found) ? found : root.Controls.Cast<Control>().Select(c => Find(c, match)).FirstOrDefault(c => c != null);

    /// <summary>Types the path into the file dialog's name box and opens it.</summary>
    private static Action<Form> Pick(string path) => form =>
    {
        Find<ComboBox>(form, c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
        Find<Button>(form, b => b.Text == "Open").PerformClick();
    };

    private static Action<Form> Type(string text) => form =>
    {
        Find<TextBox>(form, t => true).Text = text;
        form.DialogResult = DialogResult.OK;
    };

    /// <summary>
    /// A new picture under a short new name: a name the file dialog lists among its recent files,
    /// or one wider than its name box, makes Mono scroll the box, which can hang under Xvfb.
    /// </summary>
    private static string Picture(int width, int height)
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N").Substring(0, 8) + ".png");
        using (var image = new Bitmap(width, height)) image.Save(path);
        return path;
    }

    private static void Undo()
    {
        ExcelAsyncUtil.RunQueuedMacros();
        UndoCommand.RunUndo();
    }

    [Fact]
    public void PictureCommentIsAttachedHiddenAndSizedThenTogglesAndIsDeleted()
    {
        Worksheet ws = NewSheet(out Application app);
        ws.Range["B2"].Select();
        Range cell = ws.Range["B2"];
        string path = Picture(800, 400);

        Answering(() => CellCommands.AddNote(app), Pick(path), Press(DialogResult.OK));
        Assert.Equal((false, 200f, 100f, path), (cell.Comment.Visible, cell.Comment.Shape.Width, cell.Comment.Shape.Height, cell.Comment.Shape.Fill.PictureFile));
        Undo();
        Assert.Null(cell.Comment);

        Answering(() => CellCommands.AddNote(app), Pick(Picture(800, 400)), Press(DialogResult.OK));
        CellCommands.ToggleNote(app);
        Assert.True(cell.Comment.Visible);
        Undo();
        Assert.False(cell.Comment.Visible);

        Answering(() => CellCommands.DeleteNote(app), Press(DialogResult.No));
        Assert.NotNull(cell.Comment);
        Answering(() => CellCommands.DeleteNote(app), Press(DialogResult.Yes));
        Assert.Null(cell.Comment);
    }

    [Fact]
    public void PictureFitsTheBoxKeepingItsRatioAboveAFloor()
    {
        Range cell = NewSheet(out _).Range["A1"];
        foreach (var (w, h, fitW, fitH) in new[] { (50, 50, 200f, 200f), (1000, 50, 200f, 20f), (100, 400, 50f, 200f) })
        {
            CellComments.AttachPictureComment(cell, Picture(w, h));
            Assert.Equal((fitW, fitH), (cell.Comment.Shape.Width, cell.Comment.Shape.Height));
        }
    }

    [Fact]
    public void PictureChecksKeepTheCellAsItWas()
    {
        Worksheet ws = NewSheet(out Application app);
        // No comment to toggle: a message, nothing else.
        Answering(() => CellCommands.ToggleNote(app), Press(DialogResult.OK));
        ws.Range["A1"].AddComment("old");
        // An existing comment is replaced only after a Yes, and a cancelled file dialog changes nothing.
        Answering(() => CellCommands.AddNote(app), Press(DialogResult.No));
        Answering(() => CellCommands.AddNote(app), Press(DialogResult.Yes), Press(DialogResult.Cancel));
        Assert.Equal("old", ws.Range["A1"].Comment.Text());
    }

    private static Worksheet RoomSheet(out Application app)
    {
        Worksheet ws = NewSheet(out app);
        ws.Name = "Rooms";
        ws.Range["B1"].Value2 = "Plaster";
        ws.Range["C1"].Value2 = "Paint";
        ws.Range["B2"].Value2 = 12.5;
        ws.Range["C2"].Value2 = 0;
        ws.Range["B1:C1"].Select();
        return ws;
    }

    private static void AddMarker(Worksheet ws) =>
        ws.Shapes.AddTextbox(MsoTextOrientation.msoTextOrientationHorizontal, 0, 0, 40, 20).TextFrame.Characters().Text = StringPool.GetString237() + "1";

    [Fact]
    public void QuantitiesSheetHoldsTheSelectedCaptionsAndValuesAndUndoRemovesIt()
    {
        Worksheet ws = RoomSheet(out Application app);
        AddMarker(ws);

        Answering(() => CellCommands.SplitSelectionToSheet(app), Press(DialogResult.Yes), Type("Quantities"), Press(DialogResult.OK));
        Worksheet made = (Worksheet)ws.Application.ActiveWorkbook.Worksheets["Quantities"];
        Assert.Equal(new object[] { "Plaster", 12.5, "Paint", 0d },
            new[] { "A3", "B3", "A4", "B4" }.Select(a => made.Range[a].Value2));

        Undo();
        Assert.Equal(new[] { "Rooms" }, ((Workbook)ws.Parent).Worksheets.Cast<Worksheet>().Select(s => s.Name));
        Assert.Same(ws, app.ActiveSheet);
    }

    [Fact]
    public void QuantitiesSheetNeedsMarkersAndAFreeName()
    {
        Worksheet ws = RoomSheet(out Application app);
        Answering(() => CellCommands.SplitSelectionToSheet(app), Press(DialogResult.OK));
        AddMarker(ws);
        // A taken name (case and spaces aside) is refused and the prompt stays; Cancel then stops.
        Answering(() => CellCommands.SplitSelectionToSheet(app), Press(DialogResult.Yes), Type(" rooms"), Press(DialogResult.OK),
            form => ((PtoPro.Dialogs.PromptDialog)form).CancelButton.PerformClick());
        Assert.Equal(1, ((Workbook)ws.Parent).Worksheets.Count);
    }

    [Fact]
    public void FormulaNoteExpandsTheFormulaKeepsUserNotesOnNoAndUndoRestores()
    {
        Worksheet ws = NewSheet(out Application app);
        ws.Range["A1"].Value2 = 2;
        ws.Range["B1"].Value2 = 3;
        ws.Range["C1"].Formula = "=A1*B1";
        ws.Range["D1"].Formula = "=C1+$A$1";
        ws.Range["C1"].AddComment("mine");
        ws.Range["C1:D1"].Select();

        Answering(() => FormulaNoteHelper.ShowFormulaComments(app), Press(DialogResult.No));
        string first = ws.Range["D1"].Comment.Text();
        Assert.EndsWith("\n=2*3+2", first);
        Assert.False(ws.Range["D1"].Comment.Visible);

        ws.Range["B1"].Value2 = 4;
        Answering(() => FormulaNoteHelper.ShowFormulaComments(app), Press(DialogResult.No));
        Assert.EndsWith("\n=2*4+2", ws.Range["D1"].Comment.Text());

        Undo();
        Assert.Equal((first, "mine"), (ws.Range["D1"].Comment.Text(), ws.Range["C1"].Comment.Text()));
    }

    [Fact]
    public void FormulaNoteShowsAValueWhereTheReferencesCycle()
    {
        Worksheet ws = NewSheet(out Application app);
        ws.Range["A1"].Formula = "=$B$1+1";
        ws.Range["B1"].Formula = "=A1*2";
        ws.Range["A1"].Select();

        FormulaNoteHelper.ShowFormulaComments(app);
        Assert.Matches(new Regex(@"\n=[^*+]+\*2\+1$"), ws.Range["A1"].Comment.Text());
    }
}
