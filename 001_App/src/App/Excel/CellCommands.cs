/*
 * Runs the cell-level commands on the active cell or selection: attach a picture comment, toggle
 * its visibility, delete it, and copy selected entries into a new worksheet. Each command first
 * checks what Excel has active and shows an information message and stops if that does not fit.
 * Destructive steps ask a Yes/No question first. Steps that can be reversed pass a closure to
 * UndoCommand.QueueUndo, which keeps only the most recent one for Excel's undo.
 */
using App.Text;
using App.Widgets;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using Application = Microsoft.Office.Interop.Excel.Application;

namespace App.Excel
{
    static class CellCommands
    {
        public static void AddNote(Application app)
        {
            Range cell = app.ActiveCell;
            // With no active cell there is nothing to attach to, so the command stops after the
            // message.
            if (cell == null)
            {
                FormulaNoteHelper.ShowMessage(app, StringPool.GetString602(), MessageBoxIcon.Asterisk);
                return;
            }
            var hadComment = CellComments.HasComment(cell);
            // An existing comment will be replaced, so this asks first. Button2 makes No the
            // default. Any answer other than Yes leaves the cell unchanged.
            if (hadComment && MessageBoxes.ShowMessage(new WindowHandleAdapter(app), StringPool.GetString603() + cell.Address[false, false, XlReferenceStyle.xlA1, Type.Missing, Type.Missing] + StringPool.GetString604(), StringPool.GetString605(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
            {
                return;
            }
            var dialog = new OpenFileDialog
            {
                Title = StringPool.GetString606() + cell.Address[false, false, XlReferenceStyle.xlA1, Type.Missing, Type.Missing],
                Filter = StringPool.GetString607()
            };
            using (dialog)
            {
                if (dialog.ShowDialog(new WindowHandleAdapter(app)) != DialogResult.OK)
                {
                    return;
                }
                CellComments.AttachPictureComment(cell, dialog.FileName);
                // Undo is only offered when the cell had no comment before. The undo deletes the
                // comment, and doing that after a replacement would also lose the earlier comment.
                if (!hadComment)
                {
                    fennoVan.AddIn.Commands.UndoCommand.QueueUndo(app, StringPool.GetString608(), () => CellComments.DeleteComment(cell));
                }
                FormulaNoteHelper.ShowMessage(app, StringPool.GetString609() + cell.Address[false, false, XlReferenceStyle.xlA1, Type.Missing, Type.Missing] + StringPool.GetString610(), MessageBoxIcon.Asterisk);
            }
        }
        public static void ToggleNote(Application app)
        {
            var cell = app.ActiveCell;
            if (cell == null || !CellComments.HasComment(cell))
            {
                FormulaNoteHelper.ShowMessage(app, StringPool.GetString611(), MessageBoxIcon.Asterisk);
                return;
            }
            // Toggling is its own inverse, so the undo closure runs the same toggle again to
            // restore the state the cell had before.
            CellComments.ToggleCommentVisibility(cell);
            fennoVan.AddIn.Commands.UndoCommand.QueueUndo(app, StringPool.GetString612(), () => CellComments.ToggleCommentVisibility(cell));
        }
        public static void DeleteNote(Application app)
        {
            Range cell = app.ActiveCell;
            if (cell == null || !CellComments.HasComment(cell))
            {
                FormulaNoteHelper.ShowMessage(app, StringPool.GetString611(), MessageBoxIcon.Asterisk);
                return;
            }
            // The deletion runs only on an explicit Yes, with No as the default. No undo is queued
            // for it.
            if (MessageBoxes.ShowMessage(new WindowHandleAdapter(app), StringPool.GetString613() + cell.Address[false, false, XlReferenceStyle.xlA1, Type.Missing, Type.Missing] + StringPool.GetString211(), StringPool.GetString605(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                CellComments.DeleteComment(cell);
            }
        }
        public static void SplitSelectionToSheet(Application app)
        {
            // The command needs both a worksheet and a Range selection. A chart sheet, or a shape
            // selected instead of cells, ends here.
            if (!(app.ActiveSheet is Worksheet sheet) || !(app.Selection is Range selection))
            {
                FormulaNoteHelper.ShowMessage(app, StringPool.GetString614(), MessageBoxIcon.Asterisk);
                return;
            }
            // The sheet must contain at least one shape returned by GetToggleShapes before
            // anything is read from the selection.
            if (SheetHelpers.GetToggleShapes(sheet).Count == 0)
            {
                FormulaNoteHelper.ShowMessage(app, StringPool.GetString615(), MessageBoxIcon.Asterisk);
                return;
            }
            var columns = SheetHelper.ReadColumns(selection);
            // The confirmation shows the entry count and at most six titles. For example, with 9
            // entries it lists the first 6 titles and appends the extra text used when the count
            // is above 6. Button1 makes Yes the default.
            if (MessageBoxes.ShowMessage(new WindowHandleAdapter(app), string.Format(StringPool.GetString616(), columns.Count, string.Join(StringPool.GetString313(), columns.Take(6).Select(item => item.Caption()))) + (columns.Count > 6 ? StringPool.GetString328() : StringPool.GetString18()) + StringPool.GetString617(), StringPool.GetString618(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
            {
                return;
            }
            var sheetName = PromptSheetName(app, (Workbook)sheet.Parent);
            // A null name means the prompt was cancelled, so no sheet is created.
            if (sheetName == null)
            {
                return;
            }
            var summary = SheetHelper.CreateSheet(app, sheet, columns, sheetName);
            // The undo closure finds the new sheet again by name in the source sheet's workbook
            // and then reactivates the source sheet.
            fennoVan.AddIn.Commands.UndoCommand.QueueUndo(app, StringPool.GetString619() + summary.Name() + StringPool.GetString447(), () =>
            {
                Workbook book = (Workbook)sheet.Parent;
                bool alerts = app.DisplayAlerts;
                // Alerts are switched off so the delete runs without Excel's confirmation prompt.
                // The finally block restores the user's previous setting even if the delete
                // throws.
                app.DisplayAlerts = false;
                try
                {
                    ((Worksheet)book.Worksheets[summary.Name()]).Delete();
                    sheet.Activate();
                }
                finally
                {
                    app.DisplayAlerts = alerts;
                }
            });
            // The captions without a value are appended only when there is at least one.
            FormulaNoteHelper.ShowMessage(app, string.Format(StringPool.GetString620(), summary.Name(), summary.EntryCount(), summary.NonZeroCount()) + (summary.CaptionsWithoutValue().Count > 0 ? StringPool.GetString621() + string.Join(StringPool.GetString313(), summary.CaptionsWithoutValue()) : StringPool.GetString18()), MessageBoxIcon.Asterisk);
        }
        private static string PromptSheetName(Application app, Workbook workbook)
        {
            var suggestion = StringPool.GetString88();
            int number = 2;
            // Tries the default name first, then the numbered name with 2, 3 and so on until no
            // sheet has it. For example, if the default and the name ending in 2 both exist, the
            // suggestion is the name ending in 3.
            while (SheetHelper.HasSheet(workbook, suggestion))
            {
                suggestion = StringPool.GetString622() + number;
                number++;
            }
            // The validator returns null to accept a name, otherwise an error text. It rejects an
            // empty name, any name containing ":" or a character invalid in file names, and any
            // name already used in the workbook.
            return MessageBoxes.PromptText(new WindowHandleAdapter(app), StringPool.GetString88(), StringPool.GetString89(), suggestion, name => name.Length == 0 ? StringPool.GetString625() : !name.Contains(":") && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 ? SheetHelper.HasSheet(workbook, name) ? StringPool.GetString677() : null : StringPool.GetString679());
        }
    }
}
