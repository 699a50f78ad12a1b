/*
 * Runs the workbook-level commands for the add-in, all working on Excel's active workbook and
 * doing nothing when none is open. ShowSettingsDialog prepares a template file, opens the settings
 * dialog with the workbook's stored settings and entries, and writes the settings back only on OK.
 * The dialog calls PromptRange back whenever the user picks a cell, and the dialog's size is
 * stored in a defined name in the workbook between openings. OpenWorkbookFolder and
 * InitializeWorkbookFolders share GetWorkbookFolder, which warns the user and stops the command
 * when the workbook has no folder.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Office.Interop.Excel;
using App.Excel;
using App.Text;
using PtoPro.Dialogs;
using Application = Microsoft.Office.Interop.Excel.Application;

namespace App.Widgets {
    internal static class WorkbookExporter {
        /// <summary>
        /// Win32 call that PromptRange uses to turn input to the Excel main window on and off
        /// around the cell picker.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool EnableWindow(IntPtr hWnd, bool bEnable);

        private static Application ExcelApp { get { return PanelController.ExcelApplication; } }
        /// <summary>
        /// A new adapter is built on every read, so each message box and dialog gets the current
        /// Excel window as its owner.
        /// </summary>
        private static WindowHandleAdapter Owner { get { return new WindowHandleAdapter(ExcelApp); } }

        public static void ShowSettingsDialog() {
            Workbook workbook = ExcelApp.ActiveWorkbook;
            if (workbook == null) return;

            var folder = ExcelReportHelper.GetBlankFilePath(workbook);
            // When the workbook has no folder, the template goes in the user's temp folder, and
            // the file is extracted there if it is not already present.
            var templatePath = folder != null ? FileHelper.EnsureDefaultFile(folder) : Path.Combine(Path.GetTempPath(), StringPool.GetString297());
            if (!File.Exists(templatePath)) OfficePackageTools.ExtractEmbeddedResource(templatePath);

            {
                using (var dialog = new SettingsForm(ExcelReportHelper.ReadSettings(workbook), ExcelReportHelper.ReadEntries(workbook), templatePath, text => PromptRange(workbook, text))) {
                    var savedSize = ExcelReportHelper.ReadDefinedNameTarget(workbook, StringPool.GetString298());
                    if (savedSize != null) {
                        // Groups 1 and 2 of the pattern are read as the width and height; any
                        // non-numeric text in them makes int.Parse throw.
                        var match = Regex.Match(savedSize, StringPool.GetString299());
                        if (match != null && match.Success) dialog.SetSavedSize(new System.Drawing.Size(int.Parse(match.Groups[1].Value), int.Parse(match.Groups[2].Value)));
                    }

                    var result = dialog.ShowCentered(Owner);
                    // The size is written before the result is checked, so it is kept even when
                    // the dialog is cancelled.
                    ExcelReportHelper.SetDefinedName(workbook, StringPool.GetString298(), string.Format(StringPool.GetString300(), dialog.GetSavedSize().Width, dialog.GetSavedSize().Height));

                    if (result != DialogResult.OK) return;

                    ExcelReportHelper.SaveSettings(workbook, dialog.GetSettings());

                    PanelController.ShowStatus(StringPool.GetString301(), Tone.Primary);
                }
            }
        }

        internal static ValueItem PromptRange(Workbook workbook, string prompt) {
            var hwnd = new IntPtr(ExcelApp.Hwnd);
            // Excel's window is enabled so the user can click cells while the settings dialog is
            // open, and the finally block disables it again; user32 is there on Windows only.
            bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            if (windows) EnableWindow(hwnd, true);
            try {
                // Type 8 asks Excel for a range, so a cancelled prompt gives a non-Range value
                // that the as cast turns into null.
                var range = ExcelApp.InputBox(prompt, StringPool.GetString307(), Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, 8) as Range;
                if (range == null) return null;

                // A range from another open workbook is rejected by comparing full paths.
                if (((Workbook)range.Worksheet.Parent).FullName != workbook.FullName) {
                    MessageBoxes.ShowMessage(Owner, StringPool.GetString308(), StringPool.GetString307(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1, Array.Empty<string>());
                    return null;
                }

                return new ValueItem(
                    ExcelReportHelper.GetCellReference(range),
                    ExcelReportHelper.GetCellText(range),
                    System.Convert.ToString(((Range)range.Cells[1, 1]).Text, System.Globalization.CultureInfo.CurrentCulture) ?? StringPool.GetString18()
                );
            } finally {
                if (windows) EnableWindow(hwnd, false);
            }
        }

        public static void OpenWorkbookFolder() {
            var workbook = ExcelApp.ActiveWorkbook;
            var folder = workbook != null ? GetWorkbookFolder(workbook) : null; if (folder is null) return;

            FileHelper.EnsureDefaultFile(folder);
            Process.Start(new ProcessStartInfo(folder) { UseShellExecute = true });
            PanelController.ShowStatus(StringPool.GetString326(), Tone.Primary);
        }

        public static void InitializeWorkbookFolders() {
            var workbook = ExcelApp.ActiveWorkbook;
            var folder = workbook != null ? GetWorkbookFolder(workbook) : null; if (folder is null) return;

            FileHelper.EnsureDefaultFile(folder);
            foreach (var name in new[] { StringPool.GetString348(), StringPool.GetString349(), StringPool.GetString350() }) Directory.CreateDirectory(Path.Combine(folder, name));
            OpenFolderWindow(folder);
        }

        /// <summary>
        /// Starts a program from the Windows folder, with the folder path as its argument, placed
        /// between two copies of the same pooled string.
        /// </summary>
        private static void OpenFolderWindow(string folder) => Process.Start(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), StringPool.GetString351()),
            StringPool.GetString352() + folder + StringPool.GetString352()
        );

        private static string GetWorkbookFolder(Workbook workbook) {
            var folder = ExcelReportHelper.GetBlankFilePath(workbook);
            if (folder != null) return folder;
            MessageBoxes.ShowMessage(Owner, StringPool.GetString356(), StringPool.GetString357(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, Array.Empty<string>());
            return null;
        }
    }
}
