/*
 * Keeps one pending undo step, made of an action, a label and the sheet that was active, and
 * registers it with Excel's undo list. RunUndo, exported as an Excel command, runs that step
 * later. Each new QueueUndo call replaces the previous step, so only the most recent command can
 * be undone.
 */
using App.Excel;
using App.Text;
using App.Widgets;
using ExcelDna.Integration;
using Microsoft.Office.Interop.Excel;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Application = Microsoft.Office.Interop.Excel.Application;

namespace fennoVan.AddIn.Commands
{
    public static class UndoCommand
    {
        public const string UndoCommandName = "ptoPRO_Undo";
        private static Action pendingAction;
        private static string pendingLabel = StringPool.GetString18();
        private static Worksheet pendingSheet;
        /// <summary>
        /// Overwrites any earlier pending step without running it.
        /// </summary>
        internal static void QueueUndo(Application app, string label, Action action)
        {
            pendingAction = action;
            pendingLabel = label;
            pendingSheet = app.ActiveSheet as Worksheet;
            // OnUndo is called later from a macro context. The ReferenceEquals check skips
            // registration when a newer QueueUndo call has replaced this action in the meantime.
            ExcelAsyncUtil.QueueAsMacro(delegate
            {
                try
                {
                    if (ReferenceEquals(pendingAction, action))
                    {
                        app.OnUndo(StringPool.GetString836() + label, StringPool.GetString837());
                    }
                }
                catch (Exception)
                {
                    // If registration fails, the action is dropped so RunUndo cannot run a step
                    // Excel never offered. This happens only while the action is still the current
                    // one.
                    if (ReferenceEquals(pendingAction, action))
                    {
                        pendingAction = null;
                    }
                }
            });
        }
        [ExcelCommand(Name = UndoCommandName)]
        public static void RunUndo()
        {
            var app = (Application)ExcelDnaUtil.Application;
            Action action = pendingAction;
            string label = pendingLabel;
            Worksheet sheet = pendingSheet;
            // The slots are cleared before the action runs, so one registration runs its action at
            // most once. The label is left as it is.
            pendingAction = null;
            pendingSheet = null;
            if (action == null)
            {
                return;
            }
            // The action runs on the sheet that was active when it was queued. If that sheet
            // cannot be activated, the step is dropped and the user is told.
            if (sheet != null && !ActivateSheet(app, sheet))
            {
                FormulaNoteHelper.ShowMessage(app, StringPool.GetString623() + label + StringPool.GetString624(), MessageBoxIcon.Asterisk);
                return;
            }
            try
            {
                app.ScreenUpdating = false;
                app.EnableEvents = false;
                action();
            }
            catch (Exception error)
            {
                // Screen updating is turned back on before the error message, so the dialog shows
                // over a redrawn window. The finally block still runs after the return.
                app.ScreenUpdating = true;
                FormulaNoteHelper.ShowMessage(app, StringPool.GetString623() + label + StringPool.GetString625() + error.Message, MessageBoxIcon.Hand);
                return;
            }
            finally
            {
                app.EnableEvents = true;
                app.ScreenUpdating = true;
            }
            PanelController.RefreshIfVisible();
            StatusBarMessenger.ShowStatus(app, StringPool.GetString626() + label + StringPool.GetString389(), 6);
        }
        private static bool ActivateSheet(Application app, Worksheet sheet)
        {
            try
            {
                Workbook workbook = (Workbook)sheet.Parent;
                // When the stored sheet is already active, matched by sheet name and workbook full
                // path, activation is skipped.
                if (app.ActiveSheet is Worksheet active && active.Name == sheet.Name && ((Workbook)active.Parent).FullName == workbook.FullName)
                {
                    return true;
                }
                workbook.Activate();
                sheet.Activate();
                return true;
            }
            catch (COMException)
            {
                return false;
            }
        }
    }
}
