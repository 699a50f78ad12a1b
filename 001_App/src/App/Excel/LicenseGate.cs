/*
 * Gates commands behind a licence: EnsureLicensed returns true at once when a licence is held.
 * Otherwise it shows a Yes/No warning built from the secondary plan's status, opens activation on
 * Yes, and still returns false. Opening the purchase page shows a warning box when the shell
 * cannot start it, and a helper runs an action under a wait cursor.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using App.Widgets;
using PtoProAddIn;
using PtoProAddIn.Generation;

namespace App.Excel;

using Excel = Microsoft.Office.Interop.Excel;

internal static partial class LicenseGate
{
    private const string TitleText = "ptoPRO+ — лицензия";
    public const string BasePlanId = "base";
    public const string SecondaryPlanId = "aosr";

    public static bool EnsureLicensed(Excel.Application app, string planOrFeature = null)
    {
        if (HasLicense(planOrFeature))
        {
            return true;
        }

        var activate = MessageBoxes.ShowMessage(
            new WindowHandleAdapter(app),
            DescribeLicenseStatus(GetLicenseStatus(SecondaryPlanId)) +
                "\n\nАО\u0421\u0420 не добавлен — лицензия не активна.",
            "ptoPRO+ — лицензия",
            MessageBoxButtons.YesNo,
            MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1,
            new[] { UiIcons.ActivateSemanticOption, UiIcons.LaterSemanticOption });

        // The result is false even after activation is shown, so the calling command does not go
        // on this time.
        if (activate == DialogResult.Yes)
        {
            ShowActivation(app);
        }

        return false;
    }

    #region Подключение

    private static void OpenConnectPage(Excel.Application app)
    {
        try
        {
            // UseShellExecute passes the link to the system's default handler.
            Process.Start(new ProcessStartInfo(LicenseState.PurchaseUrl) { UseShellExecute = true });
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            MessageBoxes.ShowMessage(new WindowHandleAdapter(app), GenerateStrings.OpenBrowserFailedText(),
                TitleText, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1,
                Array.Empty<string>());
        }
    }

    /// <summary>Выполняет действие, показывая на время его выполнения курсор ожидания.</summary>
    private static (bool ok, string message) RunWithWaitCursor(Func<(bool ok, string message)> action)
    {
        // The finally block resets the cursor to default even when the action throws; the
        // exception still reaches the caller.
        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
        try
        {
            return action();
        }
        finally
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }
    }
    #endregion
}
