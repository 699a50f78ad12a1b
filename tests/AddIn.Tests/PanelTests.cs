/*
 * Drives one process-wide panel controller through a single Excel application built in the static
 * constructor: a workbook whose "Rooms" sheet holds two named room ranges, plus an empty "Other"
 * sheet. Private statics of PanelController and private fields of OptionsPanel are reached by
 * reflection, so the tests find the window and its parts by field name. Panel state carries over
 * between tests, so they run one at a time in name order, A to F, and each starts from what the
 * previous one left. After every action, Settle lets the panel thread and Excel's queued macros
 * catch up before anything is asserted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using App.Excel;
using App.Text;
using App.Widgets;
using ExcelDna.Integration;
using ExcelDna.Integration.CustomUI;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;
using Excel = Microsoft.Office.Interop.Excel;

/// <summary>
/// Every class marked Collection("Panel") runs one after another, because each of them sets
/// PanelController's static application to its own Excel.
/// </summary>
[CollectionDefinition("Panel", DisableParallelization = true)]
public class PanelCollection
{
}

/// <summary>Runs a class's tests in name order, for tests that share one process-wide panel.</summary>
public class ByNameOrderer : ITestCaseOrderer
{
    /// <summary>
    /// An ordinal comparison on the method name makes the letter prefix decide the order, so B_
    /// runs before C_ because 'B' &lt; 'C'.
    /// </summary>
    public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase =>
        testCases.OrderBy(c => c.TestMethod.Method.Name, StringComparer.Ordinal);
}

// The floating panel as Excel drives it: one panel per process, so the tests share it and run in
// name order. Past the licence gate nobody can get, the tests call what the gate protects.
[Collection("Panel")]
[TestCaseOrderer("ByNameOrderer", "AddIn.Tests")]
public class PanelTests
{
    /// <summary>
    /// Records each control id the controller invalidates and ignores whole-ribbon invalidation;
    /// the same object also serves as the control passed to OnPanelToggle.
    /// </summary>
    private sealed class Ribbon : IRibbonUI, IRibbonControl
    {
        public readonly List<string> Invalidated = new List<string>();
        public void Invalidate() { }
        public void InvalidateControl(string ControlID) => Invalidated.Add(ControlID);
        /// <summary>
        /// Returns the same pool string that tests A and F expect to find in Invalidated, so the
        /// toggle invalidating itself shows up there.
        /// </summary>
        public string Id => StringPool.GetString5();
        public string Tag => null;
    }

    private static readonly Excel.Application App = new Excel.Application();
    private static readonly Ribbon Ui = new Ribbon();
    private static readonly Excel.Worksheet Rooms, Other;

    static PanelTests()
    {
        // Gives this thread a message queue, so the panel's selection timer ticks here.
        Application.DoEvents();
        // Row 1 is a header, kitchen is named over rows 2-4 and hall over rows 6-9; test B expects
        // a count of 2 for this sheet and 0 for Other, which has no such names.
        Rooms = (Excel.Worksheet)App.Workbooks.Add().Worksheets[1];
        Rooms.Name = "Rooms";
        Rooms.Range["A1"].Value2 = "room";
        Rooms.Range["A2"].Value2 = "kitchen";
        Rooms.Range["A6"].Value2 = "hall";
        Rooms.Names.Add(SheetHelpers.RoomNamePrefix + "kitchen", Rooms.Range["2:4"]);
        Rooms.Names.Add(SheetHelpers.RoomNamePrefix + "hall", Rooms.Range["6:9"]);
        // Worksheets.Add makes the new sheet active, so Rooms is activated again below.
        Other = ((Excel.Workbook)Rooms.Parent).Worksheets.Add();
        Other.Name = "Other";
        Rooms.Activate();
        // Points ExcelDna and the controller's private application field at this instance, and
        // gives the controller this ribbon, so controller calls act here instead of needing a
        // host.
        ExcelDnaUtil.Application = App;
        Field("_application").SetValue(null, App);
        PanelController.RibbonUi = Ui;
    }

    private static FieldInfo Field(string name) =>
        typeof(PanelController).GetField(name, BindingFlags.NonPublic | BindingFlags.Static);

    /// <summary>
    /// Re-read on each use: it is null until the panel is first shown, which test A asserts, and it
    /// picks up the window once one is created.
    /// </summary>
    private static PopupWindow Window => (PopupWindow)Field("_panelPage").GetValue(null);

    private static T Part<T>(string name) =>
        (T)typeof(OptionsPanel).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Window.GetContentPanel());

    /// <summary>
    /// Invoke runs the action on the window's own thread and waits for it, since WinForms controls
    /// must be touched on the thread that created them.
    /// </summary>
    private static void OnPanel(Action action) => Window.Invoke(action);

    /// <summary>Lets the panel thread and then the queued macros catch up, as Excel's idle time would.</summary>
    private static void Settle()
    {
        // The first empty call waits for work already queued on the panel thread, the macros then
        // apply what the panel queued for Excel, and the second call lets the panel handle their
        // results.
        OnPanel(() => { });
        ExcelAsyncUtil.RunQueuedMacros();
        OnPanel(() => { });
    }

    /// <summary>Runs act while a timer closes each dialog it opens, as a person declining it would.</summary>
    private static void Declining(Action act)
    {
        // A WinForms timer only ticks while this thread pumps messages, for example inside a modal
        // dialog's loop, so every 150 ms it closes the newest visible form that is not the panel.
        using (var timer = new System.Windows.Forms.Timer { Interval = 150 })
        {
            timer.Tick += (s, e) => Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && !(f is PopupWindow))?.Close();
            timer.Start();
            act();
        }
    }

    [Fact]
    public void A_ShowingIsRefusedWithoutALicence()
    {
        // The ribbon toggle meets the licence gate, and Declining closes the dialog the refusal
        // opens.
        Declining(() => new fennoVan.AddIn.Ribbon().OnPanelToggle(Ui, true));

        Assert.False(PanelController.IsPanelVisible());
        Assert.Null(Window);
        Assert.Contains(StringPool.GetString5(), Ui.Invalidated);
    }

    [Fact]
    public void B_ShowingFillsPageZeroAndASheetSwitchRefreshesIt()
    {
        // Calls the controller directly, the path the gate would lead to.
        PanelController.SetPanelVisible(true);
        Settle();

        Assert.True(Window.Visible);
        Assert.Equal("Rooms" + StringPool.GetString440() + "2", Part<SectionPanel>("_quickHeader").GetSubtitle());

        Other.Activate();
        Settle();

        Assert.Equal("Other" + StringPool.GetString440() + "0", Part<SectionPanel>("_quickHeader").GetSubtitle());
    }

    [Fact]
    public void C_ASelectionChangeUpdatesTheSpanNotice()
    {
        Rooms.Activate();
        // With a text box selected instead of a range, the badge shows the non-range notice.
        Rooms.Shapes.AddTextbox(Microsoft.Office.Core.MsoTextOrientation.msoTextOrientationHorizontal, 0, 0, 10, 10).Select();
        PanelController.RefreshIfVisible();
        Settle();
        Assert.Equal(StringPool.GetString449(), Part<ToneBadge>("_quickStatusBadge").Text);

        Rooms.Range["C:E"].Select();
        // The refresh waits for a pause in the selection changes.
        for (int i = 0; i < 20; i++)
        {
            Application.DoEvents();
            Thread.Sleep(25);
        }
        Settle();

        Assert.Equal(string.Format(StringPool.GetString492(), "C:E", 3), Part<ToneBadge>("_quickStatusBadge").Text);
    }

    [Fact]
    public void D_AnEntryPickedOnOneSheetIsRefusedOnAnother()
    {
        Rooms.Activate();
        Settle();
        OnPanel(() =>
        {
            Part<InputField>("_quickInput").Text = "walls";
            // SubmitQuickCreate is private and runs on the panel thread with "walls" typed while
            // Rooms is active; after Other is activated, Settle runs the queued work, which
            // refuses with a warning naming Book1 and Other and leaves C1 empty.
            typeof(OptionsPanel).GetMethod("SubmitQuickCreate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Window.GetContentPanel(), null);
        });
        Other.Activate();
        Declining(Settle);

        var notice = Part<ToneBadge>("_quickNoticeBadge");
        Assert.Equal(StringPool.GetString441() + "Book1" + StringPool.GetString440() + "Other" + StringPool.GetString442(), notice.Text);
        Assert.Equal(Tone.Warning, notice.GetTone());
        Assert.Null(Rooms.Range["C1"].Value2);
    }

    [Fact]
    public void E_QuickEntryWritesTheHeaderAndEachRoomsSums()
    {
        Rooms.Activate();
        Rooms.Range["C:D"].Select();
        // With C:D selected, the header is merged over C1:D1 and each room's first row sums the
        // rows below it in each column: kitchen gives D2 =SUM(D3:D4) and hall gives C6
        // =SUM(C7:C9).
        PanelController.CreateEntry("walls", 0);
        Settle();

        Assert.Equal("walls", Rooms.Range["C1"].Value2);
        Assert.Equal(true, Rooms.Range["C1:D1"].MergeCells);
        Assert.Equal("=SUM(D3:D4)", Rooms.Range["D2"].Formula);
        Assert.Equal("=SUM(C7:C9)", Rooms.Range["C6"].Formula);
        Assert.Equal(0d, Rooms.Range["D9"].Value2);
        Assert.Equal("walls", Part<ToneBadge>("_quickNoticeBadge").Text);
    }

    [Fact]
    public void F_HidingAndClosingClearTheRibbonToggle()
    {
        PanelController.SetPanelVisible(false);
        Settle();
        Assert.False(PanelController.IsPanelVisible());
        Assert.False(Window.Visible);

        PanelController.SetPanelVisible(true);
        Settle();
        // Clearing first means only what the close itself invalidates is counted: exactly one
        // toggle id.
        Ui.Invalidated.Clear();
        // Closing hides the window but keeps it, so it is not disposed and can be shown again.
        OnPanel(Window.Close);
        Settle();

        Assert.False(PanelController.IsPanelVisible());
        Assert.False(Window.Visible);
        Assert.False(Window.IsDisposed);
        Assert.Equal(new[] { StringPool.GetString5() }, Ui.Invalidated);
    }
}
