/*
 * The other half of ExcelReportHelper: the act template's settings and the act entries as the
 * export reads them. The settings (a Citations.Worksheet: a value per placeholder key, and for a
 * value picked from a cell that cell's reference) live in two hidden defined names written by
 * SetDefinedName, each a list of key=value pairs with both sides percent-escaped. The entries are
 * the rows of the act sheet below its two-row header, one Citations.Report per row.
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
    public const string SettingsName = "fennoVan_AosrSettings";

    public const string SettingsLinksName = "fennoVan_AosrLinks";

    /// <summary>
    /// Register columns as the entries reader maps them: the report's fields in their declared
    /// order, the three dates in the date-formatted columns 11 to 13, the attachments (one path a
    /// line) last. Column 1, the running number, is the report's revision.
    /// </summary>
    private static readonly Action<Report, string>[] RegisterTextColumns =
        {
            null, (r, v) => r.SetTitle(v), (r, v) => r.SetAuthor(v), (r, v) => r.SetReviewer(v),
            (r, v) => r.SetInspector(v), (r, v) => r.SetLocation(v), (r, v) => r.SetProject(v),
            (r, v) => r.SetContractor(v), (r, v) => r.SetContract(v), (r, v) => r.SetCustomer(v),
            null, null, null, (r, v) => r.SetSupervisor(v), (r, v) => r.SetAddress(v), (r, v) => r.SetSection(v),
            (r, v) => r.SetItems(v.Split('\n').Select(p => p.Trim()).Where(p => p.Length > 0).ToList()),
        };

    /// <summary>The template settings stored in the workbook; an empty set when none are stored.</summary>
    public static Worksheet ReadSettings(Excel.Workbook workbook)
    {
        var settings = new Worksheet();
        foreach (var pair in ReadPairs(workbook, SettingsName))
            settings.Cells[pair.Key] = pair.Value;
        foreach (var pair in ReadPairs(workbook, SettingsLinksName))
            settings.Metadata[pair.Key] = pair.Value;
        return settings;
    }

    public static void SaveSettings(Excel.Workbook workbook, Worksheet settings)
    {
        SetDefinedName(workbook, SettingsName, JoinPairs(settings.Cells));
        SetDefinedName(workbook, SettingsLinksName, JoinPairs(settings.Metadata));
    }

    private static string JoinPairs(Dictionary<string, string> values)
    {
        return string.Join("&", values.Select(pair => Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value)));
    }

    private static IEnumerable<KeyValuePair<string, string>> ReadPairs(Excel.Workbook workbook, string name)
    {
        return (ReadDefinedNameTarget(workbook, name) ?? StringPool.GetString18())
            .Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(part => part.Split('='))
            .Select(parts => new KeyValuePair<string, string>(Uri.UnescapeDataString(parts[0]), Uri.UnescapeDataString(parts.ElementAtOrDefault(1) ?? StringPool.GetString18())));
    }

    /// <summary>The act entries in row order.</summary>
    public static IReadOnlyList<Report> ReadEntries(Excel.Workbook workbook)
    {
        return ReadEntryRows(workbook).Select(entry => entry.Report).ToList();
    }

    /// <summary>
    /// Each non-blank row of the act sheet below the header with its row number, which is the id
    /// the document page gives an entry; no act sheet gives none. A field linked to a cell keeps that
    /// cell's reference among the report's named fields, under the field's name.
    /// </summary>
    public static List<(int Row, Report Report)> ReadEntryRows(Excel.Workbook workbook)
    {
        var entries = new List<(int, Report)>();
        Excel.Worksheet? sheet = GetSheet(workbook, StringPool.GetString635());
        if (sheet is null)
            return entries;
        int last = new[] { 1, 2, 3 }.Max(column => LastUsedRow(sheet, column));
        for (int row = RegisterBodyFirstRow; row <= last; row++)
        {
            var cells = Enumerable.Range(1, RegisterColumnCount).Select(column => (Excel.Range)sheet.Cells[row, column]).ToList();
            if (cells.All(cell => GetCellText(cell).Length == 0))
                continue;
            var report = new Report();
            report.SetRevision(int.TryParse(GetCellText(cells[0]), NumberStyles.Integer, CultureInfo.CurrentCulture, out int number) ? number : 0);
            for (int column = 1; column < RegisterColumnCount; column++)
                RegisterTextColumns[column]?.Invoke(report, GetCellText(cells[column]));
            report.SetStartDate(ReadDate(cells[10]));
            report.SetEndDate(ReadDate(cells[11]));
            report.SetDueDate(ReadDate(cells[12]));
            foreach (var (name, column) in GetEntryLinks())
            {
                string reference = ExtractExternalReference(cells[column - 1].Formula);
                if (reference.Length > 0)
                    report.GetFields()[name] = reference;
            }
            entries.Add((row, report));
        }
        return entries;
    }

    /// <summary>A date cell holds a serial number; a typed one is read as day.month.year.</summary>
    private static DateTime? ReadDate(Excel.Range cell)
    {
        return cell.Value2 is double serial ? DateTime.FromOADate(serial) : CitationFormatter.ParseDate(GetCellText(cell));
    }
}
