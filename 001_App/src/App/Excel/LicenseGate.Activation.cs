/*
 * The licence half of LicenseGate: the status of the kept licence and the activation dialog. The
 * dialog shows that status, this device's code and a key field; a typed key goes to the licence
 * server under the wait cursor and the outcome is shown in a box. A refused key brings the dialog
 * back with the key still typed; Retry asks the server to refresh the licence; Yes opens the
 * purchase page. Only these choices and the ribbon's licence button reach the server, never the gate.
 */
using System;
using System.Windows.Forms;
using App.Dialogs;
using App.Widgets;
using Expiration;

namespace App.Excel;

using Excel = Microsoft.Office.Interop.Excel;

internal static partial class LicenseGate
{
    /// <summary>
    /// Days left below which the dialog stops showing the licence as sound and offers Retry; the
    /// dialog's own example uses 14.
    /// </summary>
    private const int RenewalDays = 14;

    /// <summary>Whether the kept licence covers planOrFeature (any plan when null).</summary>
    public static bool HasLicense(string planOrFeature = null) => GetLicenseStatus(planOrFeature).IsValid();

    public static CheckResult GetLicenseStatus(string planId) => LicenseState.CheckKept(planId);

    public static string DescribeLicenseStatus(CheckResult status) => status.Message();

    /// <summary>
    /// The ribbon's licence button: asks the server to refresh the licence, at most once every ten
    /// minutes, then shows the activation dialog.
    /// </summary>
    public static void ManageLicense(Excel.Application app)
    {
        RunWithWaitCursor(() => (LicenseState.ShouldRecheck(), null));
        ShowActivation(app);
    }

    public static void ShowActivation(Excel.Application app)
    {
        var owner = new WindowHandleAdapter(app);
        string key = "";
        while (true)
        {
            CheckResult status = GetLicenseStatus(null);
            int remaining = status.IsValid()
                ? Math.Max(0, (int)Math.Ceiling((status.Token.ExpiresAtTime - DateTimeOffset.UtcNow).TotalDays))
                : 0;
            DialogResult choice;
            using (var dialog = new InputDialog(remaining, RenewalDays, DescribeLicenseStatus(status),
                LicenseKey.Current().GetNormalizedKey(), key))
            {
                choice = dialog.ShowCentered(owner);
                key = dialog.IsSizable();
            }
            if (choice == DialogResult.Yes)
            {
                OpenConnectPage(app);
            }
            if (choice != DialogResult.OK && choice != DialogResult.Retry)
            {
                return;
            }
            var (ok, message) = choice == DialogResult.OK
                ? RunWithWaitCursor(() => LicenseState.ActivateKey(key))
                : RunWithWaitCursor(() => (LicenseState.CheckLicense(), DescribeLicenseStatus(GetLicenseStatus(null))));
            MessageBoxes.ShowMessage(owner, message, TitleText, MessageBoxButtons.OK,
                ok ? MessageBoxIcon.Information : MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            if (ok)
            {
                return;
            }
        }
    }
}
