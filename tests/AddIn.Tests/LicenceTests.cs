using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using App.Dialogs;
using App.Excel;
using App.Text;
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
    private static readonly string[] Written = { "LicenseToken", "LicenseServerUrl", StringPool.LastSyncValue(), RegistryExpiry.DefaultValueName };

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
        using (var key = Registry.CurrentUser.CreateSubKey(StringPool.SettingsKeyPath()))
            foreach (string name in Written) key.DeleteValue(name, false);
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
        var server = new RefusingLicenseServer(new Uri(ClosedPortUrl()).Port);
        server.Start();
        Setting("LicenseServerUrl", server.BaseUrl);
        return server;
    }

    [Fact]
    public void GateRefusesWithoutALicenceAndThePaidCommandDoesNotRun()
    {
        var shown = new List<Type>();
        ExcelDnaUtil.Application = ExcelDnaUtil.Application ?? new Microsoft.Office.Interop.Excel.Application();
        using (var timer = new Timer { Interval = 150 })
        {
            // Answers No to whatever box is open, as a person would.
            timer.Tick += (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
                if (box == null) return;
                shown.Add(box.GetType());
                box.DialogResult = DialogResult.No;
            };
            timer.Start();
            new fennoVan.AddIn.Ribbon().OnExpand(null);
        }
        // Only the gate's Yes/No box: the formula-notes command, which reports a missing
        // selection, did not run.
        Assert.Equal(new[] { typeof(DialogForm) }, shown);
    }

    [Fact]
    public void CheckLicenseAsksTheServerAndWritesTheLastSyncTime()
    {
        using (StartServer())
        {
            Assert.False(LicenseState.CheckLicense());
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
            Assert.Contains("no such key", message);
        }
        Setting("LicenseServerUrl", ClosedPortUrl());
        var offline = LicenseState.ActivateKey("ABCD-1234");
        Assert.False(offline.ok);
        Assert.Contains("127.0.0.1", offline.message);
        Assert.Null(Setting("LicenseToken"));
    }

    // The product's key table is empty; for the device and expiry cases it trusts a test key for
    // the length of the test, so those tokens fail only at their own check.
    [Theory]
    [InlineData("forged")]
    [InlineData("other device")]
    [InlineData("expired")]
    public void KeptTokenThatFailsValidationIsNoLicence(string fault)
    {
        var generator = new ECKeyPairGenerator();
        generator.Init(new ECKeyGenerationParameters(SecObjectIdentifiers.SecP256r1, new SecureRandom()));
        var pair = generator.GenerateKeyPair();
        var signer = new BouncyEcdsa((ECPublicKeyParameters)pair.Public, (ECPrivateKeyParameters)pair.Private);
        var now = DateTimeOffset.UtcNow;
        var token = new LicenseToken
        {
            KeyId = "test", LicenseId = "L-1", Plan = LicensePlans.AllPlans[0], Modules = LicensePlans.AllPlans,
            DeviceHash = fault == "other device" ? "0000" : LicenseKey.Current().GetNormalizedKey(),
            IssuedAt = now.AddDays(-2).ToUnixTimeSeconds(), ExpiresAt = now.AddDays(fault == "expired" ? -1 : 30).ToUnixTimeSeconds(),
        };
        var keys = (IDictionary<string, string>)EcdsaKeys.ProductKeys;
        if (fault != "forged")
            keys["test"] = Convert.ToBase64String(SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(pair.Public).GetEncoded());
        try
        {
            Setting("LicenseToken", TokenCodec.Sign(token, signer));
            Assert.False(LicenseGate.HasLicense());
            Assert.Equal(fault != "forged", LicenseState.CheckKept(null).Token != null);
        }
        finally
        {
            keys.Remove("test");
        }
    }
}
