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
        public static void AddNote(Application u)
        {
            Range v = u.ActiveCell;
            // With no active cell there is nothing to attach to, so the command stops after the
            // message.
            if (v == null)
            {
                FormulaNoteHelper.ShowMessage(u, StringPool.GetString602(), MessageBoxIcon.Asterisk);
                return;
            }
            var w = CellComments.HasComment(v);
            // An existing comment will be replaced, so this asks first. Button2 makes No the
            // default. Any answer other than Yes leaves the cell unchanged.
            if (w && MessageBoxes.ShowMessage(new WindowHandleAdapter(u), StringPool.GetString603() + v.Address[false, false, XlReferenceStyle.xlA1, Type.Missing, Type.Missing] + StringPool.GetString604(), StringPool.GetString605(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
            {
                return;
            }
            var x = new OpenFileDialog
            {
                Title = StringPool.GetString606() + v.Address[false, false, XlReferenceStyle.xlA1, Type.Missing, Type.Missing],
                Filter = StringPool.GetString607()
            };
            using (x)
            {
                if (x.ShowDialog(new WindowHandleAdapter(u)) != DialogResult.OK)
                {
                    return;
                }
                CellComments.AttachPictureComment(v, x.FileName);
                // Undo is only offered when the cell had no comment before. The undo deletes the
                // comment, and doing that after a replacement would also lose the earlier comment.
                if (!w)
                {
                    fennoVan.AddIn.Commands.UndoCommand.QueueUndo(u, StringPool.GetString608(), () => CellComments.DeleteComment(v));
                }
                FormulaNoteHelper.ShowMessage(u, StringPool.GetString609() + v.Address[false, false, XlReferenceStyle.xlA1, Type.Missing, Type.Missing] + StringPool.GetString610(), MessageBoxIcon.Asterisk);
            }
        }
        public static void ToggleNote(Application u)
        {
            var v = u.ActiveCell;
            if (v == null || !CellComments.HasComment(v))
            {
                FormulaNoteHelper.ShowMessage(u, StringPool.GetString611(), MessageBoxIcon.Asterisk);
                return;
            }
            // Toggling is its own inverse, so the undo closure runs the same toggle again to
            // restore the state the cell had before.
            CellComments.ToggleCommentVisibility(v);
            fennoVan.AddIn.Commands.UndoCommand.QueueUndo(u, StringPool.GetString612(), () => CellComments.ToggleCommentVisibility(v));
        }
        public static void DeleteNote(Application u)
        {
            Range v = u.ActiveCell;
            if (v == null || !CellComments.HasComment(v))
            {
                FormulaNoteHelper.ShowMessage(u, StringPool.GetString611(), MessageBoxIcon.Asterisk);
                return;
            }
            // The deletion runs only on an explicit Yes, with No as the default. No undo is queued
            // for it.
            if (MessageBoxes.ShowMessage(new WindowHandleAdapter(u), StringPool.GetString613() + v.Address[false, false, XlReferenceStyle.xlA1, Type.Missing, Type.Missing] + StringPool.GetString211(), StringPool.GetString605(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                CellComments.DeleteComment(v);
            }
        }
        public static void SplitSelectionToSheet(Application u)
        {
            // The command needs both a worksheet and a Range selection. A chart sheet, or a shape
            // selected instead of cells, ends here.
            if (!(u.ActiveSheet is Worksheet v) || !(u.Selection is Range w))
            {
                FormulaNoteHelper.ShowMessage(u, StringPool.GetString614(), MessageBoxIcon.Asterisk);
                return;
            }
            // The sheet must contain at least one shape returned by GetToggleShapes before
            // anything is read from the selection.
            if (SheetHelpers.GetToggleShapes(v).Count == 0)
            {
                FormulaNoteHelper.ShowMessage(u, StringPool.GetString615(), MessageBoxIcon.Asterisk);
                return;
            }
            var x = SheetHelper.ReadColumns(w);
            // The confirmation shows the entry count and at most six titles. For example, with 9
            // entries it lists the first 6 titles and appends the extra text used when the count
            // is above 6. Button1 makes Yes the default.
            if (MessageBoxes.ShowMessage(new WindowHandleAdapter(u), string.Format(StringPool.GetString616(), x.Count, string.Join(StringPool.GetString313(), x.Take(6).Select(item => item.Caption()))) + (x.Count > 6 ? StringPool.GetString328() : StringPool.GetString18()) + StringPool.GetString617(), StringPool.GetString618(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
            {
                return;
            }
            var y = PromptSheetName(u, (Workbook)v.Parent);
            // A null name means the prompt was cancelled, so no sheet is created.
            if (y == null)
            {
                return;
            }
            var z = SheetHelper.CreateSheet(u, v, x, y);
            // The undo closure finds the new sheet again by name in the source sheet's workbook
            // and then reactivates the source sheet.
            fennoVan.AddIn.Commands.UndoCommand.QueueUndo(u, StringPool.GetString619() + z.Name() + StringPool.GetString447(), () =>
            {
                Workbook book = (Workbook)v.Parent;
                bool alerts = u.DisplayAlerts;
                // Alerts are switched off so the delete runs without Excel's confirmation prompt.
                // The finally block restores the user's previous setting even if the delete
                // throws.
                u.DisplayAlerts = false;
                try
                {
                    ((Worksheet)book.Worksheets[z.Name()]).Delete();
                    v.Activate();
                }
                finally
                {
                    u.DisplayAlerts = alerts;
                }
            });
            // The captions without a value are appended only when there is at least one.
            FormulaNoteHelper.ShowMessage(u, string.Format(StringPool.GetString620(), z.Name(), z.EntryCount(), z.NonZeroCount()) + (z.CaptionsWithoutValue().Count > 0 ? StringPool.GetString621() + string.Join(StringPool.GetString313(), z.CaptionsWithoutValue()) : StringPool.GetString18()), MessageBoxIcon.Asterisk);
        }
        private static string PromptSheetName(Application u, Workbook v)
        {
            var w = StringPool.GetString88();
            int x = 2;
            // Tries the default name first, then the numbered name with 2, 3 and so on until no
            // sheet has it. For example, if the default and the name ending in 2 both exist, the
            // suggestion is the name ending in 3.
            while (SheetHelper.HasSheet(v, w))
            {
                w = StringPool.GetString622() + x;
                x++;
            }
            // The validator returns null to accept a name, otherwise an error text. It rejects an
            // empty name, any name containing ":" or a character invalid in file names, and any
            // name already used in the workbook.
            return MessageBoxes.PromptText(new WindowHandleAdapter(u), StringPool.GetString88(), StringPool.GetString89(), w, name => name.Length == 0 ? StringPool.GetString625() : !name.Contains(":") && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 ? SheetHelper.HasSheet(v, name) ? StringPool.GetString677() : null : StringPool.GetString679());
        }
    }
}
