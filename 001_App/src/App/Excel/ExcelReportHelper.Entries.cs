/*
 * The act entries as the document page changes them: an entry written into its row of the act
 * sheet (the sheet and its header bands made on first use), rows deleted or moved, and what the act
 * form lays out from the register: the columns' titles, the header bands, and the fields that can be
 * linked to a cell. A linked field stays in its cell as a formula pointing at the picked cell, so the
 * row shows that cell's value; ReadEntryRows hands the reference back in the report's named fields.
 */
namespace App.Excel;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using App.Text;
using Citations;
using Excel = Microsoft.Office.Interop.Excel;

internal static partial class ExcelReportHelper
{
    /// <summary>
    /// The fields that can be linked to a cell, by name, with their register columns: the document
    /// fields, then the act form's source and preset fields.
    /// </summary>
    internal static IEnumerable<(string Name, int Row)> GetEntryLinks()
    {
        return DocumentFieldNames.Concat(new[] { (Views.MainForm.Page3FileNameKey, 4), (Views.MainForm.Page4FileNameKey, 5) });
    }

    internal static string GetColumnTitle(int column)
    {
        return RegisterColumnDefinitions[column - 1].Title;
    }

    internal static IReadOnlyList<(int First, int Last, string Title)> GetRegisterBands()
    {
        return RegisterBands;
    }

    /// <summary>
    /// Writes the entry into its row, or below the last entry for row 0, and returns the row; a linked
    /// field goes in as a formula on its cell.
    /// </summary>
    public static int WriteEntry(Excel.Workbook workbook, int row, Report entry)
    {
        if (GetSheet(workbook, StringPool.GetString635()) is null)
            ActivateSheet(workbook, StringPool.GetString635());
        Excel.Worksheet sheet = GetSheet(workbook, StringPool.GetString635())!;
        if (row < RegisterBodyFirstRow)
            row = Math.Max(LastUsedRow(sheet, 1), LastUsedRow(sheet, 3)) + 1;
        object[] values = GetColumnValues(entry);
        for (int column = 1; column <= RegisterColumnCount; column++)
        {
            string? link = GetEntryLinks().Where(field => field.Row == column && entry.GetFields().ContainsKey(field.Name))
                .Select(field => entry.GetFields()[field.Name]).FirstOrDefault();
            ((Excel.Range)sheet.Cells[row, column]).Value2 = link != null ? StringPool.GetString22() + link
                : values[column - 1] is string text ? EscapeLeadingMarker(text) : values[column - 1];
        }
        return row;
    }

    /// <summary>
    /// What each register column holds for the entry: its number (empty for none), the texts, the dates
    /// as serial numbers, the attachments one a line.
    /// </summary>
    internal static object[] GetColumnValues(Report entry)
    {
        return new object[]
            {
                entry.GetRevision() > 0 ? entry.GetRevision() : (object)StringPool.GetString18(), entry.GetTitle(), entry.GetAuthor(),
                entry.GetReviewer(), entry.GetInspector(), entry.GetLocation(), entry.GetProject(), entry.GetContractor(),
                entry.GetContract(), entry.GetCustomer(), ToOADateOrEmpty(entry.GetStartDate()), ToOADateOrEmpty(entry.GetEndDate()),
                ToOADateOrEmpty(entry.GetDueDate()), entry.GetSupervisor(), entry.GetAddress(), entry.GetSection(),
                string.Join(StringPool.GetString218(), entry.GetItems()),
            };
    }

    /// <summary>Sets the entry's value of a register column from its text, as ReadEntryRows reads the column.</summary>
    internal static void SetColumnText(Report entry, int column, string text)
    {
        switch (column)
        {
            case 1:
                entry.SetRevision(int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out int number) ? number : 0);
                break;
            case 11:
                entry.SetStartDate(CitationFormatter.ParseDate(text));
                break;
            case 12:
                entry.SetEndDate(CitationFormatter.ParseDate(text));
                break;
            case 13:
                entry.SetDueDate(CitationFormatter.ParseDate(text));
                break;
            default:
                RegisterTextColumns[column - 1](entry, text);
                break;
        }
    }

    /// <summary>Deletes the entries' rows from the bottom up, so each row number still holds; header rows stay.</summary>
    public static void DeleteEntries(Excel.Workbook workbook, IEnumerable<int> rows)
    {
        Excel.Worksheet? sheet = GetSheet(workbook, StringPool.GetString635());
        if (sheet is null)
            return;
        foreach (int row in rows.Where(row => row >= RegisterBodyFirstRow).Distinct().OrderByDescending(row => row))
            ((Excel.Range)sheet.Rows[row]).Delete(Excel.XlDeleteShiftDirection.xlShiftUp);
    }

    /// <summary>
    /// Moves the entry in row before the entry in beforeRow, or below the last one for null, and files it
    /// under group: its group column takes the group's name unless it already reads so.
    /// </summary>
    public static void MoveEntry(Excel.Workbook workbook, int row, int? beforeRow, string group)
    {
        Excel.Worksheet? sheet = GetSheet(workbook, StringPool.GetString635());
        if (sheet is null || row < RegisterBodyFirstRow)
            return;
        int target = beforeRow ?? Math.Max(LastUsedRow(sheet, 1), LastUsedRow(sheet, 3)) + 1;
        ShiftEntryRow(workbook, row, beforeRow);
        // ShiftEntryRow leaves a row dropped on itself or just below where it is; one moved down lands
        // above its target, because its old row is gone.
        int moved = target == row || target == row + 1 ? row : target < row ? target : target - 1;
        Excel.Range groupCell = (Excel.Range)sheet.Cells[moved, 3];
        if (!string.Equals(GetCellText(groupCell), group.Trim(), StringComparison.OrdinalIgnoreCase))
            groupCell.Value2 = EscapeLeadingMarker(group);
    }
}
