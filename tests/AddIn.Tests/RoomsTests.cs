using System;
using System.Linq;
using System.Reflection;
using App.Excel;
using App.Widgets;
using ExcelDna.Integration;
using fennoVan.AddIn.Commands;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

// The rooms page's actions as the panel runs them past the licence gate nobody can get through, on
// a sheet laid out by the reset: a header row and room "1" on rows 2 to 4. They share the panel's
// Excel, so they run in its collection.
[Collection("Panel")]
public class RoomsTests : IDisposable
{
    private static readonly Excel.Application App = new Excel.Application();
    private readonly Excel.Worksheet sheet;

    public RoomsTests()
    {
        ExcelDnaUtil.Application = App;
        typeof(PanelController).GetField("_application", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, App);
        sheet = (Excel.Worksheet)App.Workbooks.Add().Worksheets[1];
        SheetMerger.ClearSheet(App, sheet);
        sheet.Range["B3"].Value2 = 5;
    }

    public void Dispose()
    {
        ExcelAsyncUtil.RunQueuedMacros();
        App.Workbooks.Close();
    }

    /// <summary>Each room as title:first-last, in sheet order.</summary>
    private static string Rooms() => string.Join(" ", ExcelHelper.ReadRooms(App).GetRooms()
        .Select(room => room.GetTitle() + ":" + room.GetEntry().Start + "-" + room.GetEntry().End));

    private string Key(string title) => ExcelHelper.ReadRooms(App).GetRooms().Single(room => room.GetTitle() == title).GetEntry().Label;

    [Fact]
    public void AddingCopiesTheRoomUnderNumberedTitlesInNaturalOrder()
    {
        PanelController.AddRooms(2, "");
        Assert.Equal("1:2-4 2:5-7 3:8-10", Rooms());
        Assert.Equal(new object[] { 2d, 5d, 3d, 5d }, new[] { "A5", "B6", "A8", "B9" }.Select(cell => sheet.Range[cell].Value2));

        // A title that sorts first goes below the header row; a title the sheet has refuses all.
        PanelController.AddRooms(1, "0");
        PanelController.AddRooms(2, "3");
        Assert.Equal("0:2-4 1:5-7 2:8-10 3:11-13", Rooms());
        // Each room has its marker on its title row; rows inserted above a marker move it down.
        Assert.Equal(new[] { 2, 5, 8, 11 }, SheetHelpers.GetToggleShapes(sheet).Select(shape => shape.TopLeftCell.Row).OrderBy(row => row));
    }

    [Fact]
    public void OpeningARoomShowsItsRowsAtTheTop()
    {
        sheet.Range["3:4"].EntireRow.Hidden = true;
        PanelController.OpenRoom(Key("1"));

        Assert.Equal(false, sheet.Range["3:4"].EntireRow.Hidden);
        Assert.Equal("$2:$4", ((Excel.Range)App.Selection).Address[true, true, Excel.XlReferenceStyle.xlA1]);
        Assert.Equal(2, App.ActiveWindow.ScrollRow);
    }

    [Fact]
    public void DraggingARoomMovesItsRows()
    {
        PanelController.AddRooms(1, "");
        sheet.Range["B6"].Value2 = 7;
        PanelController.MoveRoom(Key("1"), null);

        Assert.Equal("2:2-4 1:5-7", Rooms());
        Assert.Equal(new object[] { 2d, 7d, 5d }, new[] { "A2", "B3", "B6" }.Select(cell => sheet.Range[cell].Value2));
    }

    [Fact]
    public void GroupingHidesTheRoomsTogetherAndDeletingTakesTheirRows()
    {
        PanelController.AddRooms(2, "");
        PanelController.MarkRooms(new[] { Key("1"), Key("3") });
        Assert.Equal(new object[] { false, true, false, true }, new[] { "2:2", "3:4", "6:7", "9:10" }.Select(r => sheet.Range[r].EntireRow.Hidden));
        Assert.Equal(Key("1"), ExcelHelper.ReadRooms(App).GetNote());

        PanelController.UnmarkRooms();
        Assert.Equal(false, sheet.Range["2:10"].EntireRow.Hidden);
        Assert.Null(ExcelHelper.ReadRooms(App).GetNote());

        PanelController.DeleteRooms(new[] { Key("1"), Key("3") });
        Assert.Equal("2:2-4", Rooms());
        Assert.Equal(2d, sheet.Range["A2"].Value2);
    }

    [Fact]
    public void TheClearNumbersOptionZeroesCopiesAndIsUndone()
    {
        typeof(PanelController).GetMethod("RunLabelsOptionsAction", BindingFlags.NonPublic | BindingFlags.Static)
            .Invoke(null, new object[] { SheetHelpers.TemplateClearNumbersName, bool.TrueString });
        Assert.Equal(bool.TrueString, SheetHelpers.GetLabel(sheet, SheetHelpers.TemplateClearNumbersName));

        PanelController.AddRooms(1, "");
        // The copy's numbers read 0; its numeric title stays.
        Assert.Equal(new object[] { 2d, 0d }, new[] { "A5", "B6" }.Select(cell => sheet.Range[cell].Value2));

        ExcelAsyncUtil.RunQueuedMacros();
        UndoCommand.RunUndo();
        Assert.Null(SheetHelpers.GetLabel(sheet, SheetHelpers.TemplateClearNumbersName));
    }
}
