/*
 * Tests the add-in's licence end to end: the ribbon command and panel pages behind LicenseGate,
 * the token kept in the registry, the server check and key activation. The server is either a
 * local one that refuses every request or a port where nothing listens. Tokens are signed by key
 * pairs made in the test, whose public key is trusted under id test in the product key table.
 * Dispose removes that entry and every registry value a test may write, so each test starts with
 * no licence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using App.Dialogs;
using App.Excel;
using App.Text;
using App.Widgets;
using ExcelDna.Integration;
using Expiration;
using fennoVan.Licensing;
using LicenseServerStub;
using Microsoft.Win32;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;
using LicenseState = App.Excel.LicenseState;

// The add-in's licence through 003, against the refusing stand-in. The values it writes under the
// add-in's HKCU key are removed after each test.
[Collection("LicenseService")]
public class LicenceTests : IDisposable
{
    /// <summary>
    /// Every value a test here may write; Dispose deletes each one, whether or not the test wrote
    /// it.
    /// </summary>
    private static readonly string[] Written = { "LicenseToken", "LicenseServerUrl", StringPool.LastSyncValue(), RegistryExpiry.DefaultValueName };

    /// <summary>
    /// CreateSubKey opens the key or creates it; a non-null value is written first, then the value
    /// is read back, and it is null when absent.
    /// </summary>
    private static object Setting(string name, object value = null)
    {
        using (var key = Registry.CurrentUser.CreateSubKey(StringPool.SettingsKeyPath()))
        {
            if (value != null) key.SetValue(name, value);
            return key.GetValue(name);
        }
    }

    public void Dispose()
    {
        // Passing false makes DeleteValue skip names that are not present instead of throwing.
        using (var key = Registry.CurrentUser.CreateSubKey(StringPool.SettingsKeyPath()))
            foreach (string name in Written) key.DeleteValue(name, false);
        ((IDictionary<string, string>)EcdsaKeys.ProductKeys).Remove("test");
    }

    /// <summary>
    /// Keeps a token of these modules for this device, valid 30 days unless expired, signed by a key
    /// pair made here. The product's key table is empty; unless forged, it trusts that key until the
    /// test ends, so the token fails only at its own fault.
    /// </summary>
    private static void KeepToken(string[] modules, string fault = null)
    {
        var generator = new ECKeyPairGenerator();
        generator.Init(new ECKeyGenerationParameters(SecObjectIdentifiers.SecP256r1, new SecureRandom()));
        var pair = generator.GenerateKeyPair();
        var signer = new BouncyEcdsa((ECPublicKeyParameters)pair.Public, (ECPrivateKeyParameters)pair.Private);
        var now = DateTimeOffset.UtcNow;
        var token = new LicenseToken
        {
            KeyId = "test", LicenseId = "L-1", Plan = modules[0], Modules = modules,
            DeviceHash = fault == "other device" ? "0000" : LicenseKey.Current().GetNormalizedKey(),
            IssuedAt = now.AddDays(-2).ToUnixTimeSeconds(), ExpiresAt = now.AddDays(fault == "expired" ? -1 : 30).ToUnixTimeSeconds(),
        };
        // A token with the forged fault is still signed, but its public key is never trusted, so
        // only the signature check can reject it.
        if (fault != "forged")
            ((IDictionary<string, string>)EcdsaKeys.ProductKeys)["test"] =
                Convert.ToBase64String(SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(pair.Public).GetEncoded());
        Setting("LicenseToken", TokenCodec.Sign(token, signer));
    }

    /// <summary>Runs act while a timer answers No to each box it opens, as a person would; returns the boxes' types.</summary>
    private static List<Type> Declining(Action act)
    {
        var shown = new List<Type>();
        using (var timer = new Timer { Interval = 150 })
        {
            timer.Tick += (s, e) =>
            {
                // Takes the last visible open form as the box; one box is answered per tick, so
                // boxes shown one after another are each recorded.
                Form box = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
                if (box == null) return;
                shown.Add(box.GetType());
                box.DialogResult = DialogResult.No;
            };
            timer.Start();
            act();
        }
        return shown;
    }

    private static bool RunsForPage(int page)
    {
        const BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Static;
        Type panel = typeof(PanelController);
        // The page shows the sheet it acts on, so the request passes the stale-page check.
        ((string[])panel.GetField("_pageContexts", hidden).GetValue(null))[page] =
            (string)panel.GetMethod("GetSheetContext", hidden).Invoke(null, null);
        bool ran = false;
        // RunForPage is given an action that only sets the flag; running the queued macros
        // straight after lets the flag show whether the gate let it through.
        panel.GetMethod("RunForPage", hidden).Invoke(null, new object[] { page, (Action)(() => ran = true) });
        ExcelAsyncUtil.RunQueuedMacros();
        return ran;
    }

    private static string ClosedPortUrl()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return "http://127.0.0.1:" + port + "/";
    }

    private static RefusingLicenseServer StartServer()
    {
        // Reuses a port that is currently free, so the server's base URL points only at this
        // test's server.
        var server = new RefusingLicenseServer(new Uri(ClosedPortUrl()).Port);
        server.Start();
        // The add-in reads the server's URL from this registry value.
        Setting("LicenseServerUrl", server.BaseUrl);
        return server;
    }

    [Fact]
    public void PaidCommandsRunWithTheBasePlanAndTheExportPageNeedsTheActsModule()
    {
        var app = new Microsoft.Office.Interop.Excel.Application();
        // The add-in's commands work on this Excel instance, with B1 selected and holding a
        // formula that refers to A1.
        ExcelDnaUtil.Application = app;
        var ws = (Microsoft.Office.Interop.Excel.Worksheet)app.Workbooks.Add().Worksheets[1];
        ws.Range["A1"].Value2 = 2;
        ws.Range["B1"].Formula = "=A1*3";
        ws.Range["B1"].Select();

        // Without a licence only the gate's Yes/No box shows, and the formula-notes command does not run.
        Assert.Equal(new[] { typeof(DialogForm) }, Declining(() => new fennoVan.AddIn.Ribbon().OnExpand(null)));
        Assert.Null(ws.Range["B1"].Comment);

        KeepToken(new[] { LicenseGate.BasePlanId });
        Assert.Empty(Declining(() => new fennoVan.AddIn.Ribbon().OnExpand(null)));
        // With the base plan the command runs, and the cell's comment ends with the formula as
        // =2*3, A1 given as its value.
        Assert.EndsWith("\n=2*3", ws.Range["B1"].Comment.Text());

        // Page 0 runs with the base plan alone; page 3 shows the gate's box and does not run its
        // action.
        Assert.True(RunsForPage(0));
        Assert.Equal(new[] { typeof(DialogForm) }, Declining(() => Assert.False(RunsForPage(3))));
    }

    [Fact]
    public void CheckLicenseAsksTheServerAndWritesTheLastSyncTime()
    {
        using (StartServer())
        {
            // The refusing server gives no licence, yet the check still records when it last
            // reached the server.
            Assert.False(LicenseState.CheckLicense());
            // The time is kept as a string of Unix seconds and must lie within the last minute.
            long written = long.Parse((string)Setting(StringPool.LastSyncValue()));
            Assert.InRange(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - written, 0, 60);
            Assert.Null(Setting("LicenseToken"));
        }
    }

    [Fact]
    public void ActivationIsRefusedByTheStandInAndOfflineWithoutAServer()
    {
        using (StartServer())
        {
            var (ok, message) = LicenseState.ActivateKey("ABCD-1234");
            Assert.False(ok);
            // The message repeats the refusal's wording from the server.
            Assert.Contains("no such key", message);
        }
        Setting("LicenseServerUrl", ClosedPortUrl());
        // With a closed port the activation fails offline, the message names the host it tried,
        // and no token is stored.
        var offline = LicenseState.ActivateKey("ABCD-1234");
        Assert.False(offline.ok);
        Assert.Contains("127.0.0.1", offline.message);
        Assert.Null(Setting("LicenseToken"));
    }

    [Theory]
    [InlineData("forged")]
    [InlineData("other device")]
    [InlineData("expired")]
    public void KeptTokenThatFailsValidationIsNoLicence(string fault)
    {
        KeepToken(LicensePlans.AllPlans, fault);
        Assert.False(LicenseGate.HasLicense());
        // For the wrong device or an expired token, CheckKept still returns the parsed token with
        // its failure; a token whose key is not trusted yields none.
        Assert.Equal(fault != "forged", LicenseState.CheckKept(null).Token != null);
    }
}
