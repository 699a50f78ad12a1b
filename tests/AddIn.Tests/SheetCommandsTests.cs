using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App.Text;
using App.Widgets;
using ExcelDna.Integration;
using fennoVan.AddIn.Commands;
using Microsoft.Win32;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

// Sheet commands on the Excel stand-in: the reset to the workspace, the sheet colours, the format
// guard and the room marks. One Excel for the class, as the guard keeps its state for the process;
// the user settings they write are removed after each test. The class runs alone, as its timers and
// dialogs need the message loop to themselves.
[CollectionDefinition("Excel", DisableParallelization = true)]
public class ExcelCollection { }

[Collection("Excel")]
public class SheetCommandsTests : IDisposable
{
    private static readonly Excel.Application App = new Excel.Application();
    private static readonly int Mint = global::App.Excel.SheetStyler.MintTint, White = global::App.Excel.SheetStyler.WhiteColor;

    public SheetCommandsTests() => ExcelDnaUtil.Application = App;

    public void Dispose()
    {
        ExcelAsyncUtil.RunQueuedMacros();
        App.Workbooks.Close();
        using (var key = Registry.CurrentUser.CreateSubKey(StringPool.SettingsKeyPath()))
            foreach (string name in new[] { "formatGuard", StringPool.GetString248(), StringPool.GetString249() })
                key.DeleteValue(name, false);
    }

    private static Excel.Worksheet NewSheet() => (Excel.Worksheet)App.Workbooks.Add().Worksheets[1];

    private static Excel.Worksheet Workspace()
    {
        var sheet = NewSheet();
        SheetMerger.ClearSheet(App, sheet);
        return sheet;
    }

    private static object Fill(Excel.Worksheet sheet, string cell) => sheet.Range[cell].Interior.Color;

    private static Excel.Shape Marker(Excel.Worksheet sheet)
    {
        var marker = sheet.Shapes.AddTextbox(Microsoft.Office.Core.MsoTextOrientation.msoTextOrientationHorizontal, 1, (float)(double)sheet.Range["A2"].Top + 1, 10, 10);
        marker.TextFrame.Characters().Text = StringPool.GetString237() + " 1";
        return marker;
    }

    /// <summary>
    /// Runs show while a timer answers each form that opens, as a person would: act may work on it,
    /// then it closes with the next answer. Returns how many forms were answered.
    /// </summary>
    private static int Answer(Action show, Action<Form> act, params DialogResult[] answers)
    {
        int answered = 0;
        Form last = null;
        using (var timer = new Timer { Interval = 100 })
        {
            timer.Tick += (s, e) =>
            {
                Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
                if (top == null || top == last) return;
                last = top;
                DialogResult result = answers[Math.Min(answered++, answers.Length - 1)];
                top.BeginInvoke(new Action(() => { act?.Invoke(top); top.DialogResult = result; }));
            };
            timer.Start();
            show();
        }
        return answered;
    }

    private static int Setting(string name) => (int)Registry.CurrentUser.OpenSubKey(StringPool.SettingsKeyPath()).GetValue(name);

    private static System.Collections.Generic.IEnumerable<Control> All(Control root) =>
        root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

