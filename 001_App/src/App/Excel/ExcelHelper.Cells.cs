/*
 * Offers two Excel helpers: one trims a range to the part of its sheet that is in use, and one
 * turns an integer error code into display text from the string pool. Both are static. They share
 * only a culture object that is built once from a pooled name.
 */
using System;
using System.Globalization;
using App.Text;
using ExcelDna.Integration;

namespace App.Excel {
    using Excel = Microsoft.Office.Interop.Excel;

    internal static partial class ExcelHelper {
        private static readonly CultureInfo fixedCulture = CultureInfo.GetCultureInfo(StringPool.GetString533());

        /// <summary>
        /// Passes the range and its sheet's UsedRange to Application.Intersect and fills the unused
        /// optional areas with Type.Missing, so the caller gets exactly what Intersect returns,
        /// including when the two do not overlap.
        /// </summary>
        public static Excel.Range IntersectWithUsedRange(Excel.Range range) {
            Excel.Range usedRange = range.Worksheet.UsedRange;
            return ((Excel._Application)range.Application).Intersect(
                range, usedRange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing);
        }

        /// <summary>
        /// Each listed code has its own pooled string; any other value, zero included, gets the
        /// default text.
        /// </summary>
        internal static string ErrorCodeText(int errorCode) {
            switch (errorCode) {
                case -2146826288: return StringPool.GetString530();
                case -2146826281: return StringPool.GetString527();
                case -2146826265: return StringPool.GetString283();
                case -2146826259: return StringPool.GetString529();
                case -2146826273: return StringPool.GetString526();
                case -2146826252: return StringPool.GetString531();
                case -2146826246: return StringPool.GetString528();
                default: return StringPool.GetString532();
            }
        }
    }
}
