using System;
using System.Linq;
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

    [Fact]
    public void ResetLaysTheWorkspaceOutAndWarnsOnlyWhenSomethingWouldBeLost()
    {
        var sheet = NewSheet();
        Assert.Empty(SheetMerger.CollectResetWarnings(App, sheet));

        SheetMerger.ClearSheet(App, sheet);
        var room = SheetHelpers.GetRegions(sheet).Single();
        Assert.Equal("$2:$4", room.Address[true, true, Excel.XlReferenceStyle.xlA1]);
        Assert.Equal(new object[] { Mint, White }, new[] { Fill(sheet, "A2"), Fill(sheet, "D4") });
        var staging = ((Excel.Workbook)sheet.Parent).Worksheets[StringPool.GetString267()];
        Assert.Equal(Excel.XlSheetVisibility.xlSheetVeryHidden, staging.Visible);

        sheet.Range["B3"].Value2 = 5;
        sheet.Shapes.AddTextbox(Microsoft.Office.Core.MsoTextOrientation.msoTextOrientationHorizontal, 0, 0, 20, 20);
        Assert.Equal(3, SheetMerger.CollectResetWarnings(App, sheet).Count);
        SheetMerger.ClearSheet(App, sheet);
        Assert.Null(sheet.Range["B3"].Value2);
        Assert.Equal(0, sheet.Shapes.Count);
        Assert.Single(SheetHelpers.GetRegions(sheet));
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
    public void RoomMarkTogglesTheRoomRows()
    {
        var sheet = Workspace();
        var marker = sheet.Shapes.AddTextbox(Microsoft.Office.Core.MsoTextOrientation.msoTextOrientationHorizontal, 1, (float)(double)sheet.Range["A2"].Top + 1, 10, 10);
        marker.TextFrame.Characters().Text = StringPool.GetString237() + " 1";

        string name = SheetHelpers.TogglePicked(sheet, marker.Name);
        Assert.Equal(new object[] { false, true, true }, new[] { "2:2", "3:3", "4:4" }.Select(r => sheet.Range[r].EntireRow.Hidden));
        SheetHelpers.ToggleRowHidden(sheet, name);
        Assert.Equal(false, sheet.Range["3:4"].EntireRow.Hidden);
        Assert.Null(SheetHelpers.TogglePicked(sheet, "no such shape"));
    }
}
