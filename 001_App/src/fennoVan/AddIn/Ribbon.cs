/*
 * Connects Excel's ribbon callbacks to the add-in's features. Excel calls GetCustomUI for the
 * markup, then OnRibbonLoad hands over the ribbon handle that later invalidations use, and the Get
 * callbacks supply icons and toggle states. Every action goes through RunCommand, which fetches
 * the running Excel application and turns any exception into an error message box. Paid actions
 * also pass through PaidCommand's licence check first. The tools toggle keeps its state in a
 * static flag that the pressed and visible callbacks read back after each invalidation.
 */
using App.Dialogs;
using App.Excel;
using App.Text;
using App.Widgets;
using ExcelDna.Integration;
using ExcelDna.Integration.CustomUI;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace fennoVan.AddIn
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class Ribbon : ExcelRibbon
    {
        /// <summary>
        /// Maps ribbon control ids onto the icons drawn at runtime.
        /// </summary>
        private static readonly Dictionary<string, IconKind> IconNames = new Dictionary<string, IconKind>
        {
            { StringPool.GetString4(), IconKind.Panel },
            { StringPool.GetString5(), IconKind.AddPad },
            { StringPool.GetString6(), IconKind.Activate },
            { StringPool.GetString7(), IconKind.Delete },
            { StringPool.GetString8(), IconKind.Theme },
            { StringPool.GetString9(), IconKind.Expand },
            { StringPool.GetString10(), IconKind.Settings },
            { StringPool.GetString11(), IconKind.License },
            { StringPool.GetString12(), IconKind.Workspace },
            { StringPool.GetString13(), IconKind.Paste },
            { StringPool.GetString14(), IconKind.About },
        };

        /// <summary>
        /// Static so every callback reads the same state; it starts false, so GetToolsPressed and
        /// GetToolsVisible report false until the toggle is first pressed.
        /// </summary>
        private static bool toolsExpanded;

        public override string GetCustomUI(string ribbonId)
        {
            return StringPool.GetString0();
        }

        public void OnRibbonLoad(IRibbonUI ribbon)
        {
            // The handle is kept where the panel code can reach it; the InvalidateControl calls
            // below use the null-conditional operator because it stays unset until this callback
            // has run.
            PanelController.RibbonUi = ribbon;
        }

        public object GetImage(IRibbonControl control)
        {
            try
            {
                IconKind kind;
                // An id missing from the map leaves kind at default(IconKind), so an unknown
                // control still gets an icon rather than an exception.
                IconNames.TryGetValue(control.Id, out kind);
                // The size never drops below 32 pixels: a scaled result of 48 is used as is, while
                // anything under 32 falls back to 32.
                return IconRenderer.ToPicture(IconRenderer.RenderIcon(kind, Math.Max(32, Theme.ScaleInt(32))));
            }
            catch (Exception)
            {
                // Returning null lets the ribbon show the control without an image instead of
                // failing the callback.
                return null;
            }
        }

        public bool GetPanelPressed(IRibbonControl control)
        {
            try
            {
                return PanelController.IsPanelVisible();
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void OnPanelToggle(IRibbonControl control, bool pressed)
        {
            RunCommand(app =>
            {
                // The licence is checked only when showing the panel; hiding always goes ahead.
                if (pressed && !LicenseGate.EnsureLicensed(app))
                {
                    // Invalidating makes Excel query this control again, so the ribbon reflects
                    // that the change was refused.
                    PanelController.RibbonUi?.InvalidateControl(StringPool.GetString5());
                    return;
                }
                PanelController.SetPanelVisible(pressed);
            });
        }

        public bool GetToolsPressed(IRibbonControl control)
        {
            return toolsExpanded;
        }

        public bool GetToolsVisible(IRibbonControl control)
        {
            return toolsExpanded;
        }

        public void OnToolsToggle(IRibbonControl control, bool pressed)
        {
            // The flag is stored first because the invalidations below make Excel call
            // GetToolsPressed and GetToolsVisible, which read it.
            toolsExpanded = pressed;
            foreach (string id in ToolsControlIds)
            {
                PanelController.RibbonUi?.InvalidateControl(id);
            }
        }

        private static readonly string[] ToolsControlIds = { StringPool.GetString15(), StringPool.GetString16(), StringPool.GetString17() };

        public void OnWorkspace(IRibbonControl control)
        {
            PaidCommand(SheetResetCommand.ResetSheet);
        }

        public void OnNoteAdd(IRibbonControl control)
        {
            PaidCommand(CellCommands.AddNote);
        }

        public void OnNoteToggle(IRibbonControl control)
        {
            PaidCommand(CellCommands.ToggleNote);
        }

        public void OnNoteDelete(IRibbonControl control)
        {
            PaidCommand(CellCommands.DeleteNote);
        }

        public void OnVor(IRibbonControl control)
        {
            PaidCommand(CellCommands.SplitSelectionToSheet);
        }

        public void OnExpand(IRibbonControl control)
        {
            PaidCommand(FormulaNoteHelper.ShowFormulaComments);
        }

        public void OnLicense(IRibbonControl control)
        {
            RunCommand(LicenseGate.ManageLicense);
        }

        public void OnSettings(IRibbonControl control)
        {
            RunCommand(RoomFormatLauncher.Run);
        }

        public void OnPasteCommand(IRibbonControl control, ref bool cancelDefault)
        {
            // Starting at false means Excel's own paste still runs if the guard throws; only a
            // true result from the guard cancels it.
            cancelDefault = false;
            try
            {
                cancelDefault = fennoVan.AddIn.Commands.FormatGuard.CanPasteWithGuard((Microsoft.Office.Interop.Excel.Application)ExcelDnaUtil.Application);
            }
            catch (Exception)
            {
            }
        }

        public void OnAbout(IRibbonControl control)
        {
            Version version = typeof(Ribbon).Assembly.GetName().Version;
            // This reports the bitness of the running Excel process, not of the machine.
            string platform = Environment.Is64BitProcess ? StringPool.GetString2() : StringPool.GetString1();
            RunCommand(app =>
            {
                using (var about = new AboutDialog(version?.ToString(3) ?? StringPool.GetString18(),
                    string.Format(StringPool.GetString773(), ExcelDnaUtil.ExcelVersion, platform), Environment.Version.ToString()))
                {
                    about.ShowCentered(new WindowHandleAdapter(app));
                }
            });
        }

        /// <summary>
        /// Runs a paid feature command through RunCommand, only when the
        /// license gate allows the feature.
        /// </summary>
        private static void PaidCommand(Action<Microsoft.Office.Interop.Excel.Application> command)
        {
            RunCommand(app =>
            {
                if (LicenseGate.EnsureLicensed(app, StringPool.GetPaidFeatureKey()))
                {
                    command(app);
                }
            });
        }

        private static void RunCommand(Action<Microsoft.Office.Interop.Excel.Application> command)
        {
            // The application is fetched before the try, so the catch block works on the same
            // instance the command used.
            var app = (Microsoft.Office.Interop.Excel.Application)ExcelDnaUtil.Application;
            try
            {
                command(app);
            }
            catch (Exception ex)
            {
                // Screen updating is turned back on in case the failed command had switched it
                // off, so Excel does not stay without redraw.
                app.ScreenUpdating = true;
                // The message shown is a pooled prefix followed by the exception text.
                FormulaNoteHelper.ShowMessage(app, StringPool.GetString3() + ex.Message, global::System.Windows.Forms.MessageBoxIcon.Error);
            }
        }
    }
}
