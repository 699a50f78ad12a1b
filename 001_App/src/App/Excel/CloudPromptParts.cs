/*
 * Holds a document's author, description, title, links and sections behind get and set methods,
 * and a nested checker that tests whether a path exists under a base directory. The lists start as
 * new empty lists, and the checker answers false until its base directory is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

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
        /// Stores into the sections field, not links; C# picks this SetLinks overload when the
        /// argument is a list of ReadOnlyStringList.
        /// </summary>
        public void SetLinks(IReadOnlyList<ReadOnlyStringList> value) { sections = value; }
        private IReadOnlyList<ReadOnlyStringList> sections = new List<ReadOnlyStringList>();
    }
    internal static class FileLookup
    {
        /// <summary>
        /// The document of the active workbook, titled with the workbook's name; with no workbook
        /// the model stays empty.
        /// </summary>
        public static DocumentModel Load(Microsoft.Office.Interop.Excel.Application app)
        {
            DocumentModel model = new DocumentModel();
            Microsoft.Office.Interop.Excel.Workbook workbook = app.ActiveWorkbook;
            if (workbook != null)
            {
                model.SetTitle(workbook.Name);
            }
            return model;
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