    [Fact]
    public void ResetLaysTheWorkspaceOutInTheSavedWorkbookAndAsksOnlyWhenSomethingWouldBeLost()
    {
        int room = ThemeManager.RoomThemes[1].color, detail = ThemeManager.DetailThemes[1].color;
        UserSettings.WriteInt(StringPool.GetString248(), room);
        UserSettings.WriteInt(StringPool.GetString249(), detail);
        var sheet = NewSheet();
        // An empty sheet is reset without a question; only the closing note shows.
        Assert.Equal(1, Answer(() => global::App.Excel.SheetResetCommand.ResetSheet(App), null, DialogResult.OK));

        sheet.Range["B3"].Value2 = 5;
        sheet.Shapes.AddTextbox(Microsoft.Office.Core.MsoTextOrientation.msoTextOrientationHorizontal, 0, 0, 20, 20);
        Assert.Equal(3, SheetMerger.CollectResetWarnings(App, sheet).Count);
        Assert.Equal(1, Answer(() => global::App.Excel.SheetResetCommand.ResetSheet(App), null, DialogResult.No));
        Assert.Equal(5.0, sheet.Range["B3"].Value2);
        Assert.Equal(2, Answer(() => global::App.Excel.SheetResetCommand.ResetSheet(App), null, DialogResult.Yes, DialogResult.OK));

        string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
        ((Excel.Workbook)sheet.Parent).SaveAs(path);
        App.Workbooks.Close();
        var book = App.Workbooks.Open(path);
        sheet = (Excel.Worksheet)book.Worksheets[1];
        System.IO.File.Delete(path);
        Assert.Null(sheet.Range["B3"].Value2);
        var marker = sheet.Shapes.Cast<Excel.Shape>().Single();
        Assert.Equal(new[] { marker }, SheetHelpers.GetToggleShapes(sheet));
        Assert.Equal("$2:$4", SheetHelpers.GetRegions(sheet).Single().Address[true, true, Excel.XlReferenceStyle.xlA1]);
        // The workspace's default fills, painted over with the user's colours, which the sheet keeps.
        Assert.Equal(new object[] { room, detail }, new[] { Fill(sheet, "A2"), Fill(sheet, "D4") });
        Assert.Equal((room, detail), ThemeManager.GetThemeColors(sheet));
        Assert.Equal(Excel.XlSheetVisibility.xlSheetVeryHidden, book.Worksheets[StringPool.GetString267()].Visible);

        // The marker's macro is the room mark, which (below its licence gate) hides the room's rows under its header.
        Assert.Equal(typeof(RoomLabelCommand).GetMethod(nameof(RoomLabelCommand.ToggleRoomLabel)).GetCustomAttribute<ExcelCommandAttribute>().Name, marker.OnAction);
        RoomLabelCommand.ApplyRoomLabel(App, sheet, marker.Name);
        Assert.Equal(new object[] { false, true, true }, new[] { "2:2", "3:3", "4:4" }.Select(r => sheet.Range[r].EntireRow.Hidden));
    }

    [Fact]
    public void RecolouringSwapsExactlyTheOldFillsAndUndoSwapsThemBack()
    {
        var sheet = Workspace();
        sheet.Range["F1"].Interior.Color = global::App.Excel.SheetStyler.HeaderGreen;
        int room = ThemeManager.RoomThemes[2].color, detail = ThemeManager.DetailThemes[2].color;
        ThemeManager.ApplyTheme(App, sheet, room, detail);
        Assert.Equal(new object[] { room, detail, global::App.Excel.SheetStyler.HeaderGreen }, new[] { Fill(sheet, "A2"), Fill(sheet, "D4"), Fill(sheet, "F1") });
        Assert.Equal((room, detail), ThemeManager.GetThemeColors(sheet));
        Assert.Equal((room, detail), (Setting(StringPool.GetString248()), Setting(StringPool.GetString249())));

        ExcelAsyncUtil.RunQueuedMacros();
        Assert.NotNull(App.UndoText);
        UndoCommand.RunUndo();
        Assert.Equal(new object[] { Mint, White, global::App.Excel.SheetStyler.HeaderGreen }, new[] { Fill(sheet, "A2"), Fill(sheet, "D4"), Fill(sheet, "F1") });
        Assert.Equal((Mint, White), ThemeManager.GetThemeColors(sheet));
    }

    [Fact]
    public void SettingsDialogSavesTheGuardAtOnceAndRecoloursOnlyASheetWithRegionsBehindTheGate()
    {
        FormatGuard.SetGuardEnabled(App, false);
        NewSheet();
        bool[] pickers = null;
        Answer(() => global::App.Excel.RoomFormatLauncher.Run(App), dialog =>
        {
            pickers = All(dialog).Where(c => c.GetType().Name == "ColorSwatchPicker").Select(c => c.Enabled).ToArray();
            All(dialog).OfType<ToggleSwitch>().Single().PerformClick();
        }, DialogResult.OK);
        Assert.Equal(new[] { false, false }, pickers);
        Assert.True(FormatGuard.IsGuardEnabled);
        Assert.Equal(1, Setting("formatGuard"));

        // OK on a sheet with regions meets the licence gate, which refuses, so the fills stay.
        var sheet = Workspace();
        Assert.Equal(2, Answer(() => global::App.Excel.RoomFormatLauncher.Run(App), null, DialogResult.OK, DialogResult.No));
        Assert.Equal(Mint, Fill(sheet, "A2"));
        FormatGuard.ApplyGuard(App, false);
    }

