/*
 * Keeps a hidden template workbook in step with the user's working copy. RefreshWorkspaceWorkbook
 * appends working-sheet rows whose column-A key the template lacks, creating the template sheet on
 * first use, and uses LastDataRow to find where to append. The zip helpers read the packaged
 * template either as a temporary file or as an archive whose entry holds a version number.
 * EnsureDefinedNameAliasForKnownWorksheets rebuilds one sheet's names against another sheet, and
 * FreezeHeaderRow locks the header panes in the active window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

using App.Text;
using Microsoft.Office.Interop.Excel;

namespace App.Widgets
{
    /// <summary>Copies rows and defined names between the working workbook and the embedded template workbook.</summary>
    internal static class SheetMerger
    {
        #region Public resource-level contract

        /// <summary>Embedded resource name.</summary>
        private const string WorkspaceResourceName = "ptoPRO.Workspace.xlsx";

        public const string FormatVersion = "1.1";

        /// <summary>
        /// What a reset of the sheet would lose: its filled cells, its rooms and its shapes, one
        /// entry each that is not zero. An empty list means nothing would be lost.
        /// </summary>
        public static List<string> CollectResetWarnings(Microsoft.Office.Interop.Excel.Application app, Microsoft.Office.Interop.Excel.Worksheet sheet)
        {
            List<string> warnings = new List<string>();
            int cells = (int)app.WorksheetFunction.CountA(sheet.UsedRange, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            if (cells > 0)
                warnings.Add(StringPool.GetString269() + cells);
            int rooms = SheetHelpers.GetRegions(sheet).Count;
            if (rooms > 0)
                warnings.Add(StringPool.GetString270() + rooms);
            if (sheet.Shapes.Count > 0)
                warnings.Add(StringPool.GetString271() + sheet.Shapes.Count);
            return warnings;
        }

        /// <summary>
        /// Lays the sheet out anew from the embedded workspace workbook: the sheet's cells, shapes
        /// and sheet names go, the workspace sheet's cells and names come in, pointed at this sheet,
        /// the workbook gets the workspace's staging rows it lacks, and the header row is frozen.
        /// </summary>
        public static void ClearSheet(Microsoft.Office.Interop.Excel.Application app, Microsoft.Office.Interop.Excel.Worksheet sheet)
        {
            // A resource without its version marker stops the reset before the sheet is touched.
            WorkspaceResourceInternalVersion();
            Workbook current = (Workbook)sheet.Parent;
            string path = ExtractEmbeddedWorkbook();
            Workbook embedded = app.Workbooks.Open(path);
            try
            {
                Microsoft.Office.Interop.Excel.Worksheet source = FindRequiredDataWorksheet(embedded);
                List<Microsoft.Office.Interop.Excel.Shape> shapes = new List<Microsoft.Office.Interop.Excel.Shape>();
                foreach (Microsoft.Office.Interop.Excel.Shape shape in sheet.Shapes)
                    shapes.Add(shape);
                shapes.ForEach(shape => shape.Delete());
                List<Microsoft.Office.Interop.Excel.Name> names = new List<Microsoft.Office.Interop.Excel.Name>();
                foreach (Microsoft.Office.Interop.Excel.Name name in sheet.Names)
                    names.Add(name);
                names.ForEach(name => name.Delete());
                sheet.UsedRange.EntireRow.Hidden = false;
                sheet.Cells.Clear();
                source.UsedRange.Copy(sheet.Range[source.UsedRange.Address[false, false, XlReferenceStyle.xlA1]]);
                EnsureDefinedNameAliasForKnownWorksheets(source, sheet);
                // The workspace workbook is the side that holds the staging sheet; the user's
                // workbook gets it, very hidden, when it has none.
                RefreshWorkspaceWorkbook(embedded, current);
            }
            finally
            {
                embedded.Close(false);
                SilentlyDelete(path);
            }
            sheet.Activate();
            FreezeHeaderRow(app, sheet, 2, 0);
        }

        #endregion

        /* ---------------------------------------------------------------------
         * Internal helpers
         * ------------------------------------------------------------------- */

        private static void EnsureDefinedNameAliasForKnownWorksheets(Microsoft.Office.Interop.Excel.Worksheet sourceSheet, Microsoft.Office.Interop.Excel.Worksheet target)
        {
            // The target sheet name is wrapped and escaped by pooled strings so it can stand
            // before '!' in a reference formula.
            string targetPrefix = StringPool.GetString19() + target.Name.Replace(StringPool.GetString19(), StringPool.GetString20()) + StringPool.GetString21();
            foreach (Microsoft.Office.Interop.Excel.Name definedName in sourceSheet.Names)
            {
                // Strips any sheet qualifier: "Sheet1!Total" gives "Total", and a name with no '!'
                // gives IndexOf of -1, so Substring(0) keeps the whole name.
                string bare = definedName.Name.Substring(definedName.Name.IndexOf('!') + 1);
                string refTo = definedName.RefersTo as string ?? StringPool.GetString18();
                int bang = refTo.IndexOf('!');
                // A reference with no '!' stays as it is; otherwise everything before the first
                // '!' is replaced by the target sheet prefix.
                string prefixed = bang < 0 ? refTo : StringPool.GetString22() + targetPrefix + refTo.Substring(bang + 1);
                try
                {
                    // An existing name with the same bare text is deleted before Add, so it is
                    // replaced rather than kept; Item throws COMException when no such name
                    // exists.
                    target.Names.Item(bare, Type.Missing, Type.Missing).Delete();
                }
                catch (COMException)
                {
                    /* nothing to delete yet */
                }
                target.Names.Add(bare, prefixed, definedName.Visible);
            }
        }

        private static Microsoft.Office.Interop.Excel.Worksheet FindRequiredDataWorksheet(Microsoft.Office.Interop.Excel.Workbook workbook)
        {
            // Returns the first sheet in workbook order whose name is not the staging sheet's
            // (compared case-insensitively), so sheet order decides the result.
            foreach (Microsoft.Office.Interop.Excel.Worksheet sheet in workbook.Worksheets)
                if (!string.Equals(sheet.Name, StringPool.GetString267(), StringComparison.OrdinalIgnoreCase))
                    return sheet;

            // Reached when every sheet is the staging sheet or the workbook has no worksheets.
            throw new InvalidOperationException(StringPool.GetString268());
        }

        private static void RefreshWorkspaceWorkbook(Microsoft.Office.Interop.Excel.Workbook source, Microsoft.Office.Interop.Excel.Workbook target)
        {
            // The working copy must already hold this sheet; only the template side is created
            // when missing.
            Microsoft.Office.Interop.Excel.Worksheet sourceSheet = source.Worksheets[StringPool.GetString267()];
            Microsoft.Office.Interop.Excel.Worksheet targetSheet;
            try { targetSheet = target.Worksheets[StringPool.GetString267()]; }
            catch (COMException) {
                // The new sheet goes after the last sheet, takes a copy of the working header row,
                // and is made very hidden so it cannot be unhidden from the normal UI.
                Microsoft.Office.Interop.Excel.Worksheet lastSheet = target.Worksheets[target.Worksheets.Count];
                targetSheet = target.Worksheets.Add(Type.Missing, lastSheet);
                targetSheet.Name = StringPool.GetString267();
                sourceSheet.Rows[1].Copy(targetSheet.Rows[1]);
                targetSheet.Visible = XlSheetVisibility.xlSheetVeryHidden;
            }

            // Keys are matched case-insensitively, so "Design" and "design" count as the same row.
            HashSet<string> targetStageNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            int targetLastRow = LastDataRow(targetSheet);
            // Row 1 is the header, so keys start at row 2; on an empty sheet LastDataRow returns 1
            // and nothing is read.
            for (int row = 2; row <= targetLastRow; row++)
                targetStageNames.Add(Convert.ToString(targetSheet.Cells[row, 1].Value2) ?? StringPool.GetString18());

            // targetLastRow keeps rising as rows are appended, so each copy lands on the next
            // free template row: with 5 template rows, the first new key goes to row 6.
            for (int row = 2; row <= LastDataRow(sourceSheet); row++)
            {
                string stageName = Convert.ToString(sourceSheet.Cells[row, 1].Value2) ?? StringPool.GetString18();
                // Rows with an empty key are never copied.
                bool skip = stageName.Length == 0 || targetStageNames.Contains(stageName);

                if (!skip)
                {
                    targetStageNames.Add(stageName);
                    targetLastRow++;
                    sourceSheet.Rows[row].Copy(targetSheet.Rows[targetLastRow]);
                }
            }
        }

        private static void FreezeHeaderRow(Microsoft.Office.Interop.Excel.Application application, Microsoft.Office.Interop.Excel.Worksheet sheet, int row, int column)
        {
            try
            {
                Microsoft.Office.Interop.Excel.Window window = application.ActiveWindow;
                window.FreezePanes = false;
                // Scrolling A1 to the top-left first makes the frozen split sit at the intended
                // rows rather than at the current scroll point.
                application.Goto(sheet.Cells[1, 1], true);
                // Panes freeze above and left of the active cell: row 2 and column 0 select A2,
                // which freezes row 1 only.
                sheet.Cells[row, column + 1].Select();
                window.FreezePanes = true;
                sheet.Cells[row + 1, column + 1].Select();
            }
            catch (COMException)
            {
                /* Freezing panes is cosmetic */
            }
        }

        #region File and zip helpers

        /// <summary>Returns the internal version marker of the embedded workbook resource.</summary>
        private static int WorkspaceResourceInternalVersion()
        {
            // Only the first group of the pattern is parsed; int.Parse throws if it is not a plain
            // integer.
            using (Stream stream = typeof(SheetMerger).Assembly.GetManifestResourceStream(StringPool.GetString272()) ?? throw new InvalidOperationException(StringPool.GetString273()))
            using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Read))
            using (StreamReader reader = new StreamReader((archive.GetEntry(StringPool.GetString274()) ?? throw new InvalidOperationException(StringPool.GetString275())).Open()))
            {
                char[] buffer = new char[4096];
                // Only the first 4096 characters of the entry are searched, so the marker must
                // appear near its start.
                Match match = Regex.Match(new string(buffer, 0, reader.Read(buffer, 0, buffer.Length)), StringPool.GetString276());
                if (!match.Success)
                    throw new InvalidOperationException(StringPool.GetString277());
                return int.Parse(match.Groups[1].Value);
            }
        }

        private static string ExtractEmbeddedWorkbook()
        {
            // A new GUID names each extracted copy, so repeated calls never overwrite an earlier
            // file.
            string path = Path.Combine(Path.GetTempPath(), StringPool.GetString221(), string.Format(StringPool.GetString278(), Guid.NewGuid()));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (Stream stream = typeof(SheetMerger).Assembly.GetManifestResourceStream(StringPool.GetString272()) ?? throw new InvalidOperationException(StringPool.GetString273()))
            using (FileStream file = File.Create(path))
                stream.CopyTo(file);
            return path;
        }

        private static void SilentlyDelete(string path)
        {
            // Only IOException is swallowed; other failures from File.Delete still reach the
            // caller.
            try { File.Delete(path); }
            catch (IOException) { }
        }

        #endregion

        #region Last-row helpers

        private static int LastDataRow(Microsoft.Office.Interop.Excel.Worksheet sheet)
        {
            Microsoft.Office.Interop.Excel.Range used = sheet.UsedRange;
            // Adds the used range's start row to its height: a used range of B3:D7 gives 3 + 5 - 1
            // = 7.
            return used.Row + used.Rows.Count - 1;
        }

        private static int LastDataColumn(Microsoft.Office.Interop.Excel.Worksheet sheet)
        {
            Microsoft.Office.Interop.Excel.Range used = sheet.UsedRange;
            return used.Column + used.Columns.Count - 1;
        }

        private static int? TryGetShapeRow(Microsoft.Office.Interop.Excel.Shape shape)
        {
            // Returns null when Excel raises a COMException for the shape's top-left cell.
            try { return shape.TopLeftCell.Row; }
            catch (COMException) { return null; }
        }

        #endregion
    }

    /// <summary>
    /// Holds eight values that are set only in the constructor and cannot change afterwards.
    /// </summary>
    internal sealed class MergeRequest
    {
        private readonly int row;
        private readonly int number;
        private readonly string sheet;
        private readonly string address;
        private readonly string text;
        private readonly string date;
        public string Author { get; }
        private readonly bool isHidden;

        public MergeRequest(int row, int number, string sheet, string address, string text, string date, string author, bool isHidden)
        {
            this.row = row;
            this.number = number;
            this.sheet = sheet;
            this.address = address;
            this.text = text;
            this.date = date;
            Author = author;
            this.isHidden = isHidden;
        }

        public int Row() => row;
        public int Number() => number;
        public string Sheet() => sheet;
        public string Address() => address;
        public string Text() => text;
        public string Date() => date;
        public bool IsHidden() => isHidden;
    }
}
