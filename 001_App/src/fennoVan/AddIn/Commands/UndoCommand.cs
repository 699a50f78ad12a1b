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
        internal static void QueueUndo(Application e, string f, Action g)
        {
            pendingAction = g;
            pendingLabel = f;
            pendingSheet = e.ActiveSheet as Worksheet;
            // OnUndo is called later from a macro context. The ReferenceEquals check skips
            // registration when a newer QueueUndo call has replaced this action in the meantime.
            ExcelAsyncUtil.QueueAsMacro(delegate
            {
                try
                {
                    if (ReferenceEquals(pendingAction, g))
                    {
                        e.OnUndo(StringPool.GetString836() + f, StringPool.GetString837());
                    }
                }
                catch (Exception)
                {
                    // If registration fails, the action is dropped so RunUndo cannot run a step
                    // Excel never offered. This happens only while the action is still the current
                    // one.
                    if (ReferenceEquals(pendingAction, g))
                    {
                        pendingAction = null;
                    }
                }
            });
        }
        [ExcelCommand(Name = "ptoPRO_Undo")]
        public static void RunUndo()
        {
            var u = (Application)ExcelDnaUtil.Application;
            Action v = pendingAction;
            string w = pendingLabel;
            Worksheet x = pendingSheet;
            // The slots are cleared before the action runs, so one registration runs its action at
            // most once. The label is left as it is.
            pendingAction = null;
            pendingSheet = null;
            if (v == null)
            {
                return;
            }
            // The action runs on the sheet that was active when it was queued. If that sheet
            // cannot be activated, the step is dropped and the user is told.
            if (x != null && !ActivateSheet(u, x))
            {
                FormulaNoteHelper.ShowMessage(u, StringPool.GetString623() + w + StringPool.GetString624(), MessageBoxIcon.Asterisk);
                return;
            }
            try
            {
                u.ScreenUpdating = false;
                u.EnableEvents = false;
                v();
            }
            catch (Exception y)
            {
                // Screen updating is turned back on before the error message, so the dialog shows
                // over a redrawn window. The finally block still runs after the return.
                u.ScreenUpdating = true;
                FormulaNoteHelper.ShowMessage(u, StringPool.GetString623() + w + StringPool.GetString625() + y.Message, MessageBoxIcon.Hand);
                return;
            }
            finally
            {
                u.EnableEvents = true;
                u.ScreenUpdating = true;
            }
            PanelController.RefreshIfVisible();
            StatusBarMessenger.ShowStatus(u, StringPool.GetString626() + w + StringPool.GetString389(), 6);
        }
        private static bool ActivateSheet(Application u, Worksheet v)
        {
            try
            {
                Workbook workbook = (Workbook)v.Parent;
                // When the stored sheet is already active, matched by sheet name and workbook full
                // path, activation is skipped.
                if (u.ActiveSheet is Worksheet active && active.Name == v.Name && ((Workbook)active.Parent).FullName == workbook.FullName)
                {
                    return true;
                }
                workbook.Activate();
                v.Activate();
                return true;
            }
            catch (COMException)
            {
                return false;
            }
        }
    }
}