    [Fact]
    public void GuardIsKeptAcrossARestartAndBindsKeysOnlyOnASheetWithRegions()
    {
        Workspace();
        FormatGuard.ApplyGuard(App, true);
        Assert.Equal(new[] { "formatGuard", "formatGuard", "formatGuard" }, new[] { "{DELETE}", "{BACKSPACE}", "^v" }.Select(k => App.KeyBindings[k]));

        NewSheet();
        ExcelAsyncUtil.RunQueuedMacros();
        Assert.Empty(App.KeyBindings);

        // A restart: the flag starts off, and the saved setting turns it on again.
        FormatGuard.SetGuardEnabled(App, false);
        FormatGuard.RefreshGuard(App);
        Assert.True(FormatGuard.IsGuardEnabled);
        FormatGuard.ApplyGuard(App, false);
        FormatGuard.RefreshGuard(App);
        Assert.False(FormatGuard.IsGuardEnabled);
    }

    [Fact]
    public void PasteGoesToExcelWhenTheGuardIsOffOrInCutMode()
    {
        var sheet = Workspace();
        FormatGuard.SetGuardEnabled(App, false);
        App.CutCopyMode = Excel.XlCutCopyMode.xlCopy;
        Assert.False(FormatGuard.CanPasteWithGuard(App));
        FormatGuard.PasteWithGuard();
        Assert.Equal("Paste", App.CommandBars.Executed.Last());

        FormatGuard.SetGuardEnabled(App, true);
        App.CutCopyMode = Excel.XlCutCopyMode.xlCut;
        Assert.False(FormatGuard.CanPasteWithGuard(App));
        App.CutCopyMode = Excel.XlCutCopyMode.xlCopy;
        int executed = App.CommandBars.Executed.Count;
        Assert.True(FormatGuard.CanPasteWithGuard(App));
        // The paste runs on a later tick of the message loop, which a modal form keeps going.
        using (var loop = new Form { ShowInTaskbar = false, Opacity = 0 })
        using (var poll = new Timer { Interval = 20 })
        {
            poll.Tick += (s, e) => { if (App.CommandBars.Executed.Count > executed) loop.Close(); };
            poll.Start();
            loop.ShowDialog();
        }
        Assert.Equal("PasteValues", App.CommandBars.Executed.Last());

        // Delete on a guarded sheet clears the values and keeps the fills.
        sheet.Range["B3"].Value2 = 5;
        sheet.Range["B3"].Select();
        FormatGuard.RunGuardedKey();
        Assert.Null(sheet.Range["B3"].Value2);
        Assert.Equal(White, Fill(sheet, "B3"));
        FormatGuard.SetGuardEnabled(App, false);
    }

    [Fact]
    public void RoomMarkTogglesTheRoomAndItsUndoHidesOrShowsItsRows()
    {
        var sheet = Workspace();
        var marker = Marker(sheet);
        // The macro of the marker shape meets the licence gate, which refuses.
        App.Caller = marker.Name;
        Assert.Equal(1, Answer(RoomLabelCommand.ToggleRoomLabel, null, DialogResult.No));
        Assert.Equal(false, sheet.Range["3:4"].EntireRow.Hidden);

        RoomLabelCommand.ApplyRoomLabel(App, sheet, marker.Name);
        Assert.Equal(new object[] { false, true, true }, new[] { "2:2", "3:3", "4:4" }.Select(r => sheet.Range[r].EntireRow.Hidden));
        ExcelAsyncUtil.RunQueuedMacros();
        UndoCommand.RunUndo();
        Assert.Equal(false, sheet.Range["3:4"].EntireRow.Hidden);
        Assert.Null(SheetHelpers.TogglePicked(sheet, "no such shape"));
    }
}
