/*
 * Attaches a picture to a cell as a hidden comment sized to fit a 200-point box, and toggles or
 * removes that comment. It also keeps a very hidden log sheet: GetOrAddSheet supplies the sheet,
 * creating it with a five-column header row if needed. The other sheet methods then read, append
 * or delete data rows below row 1, each using LastUsedRow to find the end. RowBlock holds an
 * inclusive row range with a label.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ExcelDna.Integration;
using App.Text;

namespace App.Excel
{
    using Excel = Microsoft.Office.Interop.Excel;

    internal static class CellComments
    {
        public const float MaxImageWidth = 200.0f;
        public const float MaxImageHeight = 200.0f;
        public const string ImageFileFilter = "Изображения (*.png;*.jpg;*.jpeg;*.bmp;*.gif)|*.png;*.jpg;*.jpeg;*.bmp;*.gif|Все файлы (*.*)|*.*";

        public static bool HasComment(Excel.Range cell)
        {
            return cell.Comment != null;
        }

        public static void AttachPictureComment(Excel.Range cell, string imagePath)
        {
            // The size is measured before the old comment is deleted, so an image that fails to
            // load leaves the existing comment in place.
            var (width, height) = GetScaledSize(imagePath);
            // A cell holds at most one comment, and AddComment fails on a cell that already has
            // one.
            cell.Comment?.Delete();

            var comment = cell.AddComment(StringPool.GetString18());
            var shape = comment.Shape;
            shape.Fill.UserPicture(imagePath);
            shape.Width = width;
            shape.Height = height;
            // Turning AutoSize off keeps the text frame from resizing the shape away from the
            // picture's scaled size.
            shape.TextFrame.AutoSize = false;

            comment.Visible = false;
        }

        public static void DeleteComment(Excel.Range cell)
        {
            cell.Comment?.Delete();
        }

        /// <summary>
        /// Returns the new visibility, and throws when the cell has no comment.
        /// </summary>
        public static bool ToggleCommentVisibility(Excel.Range cell)
        {
            var comment = cell.Comment;
            if (comment == null)
                throw new InvalidOperationException(StringPool.eW());

            comment.Visible = !comment.Visible;
            return comment.Visible;
        }

        private static (float Width, float Height) GetScaledSize(string path)
        {
            using var image = Image.FromFile(path);
            // One factor for both sides keeps the aspect ratio and also enlarges small images:
            // 800x400 gives min(0.25, 0.5) = 0.25, so the result is 200x100, while 50x50 gives 4
            // and becomes 200x200.
            float scale = Math.Min(MaxImageWidth / image.Width, MaxImageHeight / image.Height);
            // The 20-point floor can break the ratio for thin images: 1000x50 scales by 0.2 to
            // 200x10, and the height becomes 20.
            return (Math.Max(20, image.Width * scale), Math.Max(20, image.Height * scale));
        }
    }

    internal static class SheetOperations
    {
        private static readonly string[] HeaderNames = { StringPool.eX(), StringPool.ex(), StringPool.eY(), StringPool.ey(), StringPool.eZ() };

        public static Excel.Worksheet GetOrAddSheet(Excel.Workbook workbook)
        {
            try
            {
                // Looking up a missing sheet name throws COMException, and that exception is what
                // triggers creating the sheet.
                return (Excel.Worksheet)workbook.Worksheets[StringPool.GetString267()];
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                var lastSheet = (Excel.Worksheet)workbook.Worksheets[workbook.Worksheets.Count];
                var sheet = (Excel.Worksheet)workbook.Worksheets.Add(System.Type.Missing, lastSheet);
                sheet.Name = StringPool.GetString267();

                for (int column = 0; column < HeaderNames.Length; column++)
                    ((Excel.Range)sheet.Cells[1, column + 1]).Value2 = HeaderNames[column];

                sheet.Visible = Excel.XlSheetVisibility.xlSheetVeryHidden;
                // Adding a sheet activates it, so the previously last sheet is activated again.
                lastSheet.Activate();
                return sheet;
            }
        }

        public static HashSet<string> ReadFirstColumnSet(Excel.Worksheet sheet)
        {
            var values = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Starts at row 2 to skip the header. Null cells map to a fixed pool string, and the
            // set ignores case, so keys differing only in case count once.
            for (int row = 2; row <= LastUsedRow(sheet); row++)
                values.Add(Convert.ToString(((Excel.Range)sheet.Cells[row, 1]).Value2) ?? StringPool.GetString18());
            return values;
        }

        public static void AppendRow(Excel.Worksheet sheet, string key, string second, string third, string fourth)
        {
            // The running number is row minus one, so the first data row, row 2, gets 1.
            int row = LastUsedRow(sheet) + 1;
            ((Excel.Range)sheet.Cells[row, 1]).Value2 = key;
            ((Excel.Range)sheet.Cells[row, 2]).Value2 = second;
            ((Excel.Range)sheet.Cells[row, 3]).Value2 = third;
            ((Excel.Range)sheet.Cells[row, 4]).Value2 = fourth;
            ((Excel.Range)sheet.Cells[row, 5]).Value2 = (double)(row - 1);
        }

        public static void DeleteRowsMatching(Excel.Worksheet sheet, string key)
        {
            // Walks bottom-up so that shifting rows up never skips a row that is still unchecked.
            for (int row = LastUsedRow(sheet); row >= 2; row--)
            {
                if (string.Equals(Convert.ToString(((Excel.Range)sheet.Cells[row, 1]).Value2), key, StringComparison.OrdinalIgnoreCase))
                    ((Excel.Range)sheet.Rows[row, System.Type.Missing]).Delete(Excel.XlDeleteShiftDirection.xlShiftUp);
            }
        }

        public static int LastUsedRow(Excel.Worksheet sheet)
        {
            var usedRange = sheet.UsedRange;
            // UsedRange can start below row 1: a range beginning at row 3 with 5 rows gives 7.
            return usedRange.Row + usedRange.Rows.Count - 1;
        }
    }

    /// <summary>
    /// An immutable block whose Start and End are both inclusive, so 4 to 6 has Length 3.
    /// </summary>
    internal sealed class RowBlock
    {
        public RowBlock(int start, int end, string label)
        {
            this.start = start;
            this.end = end;
            this.label = label;
        }

        public int Start => start;
        public int End => end;
        public string Label => label;

        public int Length => End - Start + 1;

        // The names RoomNavigator and the rooms page read a room's rows and the key of its name by.
        public int StartColumn() => Start;
        public int EndColumn() => End;
        public string GetKey() => Label;

        private readonly int start;
        private readonly int end;
        private readonly string label;
    }
}
