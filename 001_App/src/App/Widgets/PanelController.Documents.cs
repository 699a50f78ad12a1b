/*
 * The document page's requests: add, open, edit, delete and move act entries, and the four tools
 * (the act sheet, the package folders, the entries' check, which leads to the object data, and the
 * template setup). Each runs through RunForPage, so on Excel's
 * thread behind the page's licence check, and refreshes the page afterwards. Entries are known by
 * their row on the act sheet; the act form and the object data dialog are shown over Excel.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using App.Excel;
using App.Text;
using Citations;
using Microsoft.Office.Interop.Excel;
using Views;

namespace App.Widgets
{
    internal static partial class PanelController
    {
        private static void ConnectDocuments(OptionsPanel panel)
        {
            panel.EntryAddRequested += () => RunForPage(PageExportIndex, () => EditEntry(0));
            panel.EntryOpened += row => RunForPage(PageExportIndex, () => EditEntry(row));
            panel.EntriesEditRequested += rows => RunForPage(PageExportIndex, () => rows.All(EditEntry));
            panel.EntriesDeleteRequested += rows => RunForPage(PageExportIndex, () => DeleteEntries(rows));
            panel.EntryMoved += (row, beforeRow, group) => RunForPage(PageExportIndex, () => MoveEntry(row, beforeRow, group));
            panel.ActSheetRequested += () => RunForPage(PageExportIndex, OpenActSheet);
            panel.FoldersRequested += () => RunForPage(PageExportIndex, WorkbookExporter.InitializeWorkbookFolders);
            panel.EntriesCheckRequested += () => RunForPage(PageExportIndex, CheckEntries);
            panel.TemplateSetupRequested += () => RunForPage(PageExportIndex, WorkbookExporter.ShowSettingsDialog);
        }

        /// <summary>
        /// Opens the act form on the entry in row, or on a new entry for 0, and writes it to its row on
        /// OK; returns whether it was confirmed, so editing several entries stops at a cancel.
        /// </summary>
        internal static bool EditEntry(int row)
        {
            Workbook workbook = GetExcelInstance().ActiveWorkbook;
            if (workbook == null)
            {
                return false;
            }

            List<(int Row, Report Report)> rows = ExcelReportHelper.ReadEntryRows(workbook);
            int index = row == 0 ? rows.Count : rows.FindIndex(entry => entry.Row == row);
            if (index < 0)
            {
                return false;
            }

            string folder = ExcelReportHelper.GetBlankFilePath(workbook);
            bool confirmed;
            using (var form = new MainForm(ExcelReportHelper.ReadSettings(workbook), rows.Select(entry => entry.Report).ToList(), index, row,
                folder, folder != null ? FileHelper.EnsureDefaultFile(folder) : StringPool.GetString18(), text => WorkbookExporter.PromptRange(workbook, text)))
            {
                confirmed = form.ShowCentered(new WindowHandleAdapter(GetExcelInstance())) == DialogResult.OK && form.IsCommitted();
                if (confirmed)
                {
                    ExcelReportHelper.WriteEntry(workbook, row, form.GetEntry());
                }
            }

            RefreshPage();
            return confirmed;
        }

        internal static void DeleteEntries(IReadOnlyList<int> rows)
        {
            Workbook workbook = GetExcelInstance().ActiveWorkbook;
            if (workbook != null)
            {
                ExcelReportHelper.DeleteEntries(workbook, rows);
            }

            RefreshPage();
        }

        internal static void MoveEntry(int row, int? beforeRow, string group)
        {
            Workbook workbook = GetExcelInstance().ActiveWorkbook;
            if (workbook != null)
            {
                ExcelReportHelper.MoveEntry(workbook, row, beforeRow, group);
            }

            RefreshPage();
        }

        /// <summary>Shows the act sheet, making it with its header bands when the workbook has none.</summary>
        internal static void OpenActSheet()
        {
            Workbook workbook = GetExcelInstance().ActiveWorkbook;
            if (workbook != null)
            {
                ExcelReportHelper.ActivateSheet(workbook, StringPool.GetString635());
            }

            RefreshPage();
        }

        /// <summary>
        /// Shows on the page what the check finds wrong with each entry and which object data is
        /// missing; for missing object data it offers the object data dialog.
        /// </summary>
        internal static void CheckEntries()
        {
            Workbook workbook = GetExcelInstance().ActiveWorkbook;
            if (workbook == null)
            {
                return;
            }

            var settings = ExcelReportHelper.ReadSettings(workbook);
            IReadOnlyList<string> missing = CitationFormatter.GetMissingFieldMessages(settings);
            List<string> problems = FileLookup.Check(workbook).Concat(missing).ToList();
            ShowStatus(problems.Count == 0 ? StringPool.GetString955() : string.Join(StringPool.GetString218(), problems), problems.Count == 0 ? Tone.Primary : Tone.Warning);
            if (missing.Count > 0 && MessageBoxes.ShowMessage(new WindowHandleAdapter(GetExcelInstance()), string.Join(StringPool.GetString218(), missing) + StringPool.GetString957(),
                StringPool.GetString420(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
            {
                EditObjectData(workbook, settings);
            }
        }

        /// <summary>Opens the object data dialog on the workbook's settings and keeps what is confirmed.</summary>
        internal static void EditObjectData(Workbook workbook, Citations.Worksheet settings)
        {
            using (var dialog = new ConfigDialog(settings))
            {
                if (dialog.ShowCentered(new WindowHandleAdapter(GetExcelInstance())) == DialogResult.OK)
                {
                    dialog.ApplyTo(settings);
                    ExcelReportHelper.SaveSettings(workbook, settings);
                }
            }

            RefreshPage();
        }
    }
}
