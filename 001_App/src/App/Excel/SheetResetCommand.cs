/*
 * Resets the active worksheet after an optional confirmation. SheetMerger lists warnings about
 * what would be lost. The user is asked only when that list is non-empty. The sheet is then
 * cleared, and its theme and the panel are refreshed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using App.Text;
using App.Widgets;
using Range = Microsoft.Office.Interop.Excel.Range;
using Worksheet = Microsoft.Office.Interop.Excel.Worksheet;

namespace App.Excel
{
    static class SheetResetCommand
    {
        private const string WorkspaceTitle = "ptoPRO+ — рабочее пространство";

        public static void ResetSheet(Microsoft.Office.Interop.Excel.Application app)
        {
            // Only a worksheet can be reset. Any other kind of active sheet stops here with a
            // message.
            if (!(app.ActiveSheet is Worksheet sheet))
            {
                FormulaNoteHelper.ShowMessage(app, StringPool.GetString627(), MessageBoxIcon.Asterisk);
                return;
            }
            List<string> warnings = SheetMerger.CollectResetWarnings(app, sheet);
            // With no warnings the sheet is cleared without asking. Otherwise Button2 makes No the
            // default, and any answer other than Yes cancels.
            if (warnings.Count > 0 && MessageBoxes.ShowMessage(new WindowHandleAdapter(app), StringPool.GetString628() + sheet.Name + StringPool.GetString629() + string.Join(StringPool.GetString336(), warnings) + StringPool.GetString630(), StringPool.GetString631(), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
            {
                return;
            }
            // No undo is queued for this reset.
            SheetMerger.ClearSheet(app, sheet);
            ThemeManager.RefreshTheme(app, sheet);
            PanelController.RefreshIfVisible();
            FormulaNoteHelper.ShowMessage(app, StringPool.GetString632() + sheet.Name + StringPool.GetString633(), MessageBoxIcon.Asterisk);
        }
    }
}
