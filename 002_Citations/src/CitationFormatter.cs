/*
 * Provides static helpers that turn report entries into document text. Dates are parsed from
 * day-month-year input and printed either numerically or with Turkish month names. Several methods
 * take the whole entry list plus an index, because missing values are borrowed from other entries
 * by the same author, compared case-insensitively. ValidateEntry and BuildDiagnostics use these
 * rules to flag problems. BuildFieldMap uses them to fill template placeholders, where later steps
 * overwrite earlier keys.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Localization;

namespace Citations
{
    public static class CitationFormatter
    {
        /// <summary>
        /// Indexed by month minus one, so January is at 0 and December at 11.
        /// </summary>
        private static readonly string[] TurkishMonths =
        {
            "Ocak", "Şubat", "Mart", "Nisan", "Mayıs", "Haziran",
            "Temmuz", "Ağustos", "Eylül", "Ekim", "Kasım", "Aralık"
        };

        public static string FormatLongDate(DateTime? value)
        {
            if (!value.HasValue)
            {
                return string.Empty;
            }

            var date = value.Value;
            // Only the year is formatted with the invariant culture; for 5 March 2024 this gives
            // "5 Mart 2024".
            return string.Format("{0} {1} {2}", date.Day, TurkishMonths[date.Month - 1], date.Year.ToString(CultureInfo.InvariantCulture));
        }

        public static string FormatDate(DateTime? value)
        {
            return value?.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture) ?? string.Empty;
        }

        public static DateTime? ParseDate(string value)
        {
            var text = (value ?? string.Empty).Trim();
            if (text.Length == 0)
            {
                return null;
            }

            // Accepts day, month and year separated by dots, slashes or hyphens, and the
            // separators may be mixed; any other shape returns null rather than throwing.
            var numericMatch = Regex.Match(text, @"^(\d{1,2})[./-](\d{1,2})[./-](\d{2,4})$");
            if (!numericMatch.Success)
            {
                return null;
            }

            var day = int.Parse(numericMatch.Groups[1].Value);
            var month = int.Parse(numericMatch.Groups[2].Value);
            var year = int.Parse(numericMatch.Groups[3].Value);
            // Two-digit years count as this century, so "5/3/24" becomes 5 March 2024. Three-digit
            // years are kept as they are.
            if (year < 100)
            {
                year += 2000;
            }

            // Checks the day against the real month length before constructing, so "31.04.2024" or
            // "29.02.2023" returns null instead of throwing.
            if (month < 1 || month > 12 || day < 1 || day > DateTime.DaysInMonth(year, month))
            {
                return null;
            }

            return new DateTime(year, month, day);
        }

        private static string Normalize(string value)
        {
            return value.Trim().ToLowerInvariant();
        }

        /// <summary>
        /// Returns the entry's own section if it has one. Otherwise it searches forward for a later
        /// entry by the same author that has a reviewer, and returns that reviewer. It returns an
        /// empty string when neither is found.
        /// </summary>
        public static string ResolveSection(IReadOnlyList<Report> members, int index)
        {
            var current = members[index];
            if (current.GetSection().Trim().Length > 0)
            {
                return current.GetSection().Trim();
            }

            var key = Normalize(current.GetAuthor());
            for (var next = index + 1; next < members.Count; next++)
            {
                if (Normalize(members[next].GetAuthor()) == key && members[next].GetReviewer().Trim().Length > 0)
                {
                    return members[next].GetReviewer().Trim();
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the nearest earlier entry with the same trimmed, case-insensitive author, or
        /// null when the entry is the first by that author.
        /// </summary>
        public static Report FindPrecedingEntry(IReadOnlyList<Report> members, int index)
        {
            var key = Normalize(members[index].GetAuthor());
            for (var previous = index - 1; previous >= 0; previous--)
            {
                if (Normalize(members[previous].GetAuthor()) == key)
                {
                    return members[previous];
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the entry's own start date if it has one; otherwise the previous same-author
        /// entry's end date stands in as the start.
        /// </summary>
        public static DateTime? GetEffectiveDate(IReadOnlyList<Report> members, int index)
        {
            return members[index].GetStartDate() ?? FindPrecedingEntry(members, index)?.GetEndDate();
        }

        /// <summary>
        /// Picks the last titled entry by the selected author, or else the last titled entry of any
        /// author. Its trailing number is incremented with its width kept: "Rapor 009" becomes
        /// "Rapor 010", while "Rapor 99" becomes "Rapor 100".
        /// </summary>
        public static string GenerateUniqueKey(IReadOnlyList<Report> members, string selectedAuthor)
        {
            var source = members.LastOrDefault(x => Normalize(x.GetAuthor()) == Normalize(selectedAuthor) && x.GetTitle().Trim().Length > 0)
                ?? members.LastOrDefault(x => x.GetTitle().Trim().Length > 0);

            if (source == null)
            {
                return StringTable.GetString45();
            }

            var sourceTitle = source.GetTitle().Trim();
            var match = Regex.Match(sourceTitle, @"(\d+)$");
            if (!match.Success)
            {
                // Titles with no trailing digits get a fixed suffix instead of a number.
                return sourceTitle + " - Yedek";
            }

            var nextNumber = (long.Parse(match.Value) + 1).ToString(CultureInfo.InvariantCulture).PadLeft(match.Value.Length, '0');
            var next = sourceTitle.Substring(0, match.Index) + nextNumber + sourceTitle.Substring(match.Index + match.Length);
            // On a clash with an existing title, it calls itself again with a one-entry list
            // holding only the clashing title. That call increments the number once more, and the
            // loop repeats until the title is unused in the full list.
            while (members.Any(x => x.GetTitle().Trim() == next))
            {
                var candidate = new Report();
                candidate.SetTitle(next);
                next = GenerateUniqueKey(new[] { candidate }, string.Empty);
            }

            return next;
        }

        /// <summary>
        /// Gives an empty result when the inspector is blank, even if a location is set.
        /// </summary>
        public static string FormatFullName(Report member)
        {
            if (member.GetInspector().Trim().Length == 0)
            {
                return string.Empty;
            }

            return (member.GetInspector().Trim() + " " + member.GetLocation().Trim()).Trim();
        }

        public static string FormatContributors(Report member)
        {
            var reviewer = member.GetReviewer().Trim();
            var fullName = FormatFullName(member);
            if (fullName.Length == 0)
            {
                return reviewer;
            }

            // Joins as "reviewer - inspector location" when both parts exist; otherwise it returns
            // whichever part is present.
            return reviewer.Length == 0 ? fullName : reviewer + " - " + fullName;
        }

        public static string FormatVersionStamp(string name, int number, DateTime? date)
        {
            var printDate = date is null ? string.Empty : " | " + FormatDate(date);
            return string.Format(StringTable.GetString161(), name, number, name) + printDate;
        }

        public static string BuildNumberedList(string title, int count)
        {
            // With count 3, the title and each of 1, 2 and 3 go through the same format string,
            // and the results are joined with ", ".
            return count == 0 ? "Eksiksiz" : string.Join(", ", Enumerable.Range(1, count).Select(x => string.Format(StringTable.GetString221(), title, x)));
        }

        public static string SanitizeFileName(string value)
        {
            var invalid = Path.GetInvalidFileNameChars();
            // Every character that is invalid in a file name becomes an underscore, and a fixed
            // prefix is always added.
            return "EK-5 " + new string(value.Trim().Select(x => invalid.Contains(x) ? '_' : x).ToArray());
        }

        public static string GetBaseFileName(string outputPath)
        {
            return Path.GetFileNameWithoutExtension(outputPath).Trim();
        }

        /// <summary>
        /// Lists a message for each worksheet field key whose cell is blank after trimming.
        /// </summary>
        public static IReadOnlyList<string> GetMissingFieldMessages(Worksheet input)
        {
            return Worksheet.FieldKeys
                .Where(key => input.GetCell(key).Trim().Length == 0)
                .Select(key => StringTable.GetString220() + Worksheet.ResolveReference(key) + StringTable.GetString179())
                .ToList();
        }

        public static IReadOnlyList<string> BuildDiagnostics(IReadOnlyList<Report> members, int index, Func<string, bool> exists)
        {
            var member = members[index];
            // Identifies the entry by its title when it has one, and otherwise by its revision.
            var prefix = member.GetTitle().Trim().Length > 0
                ? StringTable.GetString7() + member.GetTitle().Trim()
                : string.Format(StringTable.GetString165(), member.GetRevision());
            return ValidateEntry(members, index, exists)
                .Select(x => StringTable.GetString222() + prefix + StringTable.GetString223() + x.Text)
                .ToList();
        }

        /// <summary>
        /// Collects warnings tagged by category. An entry can raise several warnings, but only one
        /// per chain of else-if checks.
        /// </summary>
        public static IReadOnlyList<Annotation> ValidateEntry(IReadOnlyList<Report> members, int index, Func<string, bool> exists)
        {
            var member = members[index];
            var warnings = new List<Annotation>();

            if (member.GetTitle().Trim().Length == 0)
            {
                warnings.Add(new Annotation(IssueSeverity.Title, StringTable.GetString166()));
            }
            else if (members.Where((x, i) => i != index && x.GetTitle().Trim() == member.GetTitle().Trim()).Any())
            {
                warnings.Add(new Annotation(IssueSeverity.Title, StringTable.GetString167()));
            }

            if (member.GetReviewer().Trim().Length == 0)
            {
                warnings.Add(new Annotation(IssueSeverity.Reviewer, StringTable.GetString168()));
            }

            // A missing inspector gets a message naming the project when a project is set, and a
            // generic message otherwise.
            if (member.GetProject().Length > 0 && member.GetInspector().Trim().Length == 0)
            {
                warnings.Add(new Annotation(IssueSeverity.Inspector, StringTable.GetString169() + member.GetProject() + StringTable.GetString170()));
            }
            else if (member.GetInspector().Trim().Length == 0)
            {
                warnings.Add(new Annotation(IssueSeverity.Inspector, StringTable.GetString171()));
            }

            // The start may come from the previous same-author entry, so a gap in one entry's
            // dates can be covered by another entry.
            var activeStart = GetEffectiveDate(members, index);
            var endDate = member.GetEndDate();
            if (activeStart is null && endDate is null)
            {
                warnings.Add(new Annotation(IssueSeverity.Period, StringTable.GetString172()));
            }
            else if (activeStart is null)
            {
                warnings.Add(new Annotation(IssueSeverity.StartDate, StringTable.GetString173()));
            }
            else if (endDate is null)
            {
                warnings.Add(new Annotation(IssueSeverity.EndDate, StringTable.GetString174()));
            }
            else if (endDate.Value < activeStart.Value)
            {
                warnings.Add(new Annotation(IssueSeverity.EndDate, StringTable.GetString175()));
            }

            var dueDate = member.GetDueDate();
            // Only checked when both dates exist; a due date on the same day as the end date
            // passes.
            if (dueDate.HasValue && endDate.HasValue && dueDate.Value < endDate.Value)
            {
                warnings.Add(new Annotation(IssueSeverity.DueDate, StringTable.GetString176()));
            }

            if (ResolveSection(members, index).Length == 0)
            {
                warnings.Add(new Annotation(IssueSeverity.Section, StringTable.GetString177()));
            }

            // The exists callback decides whether each attachment is present; messages show only
            // the file name, not the full path.
            foreach (var key in member.GetItems().Where(x => !exists(x)))
            {
                warnings.Add(new Annotation(IssueSeverity.Attachment, StringTable.GetString178() + Path.GetFileName(key) + StringTable.GetString179()));
            }

            return warnings;
        }

        /// <summary>
        /// Builds the map in stages, and later stages overwrite earlier ones. First come worksheet
        /// values, then report values and date tokens, then a cleanup pass. After that, extra
        /// worksheet cells, row heights and quantities are written in that order.
        /// </summary>
        public static Dictionary<string, string> BuildFieldMap(Worksheet input, IReadOnlyList<Report> members, int index)
        {
            var member = members[index];
            var values = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var key in Worksheet.AllNames)
            {
                values[key] = input.GetCell(key);
            }

            // Extra cells are captured before any keys are overwritten. They are written back
            // after the cleanup pass, so blank ones stay blank instead of getting the placeholder.
            var extra = input.Cells.Where(x => Worksheet.GetRowIndex(x.Key) > 0).ToList();

            if (values[StringTable.GetString135()].Trim().Length == 0)
            {
                values[StringTable.GetString135()] = StringTable.GetString180();
            }

            values[StringTable.GetString181()] = member.GetTitle().Trim();
            values[StringTable.GetString182()] = FormatLongDate(member.GetEffectiveDueDate());
            values[StringTable.GetString183()] = member.GetAuthor().Trim();
            values[StringTable.GetString184()] = FormatContributors(member);
            values[StringTable.GetString185()] = member.GetReviewer();
            values[StringTable.GetString186()] = FormatFullName(member);
            values[StringTable.GetString187()] = member.GetContract();
            values[StringTable.GetString188()] = member.GetCustomer();
            values[StringTable.GetString189()] = member.GetSupervisor();
            values[StringTable.GetString190()] = FormatLongDate(GetEffectiveDate(members, index));
            values[StringTable.GetString191()] = FormatLongDate(member.GetEndDate());
            values[StringTable.GetString192()] = member.GetAddress();
            values[StringTable.GetString193()] = ResolveSection(members, index);
            values[StringTable.GetString194()] = member.GetRemarks();
            values[StringTable.GetString195()] = BuildNumberedList(member.GetTitle().Trim(), member.GetItems().Count);

            SetDateTokens(values, StringTable.GetString196(), member.GetEffectiveDueDate());
            // These reuse the long-date keys as prefixes, so for example the start date yields
            // both a long-date value and separate Day, Month and Year keys.
            SetDateTokens(values, StringTable.GetString190(), GetEffectiveDate(members, index));
            SetDateTokens(values, StringTable.GetString191(), member.GetEndDate());

            foreach (var key in values.Keys.ToList())
            {
                // Both U+2028 and carriage returns become line feeds, so a CRLF pair turns into
                // two line feeds. Only spaces and tabs are trimmed from the ends.
                var value = (values[key] ?? string.Empty).Replace("\u2028", "\n").Replace('\r', '\n').Trim(' ', '\t');
                // Values that are blank after a full trim are replaced with a placeholder text.
                values[key] = value.Trim().Length == 0 ? StringTable.GetString197() : value;
            }

            foreach (var item in extra)
            {
                values[item.Key] = (item.Value ?? string.Empty).Replace("\u2028", "\n").Replace('\r', '\n').Trim(' ', '\t');
            }

            foreach (var item in input.Cells.Where(x => Worksheet.IsHeightKey(x.Key)).ToList())
            {
                // The height key with its last character removed is passed to GetRowHeight. The
                // height is only written when that call returns a value.
                var height = input.GetRowHeight(item.Key.Substring(0, item.Key.Length - 1));
                if (height.HasValue)
                {
                    values[item.Key] = height.Value.ToString(CultureInfo.InvariantCulture);
                }
            }

            // Report quantities come last, so they override row heights stored under the same
            // height key.
            foreach (var item in member.GetQuantities())
            {
                values[Worksheet.ToHeightKey(item.Key)] = item.Value.ToString(CultureInfo.InvariantCulture);
            }

            return values;
        }

        /// <summary>
        /// For 5 March 2024 this writes "05", "Mart" and "2024"; a null date writes three empty
        /// strings.
        /// </summary>
        private static void SetDateTokens(IDictionary<string, string> values, string prefix, DateTime? value)
        {
            values[prefix + "Day"] = value?.Day.ToString("00", CultureInfo.InvariantCulture) ?? string.Empty;
            values[prefix + "Month"] = value is null ? string.Empty : TurkishMonths[value.Value.Month - 1];
            values[prefix + "Year"] = value?.Year.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
        }

        public static IReadOnlyList<string> GetFieldNames(Worksheet input)
        {
            // Collects the key set by running the full map build on a single blank report.
            return BuildFieldMap(input, new[] { new Report() }, 0).Keys.ToList();
        }
    }
}
