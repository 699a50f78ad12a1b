/*
 * The other half of QuestionSheet: bringing a question's cells back into view before they are
 * selected.
 */
namespace App.Widgets
{
    using Excel = Microsoft.Office.Interop.Excel;

    internal static partial class QuestionSheet
    {
        /// <summary>
        /// Unhides the rows and columns of every area, so the selected cells show on the sheet.
        /// </summary>
        private static void RevealRange(Excel.Worksheet ws, Excel.Range range)
        {
            foreach (Excel.Range area in range.Areas)
            {
                area.EntireRow.Hidden = false;
                area.EntireColumn.Hidden = false;
            }
        }
    }
}
