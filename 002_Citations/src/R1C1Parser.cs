/*
 * Scans an R1C1 formula for row references that need a warning: every absolute row, and every
 * relative row whose resolved number falls outside firstRow to lastRow. Text matched by
 * BlankPattern is first overwritten with spaces. Each RowPattern match is then classified. A match
 * right after a sheet '!' is skipped, and so is the second end of a ':' range whose first end was
 * skipped. FormatReference turns each reported item into a warning string.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Localization;

namespace Citations
{
    /// <summary>Находит в формуле R1C1 ссылки на строки, выходящие за заданный диапазон строк.</summary>
    public static class R1C1Parser
    {
        private static readonly Regex BlankPattern = new Regex(
            StringTable.GetString54(),
            RegexOptions.CultureInvariant
        );

        private static readonly Regex RowPattern = new Regex(
            StringTable.GetString55(),
            RegexOptions.CultureInvariant
        );

        /// <summary>Возвращает абсолютные ссылки на строки и относительные ссылки вне диапазона.</summary>
        public static IReadOnlyList<IndexedFlag> ParseRelativeRefs(string formula, int row, int firstRow, int lastRow)
        {
            List<IndexedFlag> result = new List<IndexedFlag>();
            // Blanking with the same number of spaces keeps every match index aligned with the
            // original formula, and blanked text can no longer produce row matches.
            string text = BlankPattern.Replace(formula, match => new string(' ', match.Length));

            bool previousSkipped = false;
            int previousEnd = -1;

            foreach (Match match in RowPattern.Matches(text))
            {
                char before = match.Index > 0 ? text[match.Index - 1] : ' ';
                // A match after ':' is skipped only when the previous match was skipped and its
                // column part ends right before the colon. Both ends of a range after '!' are
                // therefore ignored, while an unqualified range end is still checked.
                bool skip = before == '!' || (before == ':' && previousSkipped && IsAdjacent(text, previousEnd, match.Index));
                previousSkipped = skip;
                // Recorded for skipped matches too, so the next match can test adjacency against
                // it.
                previousEnd = SkipColumn(text, match.Index + match.Length);
                if (skip)
                {
                    continue;
                }
                string rowPart = match.Groups[1].Value;
                int target;
                bool absolute;
                if (rowPart.Length == 0)
                {
                    target = row;
                    absolute = false;
                }
                else if (rowPart[0] == '[')
                {
                    // The brackets are stripped before parsing. With row 10, [-3] gives 7, and
                    // with firstRow 8 that row is reported as relative. int.Parse throws on a
                    // malformed or overflowing offset.
                    target = row + int.Parse(rowPart.Substring(1, rowPart.Length - 2), CultureInfo.InvariantCulture);
                    absolute = false;
                }
                else
                {
                    target = int.Parse(rowPart, CultureInfo.InvariantCulture);
                    absolute = true;
                }
                // Absolute rows are reported whatever their value; relative ones only outside the
                // inclusive range.
                if (absolute || target < firstRow || target > lastRow)
                {
                    result.Add(new IndexedFlag(target, absolute));
                }
            }

            return result;
        }

        private static int SkipColumn(string text, int position)
        {
            int index = position;
            if (index < text.Length && text[index] == 'C')
            {
                index++;
                if (index < text.Length && text[index] == '[')
                {
                    int close = text.IndexOf(']', index);
                    index = close < 0 ? text.Length : close + 1;
                }
                else
                {
                    while (index < text.Length && char.IsDigit(text[index]))
                    {
                        index++;
                    }
                }
            }
            return index;
        }

        private static bool IsAdjacent(string text, int previousEnd, int start)
        {
            // Only positions are compared: exactly one character, the colon, must sit between the
            // end of the previous column part and the new match.
            return previousEnd == start - 1;
        }

        /// <summary>Возвращает текст предупреждения о ссылке.</summary>
        public static string FormatReference(string address, IndexedFlag reference, int firstRow, int lastRow)
        {
            // When IsAbsolute is false the message also receives firstRow and lastRow; otherwise only
            // the address and row index.
            return !reference.IsAbsolute()
                ? string.Format(StringTable.GetString52(), address, reference.Row(), firstRow, lastRow)
                : string.Format(StringTable.GetString53(), address, reference.Row());
        }
    }
}
