/*
 * Holds a document's author, description, title, links and sections behind get and set methods,
 * reads the act entries of a workbook into one, and runs the entries' check, with a nested checker
 * that tests whether a path exists under a base directory. The lists start as
 * new empty lists, and the checker answers false until its base directory is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Citations;

namespace App.Excel
{
    internal sealed class DocumentModel
    {
        public string Author { get; set; }
        public string Description { get; set; }
        public string GetTitle() { return title; }
        public void SetTitle(string value) { title = value; }
        private string title = App.Text.StringPool.GetString18();
        public IReadOnlyList<string> GetLinks() { return links; }
        public void SetLinks(IReadOnlyList<string> value) { links = value; }
        private IReadOnlyList<string> links = new List<string>();
        public IReadOnlyList<ReadOnlyStringList> GetSections() { return sections; }
        /// <summary>
        /// Stores into the sections field, not links.
        /// </summary>
        public void SetSections(IReadOnlyList<ReadOnlyStringList> value) { sections = value; }
        private IReadOnlyList<ReadOnlyStringList> sections = new List<ReadOnlyStringList>();
    }
    internal static class FileLookup
    {
        /// <summary>
        /// The document of the active workbook, titled with the workbook's name: its act entries, each
        /// with its row as id, filed under its group (the author) and named by its title or number,
        /// carrying what the check finds wrong with it; its description warns when the workbook has no
        /// package folder. With no workbook the model stays empty.
        /// </summary>
        public static DocumentModel Load(Microsoft.Office.Interop.Excel.Application app)
        {
            DocumentModel model = new DocumentModel();
            Microsoft.Office.Interop.Excel.Workbook workbook = app.ActiveWorkbook;
            if (workbook != null)
            {
                model.SetTitle(workbook.Name);
                // A workbook never saved has no package folder, so its attachments cannot be found.
                model.Description = ExcelReportHelper.GetBlankFilePath(workbook) == null ? App.Text.StringPool.GetString356() : App.Text.StringPool.GetString18();
                List<(int Row, Report Report)> rows = ExcelReportHelper.ReadEntryRows(workbook);
                List<Report> reports = rows.Select(row => row.Report).ToList();
                FileExistsChecker checker = new FileExistsChecker { baseDirectory = ExcelReportHelper.GetBlankFilePath(workbook) };
                model.SetSections(rows.Select((row, index) => new ReadOnlyStringList(
                    new DocumentEntry(row.Row, row.Report.GetAuthor(), row.Report.GetTitle().Trim().Length > 0 ? row.Report.GetTitle().Trim() : row.Report.GetRevision().ToString()),
                    CitationFormatter.ValidateEntry(reports, index, checker.Exists).Select(issue => issue.Text).ToList())).ToList());
            }
            return model;
        }

        /// <summary>
        /// Every entry's problems as the check reports them, each naming its entry; attachments count as
        /// present only inside the workbook's package folder.
        /// </summary>
        public static IReadOnlyList<string> Check(Microsoft.Office.Interop.Excel.Workbook workbook)
        {
            List<Report> reports = ExcelReportHelper.ReadEntries(workbook).ToList();
            FileExistsChecker checker = new FileExistsChecker { baseDirectory = ExcelReportHelper.GetBlankFilePath(workbook) };
            return Enumerable.Range(0, reports.Count).SelectMany(index => CitationFormatter.BuildDiagnostics(reports, index, checker.Exists)).ToList();
        }

        private sealed class FileExistsChecker
        {
            public string baseDirectory;
            public Func<string, bool> pathFilter;

            /// <summary>
            /// Resolves path through ExcelReportHelper.ResolvePathWithin against baseDirectory
            /// before testing for a file.
            /// </summary>
            internal bool Exists(string path)
            {
                return baseDirectory != null && File.Exists(ExcelReportHelper.ResolvePathWithin(baseDirectory, path));
            }
        }
    }
}
