/*
 * Each test builds an Excel Application object and sets it as ExcelDnaUtil.Application for the
 * code under test, running queued macros by hand so that deferred work finishes before the
 * asserts. The startup test seeds workbooks with names and shape actions, runs AutoOpen and checks
 * which of them were rewritten. Two tests parse the ribbon XML and match its ids, callbacks and
 * icons to Ribbon by reflection. The last test toggles a cell comment and drives the undo command.
 * xUnit runs the tests of one named collection one at a time, which keeps LicenseService's base
 * URL from being shared mid-test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Xml.Linq;
using App.Excel;
using App.Text;
using App.Widgets;
using ExcelDna.Integration;
using ExcelDna.Integration.CustomUI;
using Expiration;
using fennoVan.AddIn;
using fennoVan.AddIn.Commands;
using fennoVan.AddIn.ExcelModel;
using Microsoft.Office.Interop.Excel;
using Xunit;

// The add-in's start (AutoOpen's workbook repair), its ribbon markup and the undo command, against the Excel stand-in.
[Collection("LicenseService")]
public class StartupTests
{
    /// <summary>
    /// Each test gets a fresh instance, which replaces whatever an earlier test set.
    /// </summary>
    private static Application NewExcel()
    {
        var app = new Application();
        ExcelDnaUtil.Application = app;
        return app;
    }

    [Fact]
    public void AutoOpenRenamesOldNamesAndRepointsRoomShapesOfOpenWorkbooksOnly()
    {
        // The licence sync that AutoOpen starts talks to this machine only.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        // Binding to port 0 lets the OS choose a free port, so once the probe stops the URL names
        // a local port with no listener.
        probe.Start();
        LicenseService.SetBaseUrl("http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/");
        probe.Stop();
        var app = NewExcel();
        Workbook old = app.Workbooks.Add(), clean = app.Workbooks.Add();
        // Only this name exists before the run, and afterwards it must be the only name, now under
        // the other prefix.
        old.Names.Add(StringPool.GetString534() + "Panel", "=Sheet1!$A$1");
        Shape marker = ((Worksheet)old.ActiveSheet).Shapes.AddTextbox(default, 0, 0, 20, 20);
        // A workbook-qualified macro reference is expected to be replaced wholesale by a different
        // action string.
        marker.OnAction = "'old.xlsm'!" + StringPool.GetString536();
        // Without old names or the service sheet a workbook's shapes are left alone.
        Shape other = ((Worksheet)clean.ActiveSheet).Shapes.AddTextbox(default, 0, 0, 20, 20);
        other.OnAction = StringPool.GetString536();

        new AddInStartup().AutoOpen();
        // Repairs that AutoOpen queues through ExcelAsyncUtil run here, before the checks.
        ExcelAsyncUtil.RunQueuedMacros();

        Assert.Equal(new[] { StringPool.GetString535() + "Panel" }, old.Names.Cast<Name>().Select(n => n.Name));
        Assert.Equal(StringPool.GetString241(), marker.OnAction);
        Assert.Equal(StringPool.GetString536(), other.OnAction);
        // The status bar must mention the repaired workbook.
        Assert.Contains(old.Name, (string)app.StatusBar);
    }

    private static XElement Markup() => XElement.Parse(new Ribbon().GetCustomUI("Microsoft.Excel.Workbook"));

    [Fact]
    public void RibbonMarkupNamesItsControlsAndRibbonCallbacks()
    {
        XElement ui = Markup();
        Assert.Equal(XName.Get("customUI", "http://schemas.microsoft.com/office/2009/07/customui"), ui.Name);
        var ids = ui.Descendants().Select(e => (string)e.Attribute("id")).Where(id => id != null).ToList();
        // Range(4, 14) yields GetString4 through GetString17; comparing sorted lists ignores
        // markup order, but a duplicated or extra id still fails.
        Assert.Equal(Enumerable.Range(4, 14).Select(n => (string)typeof(StringPool).GetMethod("GetString" + n).Invoke(null, null)).OrderBy(x => x), ids.OrderBy(x => x));
        // The controls that Ribbon.cs invalidates re-read the state it keeps.
        Assert.Equal("GetPanelPressed", (string)ui.Descendants().Single(e => (string)e.Attribute("id") == StringPool.GetString5()).Attribute("getPressed"));
        Assert.All(new[] { StringPool.GetString15(), StringPool.GetString16(), StringPool.GetString17() },
            id => Assert.Equal("GetToolsVisible", (string)ui.Descendants().Single(e => (string)e.Attribute("id") == id).Attribute("getVisible")));
        foreach (XAttribute callback in ui.DescendantsAndSelf().Attributes().Where(a => a.Name.LocalName.StartsWith("on") || a.Name.LocalName.StartsWith("get")))
        {
            // onAction's signature depends on its element: a toggleButton also gets the pressed
            // state, a command element a by-ref bool, and other callbacks are keyed by their
            // attribute name.
            string kind = callback.Name.LocalName == "onAction" ? callback.Parent.Name.LocalName : callback.Name.LocalName;
            Type[] parameters = kind == "onLoad" ? new[] { typeof(IRibbonUI) }
                : kind == "toggleButton" ? new[] { typeof(IRibbonControl), typeof(bool) }
                : kind == "command" ? new[] { typeof(IRibbonControl), typeof(bool).MakeByRefType() }
                : new[] { typeof(IRibbonControl) };
            // getImage returns an object, the other get callbacks return a bool, and on callbacks
            // return void.
            Type result = kind == "getImage" ? typeof(object) : kind.StartsWith("get") ? typeof(bool) : typeof(void);
            // GetMethod matches the exact parameter types, so a wrong overload yields null and the
            // message names the callback.
            MethodInfo method = typeof(Ribbon).GetMethod(callback.Value, parameters);
            Assert.True(method != null && method.ReturnType == result, callback.Value + " for " + kind);
        }
    }

    [Fact]
    public void EveryRibbonIconLandsOnAControlAndIsDrawn()
    {
        var icons = (Dictionary<string, IconKind>)typeof(Ribbon).GetField("IconNames", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        var controls = Markup().Descendants().Where(e => e.Attribute("getImage") != null).Select(e => (string)e.Attribute("id")).ToList();
        // Every key of the private IconNames map must belong to a control that asks for an image.
        Assert.Subset(new HashSet<string>(controls), new HashSet<string>(icons.Keys));
        foreach (string id in controls)
        {
            // Controls without an entry fall back to the default IconKind, and each drawing must
            // still be 32 pixels wide.
            Assert.Equal(32, IconRenderer.RenderIcon(icons.TryGetValue(id, out IconKind kind) ? kind : default, 32).Width);
        }
    }

    [Fact]
    public void RunUndoReversesTheLastCommandOnceOnItsSheet()
    {
        var app = NewExcel();
        Workbook book = app.Workbooks.Add();
        var sheet = (Worksheet)book.ActiveSheet;
        Range cell = sheet.Range["B2"];
        cell.AddComment("note");
        cell.Select();
        // The comment toggle, run past the ribbon's licence gate, queues its undo step.
        CellCommands.ToggleNote(app);
        ExcelAsyncUtil.RunQueuedMacros();
        bool shown = cell.Comment.Visible;
        // Excel's undo list calls the command by the name it is registered under.
        Assert.Equal(typeof(UndoCommand).GetMethod(nameof(UndoCommand.RunUndo)).GetCustomAttribute<ExcelCommandAttribute>().Name, app.UndoProcedure);
        // Adding a sheet moves the active sheet away, so the last assert shows that undo returns
        // to the commented sheet.
        book.Worksheets.Add();

        UndoCommand.RunUndo();
        // The second call must do nothing, so the comment ends up opposite to its toggled state.
        UndoCommand.RunUndo();

        Assert.Equal(!shown, cell.Comment.Visible);
        Assert.Same(sheet, app.ActiveSheet);
    }
}
