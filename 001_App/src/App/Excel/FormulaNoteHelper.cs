/*
 * Writes hidden notes on the formula cells of the selection, limited to its overlap with the used
 * range. A note whose text does not start with the add-in's marker counts as a user note, and the
 * user is asked once whether to overwrite such notes, with No as the default. When user notes are
 * kept, each target's add-in note text, or null, is captured before Apply so an undo step can
 * restore it. The status bar then shows the replaced and kept counts for six seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using App.Widgets;
using Microsoft.Office.Interop.Excel;
using fennoVan.AddIn.Commands;
using PtoProAddIn;
using PtoProAddIn.Analysis;

namespace App.Excel;

using Excel = Microsoft.Office.Interop.Excel;

internal static partial class FormulaNoteHelper
{
    const string TitleText = "ptoPRO+ — раскрыть формулу";
    const float CommentWidthLimit = 360f;
    const string FontName = "Aptos Narrow";
    const float FontSize = 8f;

    public static void ShowFormulaComments(Excel.Application app)
    {
        // Read-only-предпроверка до любых подтверждений.
        if (app.Selection is not Excel.Range sel)
        {
            ShowMessage(app, CellNotesRules.NoSelectionText(), MessageBoxIcon.Information);
            return;
        }

        // Empty when the selection has no overlap with the used range or contains no formulas.
        var targets = GetFormulaCells(sel);
        if (targets.Count == 0)
        {
            ShowMessage(app, CellNotesRules.NoFormulaCellText(), MessageBoxIcon.Information);
            return;
        }

        // Counted first so the prompt can show the number; for example, 3 cells with user notes
        // put 3 into the prompt format.
        int userNoteCount = targets.Count(HasUserNote);
        bool overwriteUser = false;
        if (userNoteCount > 0)
        {
            var answer = MessageBoxes.ShowMessage(new WindowHandleAdapter(app),
                string.Format(CellNotesRules.OverwriteUserNotesPromptFormat(), userNoteCount) + CellNotesRules.WarningProceedSuffix(), CellNotesRules.OverwriteUserNotesTitle(),
                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2,
                new[] { "Да, переписать", "Не переписывать" });
            // Any answer other than Yes keeps user notes.
            overwriteUser = answer == DialogResult.Yes;
        }

        // Снимок непользовательских комментариев для Undo (восстановление через Delete+Add).
        var snapshot = overwriteUser
            ? null
            : targets.Select(cell => (cell, HasUserNote(cell) ? null : cell.Comment?.Text()))
                     .ToList();

        // Apply writes the notes and reports how many it replaced and how many it kept.
        ProcessCounts counts = Apply(app, targets, overwriteUser);

        // No undo is queued when user notes were overwritten, since there is no snapshot, or when
        // nothing was replaced.
        if (snapshot != null && counts.ReplacedCount > 0)
        {
            UndoCommand.QueueUndo(app, CellNotesRules.UndoTitle(), () =>
            {
                foreach ((Excel.Range cell, string? noteText) in snapshot)
                {
                    // Cells that have a user note at undo time are skipped, including cells
                    // captured with null because they held a user note.
                    if (HasUserNote(cell))
                    {
                        continue;
                    }
                    // Null means there was no add-in note before, so the note Apply wrote is
                    // removed.
                    if (noteText == null)
                    {
                        cell.Comment?.Delete();
                    }
                    else
                    {
                        // AddStyledComment deletes the current note first, so the earlier text
                        // comes back hidden and in the fixed style.
                        AddStyledComment(cell, noteText);
                    }
                }
            });
        }

        StatusBarMessenger.ShowStatus(app,
            CellNotesRules.StatusShownSummary(counts.ReplacedCount, counts.KeptCount),
            6);
    }

    internal static List<Excel.Range> GetFormulaCells(Excel.Range selection)
    {
        var targets = new List<Excel.Range>();
        // A null intersection with the used range gives an empty list.
        var effectiveSelection = ExcelHelper.IntersectWithUsedRange(selection);
        if (effectiveSelection == null)
        {
            return targets;
        }

        // Each area is walked on its own, so a multi-area selection is fully covered.
        foreach (Excel.Range area in effectiveSelection.Areas)
        {
            foreach (Excel.Range cell in area.Cells)
            {
                // Only a boolean true counts; any other value is treated as no formula.
                if (cell.HasFormula is bool hasFormula && hasFormula)
                {
                    targets.Add(cell);
                }
            }
        }

        return targets;
    }

    /// <summary>Ячейка с комментарием, текст которого не начинается с маркера «ptoPRO+».</summary>
    private static bool HasUserNote(Excel.Range cell)
    {
        var comment = cell.Comment;
        // TrimStart allows leading whitespace before the marker; the ordinal comparison is
        // case-sensitive, so a marker in other casing counts as a user note.
        return comment != null && !ReadCommentText(comment).TrimStart().StartsWith("ptoPRO+", StringComparison.Ordinal);
    }

    private static string ReadCommentText(Excel.Comment comment)
    {
        // Null text becomes empty, which lacks the marker, so such a comment counts as a user
        // note.
        return comment.Text() ?? "";
    }

    /// <summary>Пишет комментарий с фиксированными параметрами шрифта и сразу делает его скрытым.</summary>
    private static void AddStyledComment(Excel.Range cell, string text)
    {
        if (cell.Comment != null)
        {
            cell.Comment.Delete();
        }

        var comment = cell.AddComment(text);
        var shape = comment.Shape;
        var charFont = shape.TextFrame.Characters().Font;
        charFont.Name = FontName;
        charFont.Size = FontSize;
        charFont.Bold = false;
        // AutoSize is switched on first so the shape takes the natural width of its text, which
        // the next check measures.
        shape.TextFrame.AutoSize = true;
        // При длинном тексте шейп ограничивается по ширине, а текст
        // переносится на несколько строк, держа ширину под 360 pt.
        if (shape.Width > CommentWidthLimit)
        {
            // AutoSize is turned off before the width is fixed; word wrap with shape-to-fit then
            // lets only the height follow the text.
            shape.TextFrame.AutoSize = false;
            shape.Width = CommentWidthLimit;
            shape.TextFrame2.WordWrap = Microsoft.Office.Core.MsoTriState.msoTrue;
            shape.TextFrame2.AutoSize =
                Microsoft.Office.Core.MsoAutoSize.msoAutoSizeShapeToFitText;
        }
        // Комментарий должен быть скрытым (Visible = false)
        comment.Visible = false;
    }

    /// <summary>
    /// Shared OK-only box with this command's title; RoomLabelCommand also uses it to report
    /// errors.
    /// </summary>
    internal static void ShowMessage(Excel.Application app, string message, MessageBoxIcon icon)
    {
        MessageBoxes.ShowMessage(
            new WindowHandleAdapter(app),
            message,
            TitleText,
            MessageBoxButtons.OK,
            icon,
            MessageBoxDefaultButton.Button1,
            Array.Empty<string>());
    }
}
