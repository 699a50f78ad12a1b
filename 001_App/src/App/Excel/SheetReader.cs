/*
 * Holds report types and COM helpers that return null instead of throwing on failed lookups; Read
 * yields rows lazily, so Excel is only read when the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace App.Excel;

internal sealed class PaneFlags
{
  private readonly bool isFrozen;
  private readonly bool isVisible;

  public bool IsFrozen() => this.isFrozen;

  public bool IsVisible() => this.isVisible;
}

internal sealed class ErrorReport
{
  private readonly string message;
  private readonly IReadOnlyList<PaneFlags> entries;

  public ErrorReport(string message, IReadOnlyList<PaneFlags> entries)
  {
    this.message = message;
    this.entries = entries;
  }

  public string Message => this.message;

  public IReadOnlyList<PaneFlags> GetEntries() => this.entries;

  /// <summary>
  /// Gives a report with an empty, non-null entry list.
  /// </summary>
  public static ErrorReport Create(string message) => new ErrorReport(message, Array.Empty<PaneFlags>());
}

internal static class SheetReader
{
  /// <summary>
  /// The quick-entry page's report of the active sheet: its name and how many rows under the
  /// header hold a value. Anything but a worksheet gives an empty report.
  /// </summary>
  public static ErrorReport Read(global::Microsoft.Office.Interop.Excel.Application application)
  {
    if (application.ActiveSheet is not global::Microsoft.Office.Interop.Excel.Worksheet sheet)
    {
      return ErrorReport.Create(App.Text.StringPool.GetString18());
    }

    var rows = Read(sheet).Count(cells => cells.Any(cell => cell.Length > 0));
    return ErrorReport.Create(sheet.Name + App.Text.StringPool.GetString440() + rows);
  }

  private static IEnumerable<IReadOnlyList<string>> Read(global::Microsoft.Office.Interop.Excel.Worksheet sheet)
  {
    // A used range of one cell gives a scalar Value2, not an array, so nothing is yielded.
    if (sheet.UsedRange.Value2 is not object[,] values)
    {
      yield break;
    }

    // Starting one past the lower bound skips the header row; Value2 arrays are 1-based, so data
    // starts at index 2.
    for (var row = values.GetLowerBound(0) + 1; row <= values.GetUpperBound(0); row++)
    {
      var cells = new List<string>();
      for (var column = values.GetLowerBound(1); column <= values.GetUpperBound(1); column++)
      {
        // Empty cells become empty strings, so every row has one entry per column.
        cells.Add(Convert.ToString(values[row, column], System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty);
      }

      yield return cells;
    }
  }

  private static global::Microsoft.Office.Interop.Excel.Worksheet? Sheet(global::Microsoft.Office.Interop.Excel.Workbook workbook, string name)
  {
    try
    {
      // A missing sheet name throws COMException, which is returned as null.
      return workbook.Worksheets[name];
    }
    catch (COMException)
    {
      return null;
    }
  }

  private static global::Microsoft.Office.Interop.Excel.Range? Value(global::Microsoft.Office.Interop.Excel.Worksheet sheet, string reference)
  {
    if (reference.Length == 0)
    {
      // An empty reference returns null without calling Excel.
      return null;
    }

    try
    {
      return sheet.Range[reference];
    }
    catch (COMException)
    {
      return null;
    }
  }
}
