/*
 * The half of LicenseState that reaches the licence logic in Expiration. The token the server
 * issues is kept as a string value under the add-in's HKCU key and is a licence only while
 * LicenseValidator accepts it for this device and a plan, with the product's public keys and the
 * last good check time kept under the same key. The server's address is the LicenseServerUrl
 * value there, applied before every request. CheckLicense asks the server to refresh the kept
 * licence; it touches neither Excel nor a window, so it can run on a pool thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Expiration;
using Microsoft.Win32;

namespace App.Excel;

internal static partial class LicenseState
{
    private const string TokenValueName = "LicenseToken";
    private const string ServerUrlValueName = "LicenseServerUrl";

    /// <summary>
    /// The plans of the kept licence. A token that fails after its signature was verified (for
    /// example an expired one) still names them, so the purchase link renews those plans.
    /// </summary>
    public static IEnumerable<string> GetPlanIds()
    {
        var token = Check(ReadValue(TokenValueName), null).Token;
        return token == null ? Enumerable.Empty<string>() : LicensePlans.GetModules(token.Plan);
    }

    /// <summary>Checks the kept token for planId, or for any plan when planId is null.</summary>
    public static CheckResult CheckKept(string planId) => Check(ReadValue(TokenValueName), planId);

    /// <summary>
    /// Asks the server for a fresh token: by the kept licence's id, or for this device when no
    /// licence is kept. A reply without a token keeps the old one (it holds until it expires)
    /// unless the server reports it revoked. Returns whether a licence for any plan is held.
    /// </summary>
    public static bool CheckLicense()
    {
        LicenseKey device = LicenseKey.Current();
        string licenseId = CheckKept(null).Token?.LicenseId;
        Expiration.LicenseState reply = Call(() => string.IsNullOrEmpty(licenseId)
            ? LicenseService.ActivateForDevice(device, AppVersionText)
            : LicenseService.ActivateByLicense(licenseId, device, AppVersionText));
        if (!reply.IsOffline())
        {
            if (reply.GetLicenseKey() != null)
            {
                Keep(reply.GetLicenseKey());
            }
            else if (reply.IsActivated())
            {
                WriteValue(TokenValueName, null);
            }
            SaveLastSync();
        }
        return CheckKept(null).IsValid();
    }

    /// <summary>
    /// Sends a typed key to the server. ok is true when the issued token was kept; the message is
    /// the check's, the server's, or the cause of being offline.
    /// </summary>
    public static (bool ok, string message) ActivateKey(string key)
    {
        Expiration.LicenseState reply = Call(() => LicenseService.ActivateByKey(key, LicenseKey.Current(), AppVersionText));
        if (reply.GetLicenseKey() == null)
        {
            return (false, string.IsNullOrEmpty(reply.DeviceId) ? reply.GetSignature() : reply.DeviceId);
        }
        CheckResult result = Keep(reply.GetLicenseKey());
        return (result.IsValid(), result.Message());
    }

    /// <summary>Keeps a token only when it is a licence for this device.</summary>
    private static CheckResult Keep(string token)
    {
        CheckResult result = Check(token, null);
        if (result.IsValid())
        {
            WriteValue(TokenValueName, token);
        }
        return result;
    }

    private static CheckResult Check(string token, string planId)
    {
        var validator = new LicenseValidator(EcdsaKeys.ProductKeys, LicenseKey.Current(),
            new RegistryExpiry(App.Text.StringPool.SettingsKeyPath()));
        CheckResult result = null;
        foreach (string plan in planId == null ? LicensePlans.AllPlans : new[] { planId })
        {
            result = validator.Validate(token, DateTimeOffset.UtcNow, plan);
            if (result.IsValid())
            {
                break;
            }
        }
        return result;
    }

    private static Expiration.LicenseState Call(Func<Expiration.LicenseState> request)
    {
        string url = ReadValue(ServerUrlValueName);
        if (!string.IsNullOrEmpty(url))
        {
            LicenseService.SetBaseUrl(url);
        }
        return request();
    }

    private static string ReadValue(string name)
    {
        using (RegistryKey? key = Registry.CurrentUser.OpenSubKey(App.Text.StringPool.SettingsKeyPath()))
        {
            return key?.GetValue(name) as string;
        }
    }

    /// <summary>A null value removes the value.</summary>
    private static void WriteValue(string name, string value)
    {
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(App.Text.StringPool.SettingsKeyPath()))
        {
            if (value != null)
            {
                key.SetValue(name, value);
            }
            else
            {
                key.DeleteValue(name, false);
            }
        }
    }
}
