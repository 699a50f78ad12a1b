/*
 * Excel command that toggles the room mark on the cell reference string returned by
 * app[Type.Missing], after a licence check for the secondary plan. A successful toggle refreshes
 * the panel and registers an undo step that toggles the row's hidden state. Any exception is shown
 * in an error box, and the command is cancelled.
 */
using System;
using System.Windows.Forms;
using App.Excel;
using App.Widgets;
using ExcelDna.Integration;
using Microsoft.Office.Interop.Excel;
using Excel = Microsoft.Office.Interop.Excel;

namespace fennoVan.AddIn.Commands;

public static class RoomLabelCommand
{
    [ExcelCommand(Name = "ptoPRO_ToggleRoom")]
    public static void ToggleRoomLabel()
    {
        var app = (Excel.Application)ExcelDnaUtil.Application;
        try
        {
            // Both conditions must hold, a string reference and an active worksheet; otherwise the
            // command ends with no licence prompt.
            if (app[Type.Missing] is not string cellRef ||
                app.ActiveSheet is not Excel.Worksheet sheet)
            {
                return;
            }

            if (!LicenseGate.EnsureLicensed(app, LicenseGate.SecondaryPlanId))
            {
                return;
            }

            ApplyRoomLabel(app, sheet, cellRef);
        }
        catch (Exception error)
        {
            FormulaNoteHelper.ShowMessage(
                app,
                $"Что-то пошло не так. Команда отменена.\n{error.Message}",
                MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Пометка помещения как одна undo-операция: после пометки обновляется панель,
    /// а отмена переключает скрытие помеченной строки.
    /// </summary>
    internal static void ApplyRoomLabel(Excel.Application app, Excel.Worksheet sheet,
        string cellRef)
    {
        // Null means nothing was toggled, so the panel is not refreshed and no undo entry is
        // added.
        var result = SheetHelpers.TogglePicked(sheet, cellRef);
        if (result == null)
        {
            return;
        }

        PanelController.RefreshIfVisible();
        // The undo closure captures this sheet and result, so it acts on them even if another
        // sheet is active later.
        UndoCommand.QueueUndo(app, "ptoPRO+ — пометка помещения",
            () => SheetHelpers.ToggleRowHidden(sheet, result));
    }
}
