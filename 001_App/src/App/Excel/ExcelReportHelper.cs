/*
 * Provides the shared workbook helpers for the hidden-works certificate sheets: it builds document
 * folder paths, reads and writes cell references and hidden defined names, moves entry rows on the
 * act sheet, and lays out the styled header tables. ShiftEntryRow and ActivateSheet both work on
 * the act sheet. ActivateSheet creates that sheet through GetOrCreateSheet when it is missing, and
 * ConfigureActSheet builds its header from the register column and band tables via
 * ApplyTableLayout. ReadDefinedNameTarget and SetDefinedName form a pair: the setter reads first
 * and rewrites the name only when the stored target differs.
 */
namespace App.Excel;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using App.Text;
using Excel = Microsoft.Office.Interop.Excel;

/// <summary>
/// Константы листов и папок АОСР и помощники книги: пути к папкам, ссылки на ячейки, именованные ссылки,
/// построение таблиц листов реестра и бланка.
/// </summary>
internal static partial class ExcelReportHelper
{
    /// <summary>Имя листа объекта АОСР.</summary>
    public const string ObjectCaption = "Объект АОСР";

    /// <summary>Имя листа реестра АОСР.</summary>
    public const string RegistryCaption = "Реестр АОСР";

    /// <summary>Имя листа документа АОСР.</summary>
    public const string AosrCaption = "АОСР";

    /// <summary>Папка документов.</summary>
    public const string DocumentsFolderName = "Документы";

    /// <summary>Папка схем.</summary>
    public const string SchemesFolderName = "Схемы";

    /// <summary>Папка актов.</summary>
    public const string ActsFolderName = "Акты";

    /// <summary>Имя файла шаблона бланка АОСР.</summary>
    public const string BlankFileName = "Бланк_АОСР.docx";

    // Первая строка данных под двухстрочной шапкой
    private const int RegisterBodyFirstRow = 3;

    private const int RegisterColumnCount = 17;

    /// <summary>
    /// Column that ConfigureActSheet gives its own number format; columns 11 to 13 share another
    /// format.
    /// </summary>
    private const int RegisterFormatColumn = 4;

    /// <summary>
    /// First column of the 11..13 group formatted together by ConfigureActSheet; the same columns
    /// form one header band in RegisterBands.
    /// </summary>
    private const int RegisterFormatBandFirstColumn = 11;

    public const string BlankWindowName = "fennoVan_AosrBlankWindow";

    public const string ActWindowName = "fennoVan_AosrActWindow";

    // Колонки реестра: подпись и ширина в символах
    private static readonly (string Title, double Width)[] RegisterColumnDefinitions =
        {
            (StringPool.GetString645(), 9),
            (StringPool.GetString646(), 13),
            (StringPool.GetString647(), 44),
            (StringPool.GetString648(), 10),
            (StringPool.GetString649(), 8),
            (StringPool.GetString650(), 26),
            (StringPool.GetString651(), 40),
            (StringPool.GetString652(), 30),
            (StringPool.GetString653(), 28),
            (StringPool.GetString654(), 30),
            (StringPool.GetString655(), 11),
            (StringPool.GetString656(), 11),
            (StringPool.GetString657(), 13),
            (StringPool.GetString658(), 15),
            (StringPool.GetString659(), 22),
            (StringPool.GetString660(), 44),
            (StringPool.GetString661(), 26),
        };

    // Группы шапки реестра: первая и последняя колонка объединения и подпись
    private static readonly (int First, int Last, string Title)[] RegisterBands =
        {
            (2, 2, StringPool.GetString646()),
            (3, 6, StringPool.GetString662()),
            (7, 8, StringPool.GetString663()),
            (9, 10, StringPool.GetString664()),
            (11, 13, StringPool.GetString665()),
            (14, 17, StringPool.GetString666()),
        };

    // Именованные ссылки документа АОСР: имя и строка поля
    private static readonly (string Name, int Row)[] DocumentFieldNames =
        {
            (StringPool.GetString637(), 1),
            (StringPool.GetString667(), 2),
            (StringPool.GetString120(), 3),
            (StringPool.GetString668(), 6),
            (StringPool.GetString669(), 7),
            (StringPool.GetString670(), 8),
            (StringPool.GetString671(), 9),
            (StringPool.GetString672(), 10),
            (StringPool.GetString673(), 11),
            (StringPool.GetString674(), 12),
            (StringPool.GetString675(), 13),
            (StringPool.GetString676(), 15),
        };

