/*
 * Opens the colour dialog with the guard flag, whether the active sheet has regions, and that
 * sheet's theme colours or the defaults. Toggling the guard in the dialog applies and saves it at
 * once through the change listener. After the dialog closes, OK applies the chosen colours and
 * Retry the defaults, but only on a sheet with regions and after a licence check.
 */
using System.Windows.Forms;
using App.Dialogs;
using App.Widgets;
using fennoVan.AddIn.Commands;

namespace App.Excel;

using Excel = Microsoft.Office.Interop.Excel;

internal static class RoomFormatLauncher
{
    public static void Run(Excel.Application app)
    {
        var sheet = app.ActiveSheet as Excel.Worksheet;
        // A non-worksheet or a sheet without regions gives false, and the dialog then starts from
        // the default colours.
        bool hasRegions = sheet != null && SheetHelpers.GetRegions(sheet).Count > 0;
        var colors = hasRegions
            ? ThemeManager.GetThemeColors(sheet)
            : (ThemeManager.DefaultRoomColor(), ThemeManager.DefaultDetailColor());

        DialogResult result;
        int primaryColor, secondaryColor;
        using (var dialog = new ColorSettingsDialog(FormatGuard.IsGuardEnabled, hasRegions, colors.Item1, colors.Item2))
        {
            // Runs while the dialog is open, so a guard change is kept even when the dialog is
            // cancelled.
            dialog.AddChangeListener(enabled => FormatGuard.ApplyGuard(app, enabled));
            result = dialog.ShowCentered(new WindowHandleAdapter(app));
            // Read before the dialog is disposed.
            primaryColor = dialog.PrimaryColor();
            secondaryColor = dialog.DetailColor();
        }

        // Any result other than OK or Retry, or a sheet without regions, ends here without a
        // licence prompt.
        if (!hasRegions || (result != DialogResult.OK && result != DialogResult.Retry))
        {
            return;
        }
        if (!LicenseGate.EnsureLicensed(app, LicenseGate.SecondaryPlanId))
        {
            return;
        }
        if (result == DialogResult.OK)
        {
            ThemeManager.ApplyTheme(app, sheet, primaryColor, secondaryColor);
            return;
        }
        ThemeManager.ApplyTheme(app, sheet, ThemeManager.DefaultRoomColor(), ThemeManager.DefaultDetailColor());
    }
}
