/*
 * The formula-note command's other half: Apply writes one note per target cell with the cell's
 * formula expanded by 002's FormulaFormatter, which reads Excel through the adapters below (a
 * cell, its sheet, the sheet's workbook and a range of cells over the interop objects).
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Citations;

namespace App.Excel;

using Excel = Microsoft.Office.Interop.Excel;

internal static partial class FormulaNoteHelper
{
    /// <summary>
    /// A cell with a user note is kept unless overwriteUser; every other target gets a new note
    /// headed by the title, so HasUserNote later counts it as the add-in's own.
    /// </summary>
    internal static ProcessCounts Apply(Excel.Application app, List<Excel.Range> targets, bool overwriteUser)
    {
        var formatter = new FormulaFormatter();
        int replaced = 0;
        int kept = 0;
        foreach (Excel.Range cell in targets)
        {
            if (!overwriteUser && HasUserNote(cell))
            {
                kept++;
                continue;
            }
            AddStyledComment(cell, TitleText + "\n" + formatter.Format(new ExcelFormulaCell(cell)));
            replaced++;
        }
        return new ProcessCounts(replaced, kept);
    }
}

internal sealed class ExcelFormulaCell : FormulaCell
{
    private readonly Excel.Range cell;

    public ExcelFormulaCell(Excel.Range cell)
    {
        this.cell = cell;
    }

    public override Sheet GetSheet() => new ExcelFormulaSheet(cell.Worksheet);

    // The relative address, the same whichever form ($A$1 or A1) a formula used to reach the cell.
    public override string GetAddress() => (string)cell.Address[false, false, Excel.XlReferenceStyle.xlA1];

    public override bool HasFormula() => cell.HasFormula is bool hasFormula && hasFormula;

    public override string GetFormula() => cell.Formula as string;

    public override CellValue GetValue() => ExcelFormulaSheet.ToValue(cell.Value2);
}

internal sealed class ExcelFormulaSheet : Sheet
{
    private readonly Excel.Worksheet sheet;

    public ExcelFormulaSheet(Excel.Worksheet sheet)
    {
        this.sheet = sheet;
    }

    public override string GetName() => sheet.Name;

    public override CellRange GetRange(string address)
    {
        // An address or name that does not resolve on this sheet throws COMException.
        try { return new ExcelFormulaRange(sheet.Range[address]); }
        catch (COMException) { return null; }
    }

    public override Book GetBook() => new ExcelFormulaBook((Excel.Workbook)sheet.Parent);

    public override CellValue Evaluate(string formula) => ToValue(sheet.Evaluate(formula));

    /// <summary>Value2 gives doubles, strings, booleans, Int32 error codes or null when empty.</summary>
    internal static CellValue ToValue(object value)
    {
        switch (value)
        {
            case null: return CellValue.Empty;
            case double number: return CellValue.FromNumber(number);
            case string text: return CellValue.FromText(text);
            case bool flag: return CellValue.FromBool(flag);
            case int code: return CellValue.FromError(ExcelHelper.ErrorCodeText(code));
            default: return CellValue.FromError();
        }
    }
}

internal sealed class ExcelFormulaBook : Book
{
    private readonly Excel.Workbook book;

    public ExcelFormulaBook(Excel.Workbook book)
    {
        this.book = book;
    }

    public override Sheet GetSheet(string name)
    {
        foreach (Excel.Worksheet sheet in book.Worksheets)
            if (string.Equals(sheet.Name, name, StringComparison.OrdinalIgnoreCase))
                return new ExcelFormulaSheet(sheet);
        return null;
    }
}

internal sealed class ExcelFormulaRange : CellRange
{
    private readonly Excel.Range range;

    public ExcelFormulaRange(Excel.Range range)
    {
        this.range = range;
    }

    public override int GetCount() => range.Count;

    public override IEnumerable<FormulaCell> GetCells()
    {
        foreach (Excel.Range cell in range.Cells)
            yield return new ExcelFormulaCell(cell);
    }
}
