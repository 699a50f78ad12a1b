/*
 * Exports the act entries chosen on the document page. Each entry's field map (the workbook's
 * template settings and the entry, CitationFormatter.BuildFieldMap) fills a copy of the package
 * folder's template into the acts folder as .docx; Word turns that into a PDF, to which the entry's
 * attachments are appended, each stamped with its label. Single then also joins the acts' PDFs into
 * one file, Zip packs the acts' files into one archive. The result is one notice: what was written,
 * the placeholders that had no value, and what failed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using App.Excel;
using App.Text;
using Citations;

namespace App.Widgets
{
    internal static class ActExport
    {
        /// <summary>The export page's handler, run behind the page's gate: the notice goes to the page.</summary>
        internal static void Export(IReadOnlyList<int> ids, ExportMode mode, bool padding)
        {
            var workbook = PanelController.ExcelApplication.ActiveWorkbook;
            if (workbook == null) return;
            (string text, Tone tone) = Run(workbook, ids, mode, padding);
            PanelController.ShowStatus(text, tone);
        }

        /// <summary>
        /// ids are the entries' rows on the act sheet; padding gives every part of a PDF an even
        /// page count. A workbook never saved has no package folder and gets a warning.
        /// </summary>
        internal static (string Text, Tone Tone) Run(Microsoft.Office.Interop.Excel.Workbook workbook, IReadOnlyList<int> ids, ExportMode mode, bool padding)
        {
            string folder = ExcelReportHelper.GetBlankFilePath(workbook);
            if (folder == null) return (StringPool.GetString356(), Tone.Warning);
            List<(int Row, Report Report)> rows = ExcelReportHelper.ReadEntryRows(workbook);
            List<int> chosen = ids.Select(id => rows.FindIndex(row => row.Row == id)).Where(index => index >= 0).ToList();
            if (chosen.Count == 0) return (StringPool.GetString312(), Tone.Warning);

            string template = FileHelper.EnsureDefaultFile(folder);
            string acts = Path.Combine(folder, StringPool.GetString350());
            Directory.CreateDirectory(acts);
            Worksheet settings = ExcelReportHelper.ReadSettings(workbook);
            List<Report> entries = rows.Select(row => row.Report).ToList();
            var written = new List<string>();
            var missing = new List<string>();
            var failures = new List<string>();
            var results = new List<string>();
            using (var word = new ComAutomationSession())
            {
                foreach (int index in chosen)
                {
                    Report entry = entries[index];
                    string title = entry.GetTitle().Trim();
                    string docx = Path.Combine(acts, CitationFormatter.SanitizeFileName(title.Length > 0 ? title : rows[index].Row.ToString(CultureInfo.InvariantCulture)) + ".docx");
                    missing.AddRange(OfficePackageTools.FillTemplateCopy(template, docx, CitationFormatter.BuildFieldMap(settings, entries, index)).Except(missing).ToList());
                    written.Add(docx);
                    string converted = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");
                    try
                    {
                        word.ExportToPdf(docx, converted);
                        string pdf = Path.ChangeExtension(docx, ".pdf");
                        PdfMerger.MergeToPdf(converted, entry.GetItems()
                            .Select((item, k) => (ExcelReportHelper.ResolvePathWithin(folder, item) ?? item, string.Format(Localization.StringTable.GetString221(), title, k + 1)))
                            .ToList(), pdf, padding);
                        written.Add(pdf);
                        results.Add(pdf);
                    }
                    catch (Exception ex)
                    {
                        // Word missing or failing, or an attachment that is no PDF: the act stays as .docx.
                        failures.Add(Path.GetFileName(docx) + StringPool.GetString236() + ex.Message);
                        results.Add(docx);
                    }
                    finally
                    {
                        File.Delete(converted);
                    }
                }
            }

            string name = CitationFormatter.GetBaseFileName(workbook.FullName);
            List<string> pdfs = results.Where(path => path.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)).ToList();
            if (mode == ExportMode.Single && pdfs.Count > 1)
            {
                string single = Path.Combine(acts, name + ".pdf");
                PdfMerger.MergeToPdf(pdfs[0], pdfs.Skip(1).Select(pdf => (pdf, (string)null)).ToList(), single, padding);
                written.Add(single);
            }
            else if (mode == ExportMode.Zip)
            {
                string zip = Path.Combine(acts, name + ".zip");
                File.Delete(zip);
                using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                    foreach (string path in results) archive.CreateEntryFromFile(path, Path.GetFileName(path));
                written.Add(zip);
            }

            string text = StringPool.GetString309() + StringPool.GetString218() + string.Join(StringPool.GetString218(), written.Select(Path.GetFileName));
            if (missing.Count > 0) text += StringPool.GetString218() + StringPool.GetString310() + string.Join(StringPool.GetString313(), missing);
            if (failures.Count > 0) text += StringPool.GetString218() + StringPool.GetString311() + string.Join(StringPool.GetString218(), failures);
            return (text, failures.Count > 0 ? Tone.Danger : missing.Count > 0 ? Tone.Warning : Tone.Success);
        }
    }
}
