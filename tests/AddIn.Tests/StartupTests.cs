using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using App.Text;
using ExcelDna.Integration;
using Expiration;
using fennoVan.AddIn.ExcelModel;
using Microsoft.Office.Interop.Excel;
using Xunit;

// The add-in's start (AutoOpen's workbook repair), against the Excel stand-in.
[Collection("LicenseService")]
public class StartupTests
{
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
        probe.Start();
        LicenseService.SetBaseUrl("http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/");
        probe.Stop();
        var app = NewExcel();
        Workbook old = app.Workbooks.Add(), clean = app.Workbooks.Add();
        old.Names.Add(StringPool.GetString534() + "Panel", "=Sheet1!$A$1");
        Shape marker = ((Worksheet)old.ActiveSheet).Shapes.AddTextbox(default, 0, 0, 20, 20);
        marker.OnAction = "'old.xlsm'!" + StringPool.GetString536();
        // Without old names or the service sheet a workbook's shapes are left alone.
        Shape other = ((Worksheet)clean.ActiveSheet).Shapes.AddTextbox(default, 0, 0, 20, 20);
        other.OnAction = StringPool.GetString536();

        new AddInStartup().AutoOpen();
        ExcelAsyncUtil.RunQueuedMacros();

        Assert.Equal(new[] { StringPool.GetString535() + "Panel" }, old.Names.Cast<Name>().Select(n => n.Name));
        Assert.Equal(StringPool.GetString241(), marker.OnAction);
        Assert.Equal(StringPool.GetString536(), other.OnAction);
        Assert.Contains(old.Name, (string)app.StatusBar);
    }
}