    /// <summary>Путь к файлу рядом с книгой; null, если книга не сохранена на диск.</summary>
    public static string? GetBlankFilePath(Excel.Workbook workbook)
    {
        // Excel reports an empty Path for a workbook that was never saved, and the zero-length
        // check below turns that into null instead of a path relative to the current directory.
        string workbookFolder = workbook.Path ?? StringPool.GetString18();
        return workbookFolder.Length == 0 ? null : Path.Combine(workbookFolder, StringPool.GetString366());
    }

    /// <summary>Путь к файлу внутри <paramref name="rootPath"/>; null при выходе за пределы корневой
    /// папки или некорректном пути.</summary>
    public static string? ResolvePathWithin(string rootPath, string relativePath)
    {
        try
        {
            // Blank and rooted inputs are refused before any combining, because Path.Combine would
            // let a rooted relative path replace the root entirely.
            if (relativePath.Trim().Length == 0 || Path.IsPathRooted(relativePath))
                return null;
            // The root gets exactly one trailing separator, so a sibling such as C:\work2 cannot
            // pass the prefix test for root C:\work.
            string rootPrefix = Path.GetFullPath(rootPath).TrimEnd(Path.DirectorySeparatorChar)
                + Path.DirectorySeparatorChar;
            // GetFullPath collapses ".." segments; for example, root C:\work with relative "..\x"
            // resolves to C:\x, which fails the prefix test and yields null.
            string fullPath = Path.GetFullPath(Path.Combine(rootPrefix, relativePath));
            return fullPath.StartsWith(rootPrefix, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
        }
        catch (Exception exception) when (exception is ArgumentException
            or NotSupportedException or PathTooLongException)
        {
            // Malformed characters, unsupported formats and over-long paths all count as an
            // invalid path rather than an error.
            return null;
        }
    }

    /// <summary>Ссылка на первую ячейку диапазона вместе с именем листа; кавычки в имени листа удваиваются.</summary>
    public static string GetCellReference(Excel.Range cell)
    {
        // Only the top-left cell is referenced, even when a multi-cell range is passed.
        Excel.Range firstCell = (Excel.Range)cell.Cells[1, 1];
        // The sheet name is wrapped in pooled delimiters, with the enclosing mark doubled inside
        // the name, and an absolute A1 address is appended; ReadReferencedCell undoes the same
        // doubling.
        return StringPool.GetString19()
            + firstCell.Worksheet.Name.Replace(StringPool.GetString19(), StringPool.GetString20())
            + StringPool.GetString21()
            + firstCell.Address[true, true, Excel.XlReferenceStyle.xlA1];
    }

    /// <summary>Текст ячейки по ссылке с именем листа; null, если ссылка некорректна или лист отсутствует.</summary>
    public static string? ReadReferencedCell(Excel.Workbook workbook, string reference)
    {
        try
        {
            // Group 1 of the pooled pattern carries the sheet name and group 2 the cell address;
            // any other shape returns null.
            Match match = Regex.Match(reference, StringPool.GetString640());
            if (!match.Success)
                return null;

            // A missing sheet or an invalid address makes the COM indexer throw, and the catch
            // below turns that into null.
            Excel.Worksheet worksheet = (Excel.Worksheet)workbook.Worksheets[
                match.Groups[1].Value.Replace(StringPool.GetString20(), StringPool.GetString19())];
            return GetCellText((Excel.Range)worksheet.Range[match.Groups[2].Value]);
        }
        catch (COMException)
        {
            return null;
        }
    }

    /// <summary>Текст первой ячейки диапазона; ошибка или пустая ячейка — пустая строка.</summary>
    public static string GetCellText(Excel.Range range)
    {
        // Value2 gives raw doubles for numbers and dates, and Int32 codes for error cells, so each
        // case can be handled by type.
        object? value = ((Excel.Range)range.Cells[1, 1]).Value2;
        // Numbers are formatted with a pooled format in the current culture, error codes and empty
        // cells become the pooled fallback string, and any other value is converted and trimmed.
        return value switch
        {
            double number => number.ToString(StringPool.GetString636(), CultureInfo.CurrentCulture),
            int => StringPool.GetString18(),
            null => StringPool.GetString18(),
            _ => Convert.ToString(value, CultureInfo.CurrentCulture)?.Trim() ?? StringPool.GetString18(),
        };
    }

    private static string EscapeLeadingMarker(string text)
    {
        return text.StartsWith(StringPool.GetString22(), StringComparison.Ordinal)
            ? StringPool.GetString19() + text
            : text;
    }

    /// <summary>Внешняя ссылка из формулы ячейки; пустая строка, если формула не ссылка.</summary>
    private static string ExtractExternalReference(object? formula)
    {
        string formulaText = formula as string ?? StringPool.GetString18();
        return Regex.IsMatch(formulaText, StringPool.GetString642())
            ? formulaText.Substring(1)
            : StringPool.GetString18();
    }

    /// <summary>Переносит строку <paramref name="rowNumber"/> на позицию <paramref name="targetRow"/>
    /// или в конец заполненных строк.</summary>
    public static void ShiftEntryRow(Excel.Workbook workbook, int rowNumber, int? targetRow)
    {
        // Rows above RegisterBodyFirstRow belong to the two-row header and are never moved.
        Excel.Worksheet? sheet = GetSheet(workbook, StringPool.GetString635());
        if (sheet is null || rowNumber < RegisterBodyFirstRow)
            return;

        // With no target, the row goes one below the deeper of the last filled cells in columns 1
        // and 3; for example, if those are rows 12 and 14, the target is 15.
        int freshNumber = targetRow
            ?? Math.Max(LastUsedRow(sheet, 1), LastUsedRow(sheet, 3)) + 1;
        // Inserting at the row itself or directly below it and then deleting the source would
        // leave the entry where it already is, so both cases return early.
        if (freshNumber == rowNumber || freshNumber == rowNumber + 1)
            return;

        ((Excel.Range)sheet.Rows[freshNumber]).Insert(Excel.XlInsertShiftDirection.xlShiftDown);
        // Inserting above the source pushes the source down by one. For example, moving row 5 to
        // target 3 inserts at 3, copies row 6 to 3 and deletes 6. Moving row 5 to target 10 copies
        // 5 to 10, and the delete shifts the entry up to row 9.
        int sourceAfterInsert = freshNumber < rowNumber ? rowNumber + 1 : rowNumber;
        ((Excel.Range)sheet.Rows[sourceAfterInsert]).Copy((Excel.Range)sheet.Rows[freshNumber]);
        ((Excel.Range)sheet.Rows[sourceAfterInsert]).Delete(Excel.XlDeleteShiftDirection.xlShiftUp);
    }

    /// <summary>Значение именованной ссылки книги; null, если ссылки нет или формат не распознан.</summary>
    public static string? ReadDefinedNameTarget(Excel.Workbook workbook, string fieldName)
    {
        try
        {
            // Names.Item throws COMException for an unknown name. A RefersTo that is not a string
            // is matched as the pooled fallback text, and group 1 of the pooled pattern is
            // returned as the target.
            Match match = Regex.Match(workbook.Names.Item(fieldName).RefersTo as string ?? StringPool.GetString18(),
                StringPool.GetString643());
            return match.Success ? match.Groups[1].Value : null;
        }
        catch (COMException)
        {
            return null;
        }
    }

    /// <summary>Записывает скрытую именованную ссылку; совпадение с текущим значением ничего не меняет.</summary>
    public static void SetDefinedName(Excel.Workbook workbook, string fieldName, string value)
    {
        // Skipping an unchanged value avoids a delete and re-add on every write.
        if (ReadDefinedNameTarget(workbook, fieldName) == value)
            return;
        try
        {
            // The old name is removed first so that Add below always creates a fresh definition.
            workbook.Names.Item(fieldName).Delete();
        }
        catch (COMException)
        {
            // отсутствующее имя создаётся добавлением ниже
        }

        // Every occurrence of one pooled string is stripped from the value before that string is
        // appended once at the end after a pooled prefix; the name is then hidden from the Name
        // Manager.
        workbook.Names.Add(fieldName,
            StringPool.GetString644() + value.Replace(StringPool.GetString352(), StringPool.GetString18())
            + StringPool.GetString352(), false).Visible = false;
    }

    /// <summary>Делает лист активным; отсутствующий лист заменяется листом актов, который создаётся при нужде.</summary>
    public static void ActivateSheet(Excel.Workbook workbook, string sheetName)
    {
        // Asking for the act sheet by name always goes through creation, and any other missing
        // name falls back to the act sheet instead of failing.
        Excel.Worksheet target = sheetName == StringPool.GetString635()
            ? GetOrCreateActSheet(workbook)
            : GetSheet(workbook, sheetName) ?? GetOrCreateActSheet(workbook);
        // Activating here overrides GetOrCreateSheet restoring the previously active sheet, so the
        // target ends up active.
        target.Activate();
    }

    private static Excel.Worksheet GetOrCreateActSheet(Excel.Workbook workbook)
    {
        return GetOrCreateSheet(workbook, StringPool.GetString635(), ConfigureActSheet);
    }

    /// <summary>Строит шапку таблицы: подписи и ширины колонок, объединённые группы, оформление,
    /// закрепление двух верхних строк.</summary>
    private static void ApplyTableLayout(Excel.Worksheet worksheet,
        IReadOnlyList<(string Title, double Width)> columns,
        IReadOnlyList<(int First, int Last, string Title)> bands)
    {
        // Titles go into row 2 and widths are set per column; row 1 holds the merged band captions
        // and the title cell.
        int columnCount = columns.Count;
        for (int index = 0; index < columnCount; index++)
        {
            ((Excel.Range)worksheet.Cells[2, index + 1]).Value2 = columns[index].Title;
            ((Excel.Range)worksheet.Columns[index + 1]).ColumnWidth = columns[index].Width;
        }

        ((Excel.Range)worksheet.Rows[1]).RowHeight = 26;
        ((Excel.Range)worksheet.Rows[2]).RowHeight = 40;

        // Cell A1 gets its own caption and fill; every band starts at column 2 or later, so A1 is
        // never merged.
        Excel.Range titleCell = (Excel.Range)worksheet.Cells[1, 1];
        titleCell.Value2 = StringPool.GetString86();
        titleCell.Interior.Color = SheetStyler.DeepGreen;
        SheetStyler.SetFont(titleCell, StringPool.GetString540(), 11, SheetStyler.LightMint);
        titleCell.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
        titleCell.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter;

        foreach (var (firstColumn, lastColumn, title) in bands)
        {
            // Each band merges row 1 from its first to its last column; a band such as (2, 2)
            // spans a single cell.
            Excel.Range band = (Excel.Range)worksheet.Range[worksheet.Cells[1, firstColumn],
                worksheet.Cells[1, lastColumn]];
            band.Merge();
            band.Value2 = title;
            SheetStyler.StyleHeader(band);
        }

        Excel.Range headerRange = (Excel.Range)worksheet.Range[
            worksheet.Cells[2, 1], worksheet.Cells[2, columnCount]];
        headerRange.Interior.Color = SheetStyler.PaleMint;
        SheetStyler.SetFont(headerRange, StringPool.GetString541(), 8.5, SheetStyler.HeaderGreen);
        headerRange.WrapText = true;
        headerRange.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
        headerRange.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter;
        // Inside vertical borders are requested only when the header has more than one column,
        // because a single-column range has no inner edges.
        SheetStyler.SetBorder(headerRange, Excel.XlBordersIndex.xlInsideVertical,
            SheetStyler.WhiteColor, Excel.XlBorderWeight.xlThin, columnCount > 1);
        SheetStyler.SetBorder(headerRange, Excel.XlBordersIndex.xlEdgeBottom,
            SheetStyler.MidGreen, Excel.XlBorderWeight.xlMedium, true);

        // The first header cell is re-fonted after the whole row, giving it a different font and
        // size from the other column captions.
        SheetStyler.SetFont((Excel.Range)worksheet.Cells[2, 1], StringPool.GetString540(), 9,
            SheetStyler.HeaderGreen);
        // Body styling covers every row from RegisterBodyFirstRow down to the last row of the
        // sheet, so rows added later already wrap text and use the body font.
        Excel.Range dataRange = (Excel.Range)worksheet.Range[worksheet.Cells[RegisterBodyFirstRow, 1],
            worksheet.Cells[worksheet.Rows.Count, columnCount]];
        dataRange.WrapText = true;
        dataRange.VerticalAlignment = Excel.XlVAlign.xlVAlignTop;
        SheetStyler.SetFont(dataRange, StringPool.GetString541(), 9.5, SheetStyler.DarkTextColor);
        worksheet.Tab.Color = SheetStyler.AccentGreen;

        // Активация до настройки окна: без неё активное окно книги недоступно
        try
        {
            // ActiveWindow only reflects this sheet once it is active.
            worksheet.Activate();
            Excel.Window window = worksheet.Application.ActiveWindow;
            window.DisplayGridlines = false;
            // Existing panes are cleared and the view is scrolled to A1 first, so the split lands
            // exactly after column 1 and row 2, not relative to the current scroll.
            window.FreezePanes = false;
            window.ScrollRow = 1;
            window.ScrollColumn = 1;
            window.SplitColumn = 1;
            window.SplitRow = 2;
            window.FreezePanes = true;
            window.ScrollColumn = 1;
            window.ScrollRow = 1;
            ((Excel.Range)worksheet.Cells[RegisterBodyFirstRow, 1]).Select();
        }
        catch (COMException)
        {
            // Без активного окна таблица остаётся построенной без закрепления строк
        }
    }

    /// <summary>Оформление тела таблицы: белый фон, перенос текста и тонкая сетка.</summary>
    private static void ApplyBodyStyle(Excel.Range range)
    {
        // Applies a white fill, top alignment and a thin light grid to an existing body range.
        range.Interior.Color = SheetStyler.WhiteColor;
        range.WrapText = true;
        range.VerticalAlignment = Excel.XlVAlign.xlVAlignTop;
        SheetStyler.SetFont(range, StringPool.GetString541(), 9.5, SheetStyler.DarkTextColor);
        SheetStyler.SetBorder(range, Excel.XlBordersIndex.xlInsideHorizontal,
            SheetStyler.LightGrayGreen, Excel.XlBorderWeight.xlThin, range.Rows.Count > 1);
        SheetStyler.SetBorder(range, Excel.XlBordersIndex.xlInsideVertical,
            SheetStyler.PaleGrayGreen, Excel.XlBorderWeight.xlThin, range.Columns.Count > 1);
        SheetStyler.SetBorder(range, Excel.XlBordersIndex.xlEdgeBottom,
            SheetStyler.LightGrayGreen, Excel.XlBorderWeight.xlThin, true);
    }

    /// <summary>
    /// Returns the existing sheet untouched, so configure runs only once, at creation.
    /// </summary>
    private static Excel.Worksheet GetOrCreateSheet(Excel.Workbook workbook, string sheetName,
        Action<Excel.Worksheet> configure)
    {
        Excel.Worksheet? existing = GetSheet(workbook, sheetName);
        if (existing is not null)
            return existing;

        // This is null when a chart sheet is active; in that case nothing is restored afterwards.
        Excel.Worksheet? previousActive = workbook.ActiveSheet as Excel.Worksheet;
        Excel.Worksheet last = (Excel.Worksheet)workbook.Worksheets[workbook.Worksheets.Count];
        // The new sheet is appended after the last worksheet and becomes active, which
        // ApplyTableLayout relies on when it activates the sheet to set up the window.
        Excel.Worksheet created = (Excel.Worksheet)workbook.Worksheets.Add(After: last);
        created.Name = sheetName;
        configure(created);
        // The user's previous sheet is reactivated, so creating a sheet does not move the user
        // away from the sheet they were on.
        previousActive?.Activate();
        return created;
    }

    private static Excel.Worksheet? GetSheet(Excel.Workbook workbook, string sheetName)
    {
        try
        {
            // The worksheet indexer throws COMException for an unknown name, and that is reported
            // as null.
            return (Excel.Worksheet)workbook.Worksheets[sheetName];
        }
        catch (COMException)
        {
            return null;
        }
    }

    // Последняя занятая строка колонки
    private static int LastUsedRow(Excel.Worksheet worksheet, int column)
    {
        // The search starts at the bottom cell of the column and moves up. A column with no data
        // returns 1, which places a default target at row 2; that lies in the header zone, so
        // ShiftEntryRow inserts there.
        return ((Excel.Range)worksheet.Cells[worksheet.Rows.Count, column])
            .get_End(Excel.XlDirection.xlUp).Row;
    }

    /// <summary>Дата в формате OLE Automation; без даты — пустая строка.</summary>
    internal static object ToOADateOrEmpty(DateTime? value)
    {
        // A missing date becomes the pooled fallback text, so the cell is written as text instead
        // of a date serial.
        if (!value.HasValue)
            return StringPool.GetString18();
        // Excel stores dates as OLE Automation serial numbers, so the double shows as a date under
        // a date number format.
        return value.Value.ToOADate();
    }

    private static void ConfigureBlankSheet(Excel.Worksheet worksheet)
    {
        ApplyTableLayout(worksheet,
            new (string Title, double Width)[]
            {
                (StringPool.GetString917(), 46),
                (StringPool.GetString918(), 90),
                (StringPool.GetString919(), 26),
            },
            new (int First, int Last, string Title)[]
            {
                (2, 3, StringPool.GetString920()),
            });
    }

    private static void ConfigureActSheet(Excel.Worksheet worksheet)
    {
        // The act sheet reuses the 17 register columns and their six header bands; the number
        // formats come afterwards, from the pooled format strings.
        ApplyTableLayout(worksheet, RegisterColumnDefinitions, RegisterBands);
        ((Excel.Range)worksheet.Columns[1]).NumberFormat = StringPool.GetString638();
        ((Excel.Range)worksheet.Columns[RegisterFormatColumn]).NumberFormat = StringPool.GetString921();
        ((Excel.Range)worksheet.Range[worksheet.Columns[RegisterFormatBandFirstColumn], worksheet.Columns[13]])
            .NumberFormat = StringPool.GetString922();
    }
}
