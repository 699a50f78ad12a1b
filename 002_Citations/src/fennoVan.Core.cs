/*
 * Turns setup rows into typed estimate entries, builds and checks worksheet names and per-kind
 * labels, escapes names into reversible identifiers and orders item numbers naturally.
 * RowReader.ReadRows keeps the first usable row per code and maps its fourth cell to a
 * WorkKind; SortRows then orders the entries by a caller-supplied group. NameEscaper.Escape and
 * Unescape invert each other over one shared punctuation table, which Section.EncodedName also
 * uses. Numbering.BuildRanges sorts numbers with NaturalComparer, places each between the nearest
 * Section titles and groups neighbours into NumberRange objects. Most matched and emitted texts
 * come from StringTable, so behaviour depends on its values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Localization;

namespace Citations
{
    /// <summary>
    /// Immutable entry read back through accessor methods rather than properties.
    /// </summary>
    public sealed class EstimateRow
    {
        private readonly string code;
        private readonly string name;
        private readonly string unit;
        private readonly WorkKind kind;

        public EstimateRow(string code, string name, string unit, WorkKind kind)
        {
            this.code = code;
            this.name = name;
            this.unit = unit;
            this.kind = kind;
        }

        public string Code() { return code; }
        public string Name() { return name; }
        public string Unit() { return unit; }
        public WorkKind Kind() { return kind; }
    }

    public static class RowReader
    {
        public const string ConfigTag = "_CFG";

        /// <summary>
        /// Each inner list is one row of cells. A row is skipped when its first cell is blank,
        /// repeats the code of an earlier kept row, or has an unrecognised kind in the fourth cell.
        /// </summary>
        public static IReadOnlyList<EstimateRow> ReadRows(IEnumerable<IReadOnlyList<string>> rows)
        {
            List<EstimateRow> list = new List<EstimateRow>();
            // Codes are compared ignoring case, so "A1" and "a1" count as the same code.
            HashSet<string> codes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (IReadOnlyList<string> row in rows)
            {
                /// <summary>
                /// Ячейка строки, мягкая к отсутствию индекса.
                /// </summary>
                string Cell(int index)
                {
                    // A missing column gives the StringTable fallback instead of an index
                    // exception, so short rows are still read.
                    if (index >= row.Count)
                    {
                        return StringTable.GetString6();
                    }
                    return (row[index] ?? StringTable.GetString6()).Trim();
                }

                string text = Cell(0);
                // The code is recorded only with a row that is kept, so a row with an unknown kind
                // leaves a later row with the same code and a valid kind to be read.
                if (text.Length == 0 || codes.Contains(text))
                {
                    continue;
                }
                WorkKind kind;
                // The kind cell is upper-cased invariantly, then compared with == (ordinal)
                // against the same three strings that SheetNames.LabelForKind returns.
                string kindText = Cell(3).ToUpperInvariant();
                if (kindText == StringTable.GetString0())
                {
                    kind = WorkKind.General;
                }
                else if (kindText == StringTable.GetString1())
                {
                    kind = WorkKind.Demolition;
                }
                else if (kindText == StringTable.GetString2())
                {
                    kind = WorkKind.Installation;
                }
                else
                {
                    continue;
                }
                codes.Add(text);
                list.Add(new EstimateRow(text, Cell(1), Cell(2), kind));
            }
            return list;
        }

        /// <summary>
        /// Rows with a null group get int.MaxValue and go last. The original index breaks ties, so
        /// equal groups keep input order. For example, groups 2, null, 1 give the third row, then
        /// the first, then the second.
        /// </summary>
        public static IReadOnlyList<EstimateRow> SortRows(
            IEnumerable<EstimateRow> rows,
            Func<EstimateRow, int?> groupOf)
        {
            return rows.Select((EstimateRow row, int index) => new
            {
                Row = row,
                Group = groupOf(row).GetValueOrDefault(int.MaxValue),
                Index = index
            }).OrderBy(x => x.Group)
              .ThenBy(x => x.Index)
              .Select(x => x.Row)
              .ToList();
        }

        /// <summary>
        /// Reads only the first element and returns its negation, so [false, true] gives true. An
        /// empty sequence gives null.
        /// </summary>
        public static bool? FirstNegated(IEnumerable<bool> states)
        {
            foreach (bool item in states)
            {
                return !item;
            }
            return null;
        }

        public static string UnitLabel(WorkKind kind)
        {
            string text;
            switch (kind)
            {
                case WorkKind.General:
                    text = StringTable.GetString3();
                    break;
                case WorkKind.Demolition:
                    text = StringTable.GetString4();
                    break;
                case WorkKind.Installation:
                    text = StringTable.GetString5();
                    break;
                default:
                    // A WorkKind value outside the three named cases falls back to the enum's own
                    // name.
                    text = kind.ToString();
                    break;
            }
            return text;
        }
    }

    public static class NameEscaper
    {
        public const string RoomAbbreviation = "пом";
        /// <summary>
        /// Each pair maps a punctuation character to a letter, and Escape writes it as '_' plus
        /// that letter. '_' is itself escaped as "_u", so every underscore in an escaped name
        /// starts a pair. The letters must stay distinct and lower case because Unescape
        /// lower-cases the letter before lookup.
        /// </summary>
        private static readonly ValueTuple<char, char>[] Escapes = new ValueTuple<char, char>[]
        {
            new ValueTuple<char, char>('_', 'u'),
            new ValueTuple<char, char>('-', 'd'),
            new ValueTuple<char, char>('/', 's'),
            new ValueTuple<char, char>(':', 'k'),
            new ValueTuple<char, char>(';', 't'),
            new ValueTuple<char, char>(',', 'c')
        };

        /// <summary>
        /// A null key is treated as the StringTable fallback. The key must start with the
        /// GetString7 marker. Replace removes every occurrence of the marker, not only the leading
        /// one, before the rest is trimmed and escaped. Null is returned when the marker is missing
        /// or nothing remains.
        /// </summary>
        public static string StripAndEscape(string key)
        {
            string text = (key ?? StringTable.GetString6()).Trim();
            if (!text.StartsWith(StringTable.GetString7(), StringComparison.Ordinal))
            {
                return null;
            }
            string stripped = text.Replace(StringTable.GetString7(), StringTable.GetString6()).Trim();
            if (stripped.Length == 0)
            {
                return null;
            }
            return Escape(stripped);
        }

        /// <summary>
        /// The output starts with the GetString8 prefix. For a character not in the table,
        /// FirstOrDefault yields a default tuple whose Item2 is '\0', meaning the character is
        /// copied as is. For example, "a-b_c" becomes the prefix plus "a_db_uc".
        /// </summary>
        public static string Escape(string name)
        {
            StringBuilder stringBuilder = new StringBuilder(StringTable.GetString8());
            foreach (char c in name)
            {
                char item = Escapes.FirstOrDefault(pair => pair.Item1 == c).Item2;
                if (item == '\0')
                {
                    stringBuilder.Append(c);
                }
                else
                {
                    stringBuilder.Append('_').Append(item);
                }
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Returns null unless the GetString8 prefix is present, then decodes the text after it.
        /// When '_' is followed by a known letter (in either case), the original character is
        /// emitted and both positions are consumed. A '_' at the end, or followed by an unknown
        /// letter, is copied literally. For example, "_db" after the prefix gives "-b".
        /// </summary>
        public static string Unescape(string ident)
        {
            if (!ident.StartsWith(StringTable.GetString8(), StringComparison.Ordinal))
            {
                return null;
            }
            StringBuilder stringBuilder = new StringBuilder();
            int i = StringTable.GetString8().Length;
            while (i < ident.Length)
            {
                char c = (ident[i] == '_' && i + 1 < ident.Length)
                    ? Escapes.FirstOrDefault(pair => char.ToLowerInvariant(ident[i + 1]) == pair.Item2).Item1
                    : '\0';
                if (c == '\0')
                {
                    stringBuilder.Append(ident[i]);
                }
                else
                {
                    stringBuilder.Append(c);
                    // Together with the increment below, this skips both the '_' and the letter of
                    // an escape pair.
                    i++;
                }
                i++;
            }
            return stringBuilder.ToString();
        }
    }

    public static class SheetNames
    {
        public const string DemolitionLabel = "Демонтаж";
        public const string InstallationLabel = "Монтаж";
        private const string WorksPrefix = "Работы. ";

        /// <summary>
        /// Leading and trailing whitespace is trimmed. Every remaining character that is not a
        /// letter, digit or '_' becomes '_'. An empty result returns the StringTable fallback. The
        /// GetString9 prefix is added when the name starts with a digit or matches ReservedPattern.
        /// The length cap of 250 is applied after prefixing. For example, "12 Кв.A" becomes
        /// "12_Кв_A" and then gets the prefix.
        /// </summary>
        public static string ToSheetName(string fileName)
        {
            string text = fileName.Trim();
            StringBuilder stringBuilder = new StringBuilder();
            char[] array = text.ToCharArray();
            for (int i = 0; i < array.Length; i++)
            {
                char c = array[i];
                stringBuilder.Append((char.IsLetterOrDigit(c) || c == '_') ? c : '_');
            }
            string result = stringBuilder.ToString();
            if (result.Length == 0)
            {
                return StringTable.GetString6();
            }
            if (char.IsDigit(result[0]) || ReservedPattern.IsMatch(result))
            {
                result = StringTable.GetString9() + result;
            }
            if (result.Length > 250)
            {
                return result.Substring(0, 250);
            }
            return result;
        }

        /// <summary>
        /// Demolition and Installation get their own prefixes; any other kind returns the title
        /// unchanged.
        /// </summary>
        public static string PrefixByKind(WorkKind kind, string title)
        {
            string text;
            switch (kind)
            {
                case WorkKind.Demolition:
                    text = StringTable.GetString10() + title;
                    break;
                case WorkKind.Installation:
                    text = StringTable.GetString11() + title;
                    break;
                default:
                    text = title;
                    break;
            }
            return text;
        }

        /// <summary>
        /// Unlike PrefixByKind, General and unknown kinds also get a prefix (GetString14), so every
        /// result is prefixed.
        /// </summary>
        public static string PrefixByKindOrDefault(WorkKind kind, string title)
        {
            string text;
            switch (kind)
            {
                case WorkKind.Demolition:
                    text = StringTable.GetString12() + title;
                    break;
                case WorkKind.Installation:
                    text = StringTable.GetString13() + title;
                    break;
                default:
                    text = StringTable.GetString14() + title;
                    break;
            }
            return text;
        }

        /// <summary>
        /// Returns the same strings that RowReader.ReadRows matches in the kind column, so a
        /// label written here reads back as the same kind. Unknown kinds get the General label.
        /// </summary>
        public static string LabelForKind(WorkKind kind)
        {
            string text;
            switch (kind)
            {
                case WorkKind.Demolition:
                    text = StringTable.GetString1();
                    break;
                case WorkKind.Installation:
                    text = StringTable.GetString2();
                    break;
                default:
                    text = StringTable.GetString0();
                    break;
            }
            return text;
        }

        /// <summary>
        /// Uses the same GetString15 prefix that StripWorksPrefix removes, so stripping reverses
        /// this for non-General titles.
        /// </summary>
        public static string PrefixWhenNotGeneral(WorkKind kind, string title)
        {
            if (kind != WorkKind.General)
            {
                return StringTable.GetString15() + title;
            }
            return title;
        }

        public static string StripWorksPrefix(string name)
        {
            // A name equal to the prefix alone is returned unchanged, so the result is never
            // emptied.
            if (!name.StartsWith(StringTable.GetString15(), StringComparison.Ordinal) || name.Length <= StringTable.GetString15().Length)
            {
                return name;
            }
            return name.Substring(StringTable.GetString15().Length);
        }

        public static string PrefixByWorkKind(WorkKind kind, string title)
        {
            string text;
            switch (kind)
            {
                case WorkKind.Demolition:
                    text = StringTable.GetString16() + title;
                    break;
                case WorkKind.Installation:
                    text = StringTable.GetString17() + title;
                    break;
                default:
                    text = title;
                    break;
            }
            return text;
        }

        /// <summary>
        /// True when the inclusive spans [rangeMin, rangeMax] and [start, end] overlap, touching
        /// ends included. For example, 5..10 and 10..12 give true, while 5..9 and 10..12 give
        /// false.
        /// </summary>
        public static bool Overlaps(int rangeMin, int rangeMax, int start, int end)
        {
            return rangeMin <= end && !(rangeMax < start);
        }

        private static readonly Regex ReservedPattern = new Regex(StringTable.GetString18(), RegexOptions.CultureInvariant);
    }

    public static class SheetNameRules
    {
        /// <summary>
        /// The unit is trimmed and lower-cased, and a null unit is treated as the fallback. Each
        /// group of accepted spellings maps to a pair: a StringTable value and one canonical
        /// spelling from that group. An unknown unit gives GetString32 paired with the fallback.
        /// </summary>
        public static ValueTuple<string, string> ParseUnit(string unit)
        {
            string text = (unit ?? StringTable.GetString6()).Trim().ToLowerInvariant();
            if (text == StringTable.GetString19() || text == StringTable.GetString20())
            {
                return new ValueTuple<string, string>(StringTable.GetString28(), StringTable.GetString20());
            }
            if (text == StringTable.GetString21() || text == StringTable.GetString22())
            {
                return new ValueTuple<string, string>(StringTable.GetString29(), StringTable.GetString22());
            }
            if (text == StringTable.GetString23() || text == StringTable.GetString25() || text == StringTable.GetString26())
            {
                return new ValueTuple<string, string>(StringTable.GetString30(), StringTable.GetString26());
            }
            if (text == StringTable.GetString24() || text == StringTable.GetString27())
            {
                return new ValueTuple<string, string>(StringTable.GetString31(), StringTable.GetString24());
            }
            return new ValueTuple<string, string>(StringTable.GetString32(), StringTable.GetString6());
        }

        public static string Quote(string name)
        {
            if (name.Length != 0)
            {
                // Each occurrence of GetString34 in the name is replaced with GetString6 before
                // the name is wrapped between GetString33 and GetString34. An empty name gets
                // GetString35 instead.
                return StringTable.GetString33() + name.Replace(StringTable.GetString34(), StringTable.GetString6()) + StringTable.GetString34();
            }
            return StringTable.GetString35();
        }

        /// <summary>
        /// Условия назначения имени листа в генерируемой таблице
        /// (длина, запрещённые символы и ограничение). null —
        /// имя пригодно для выгрузки.
        /// </summary>
        public static string Validate(string name)
        {
            // All checks, including the 31-character limit, run on the trimmed text, so
            // surrounding spaces never cause a rejection.
            string text = name.Trim();
            if (text.Length == 0)
            {
                return StringTable.GetString36();
            }
            if (text.Length > 31)
            {
                return StringTable.GetString37();
            }
            if (text.IndexOfAny(new char[7] { '[', ']', ':', '*', '?', '/', '\\' }) >= 0)
            {
                return StringTable.GetString38();
            }
            // The GetString39 text is rejected at either end of the name, but allowed in the
            // middle.
            if (text.StartsWith(StringTable.GetString39(), StringComparison.Ordinal) || text.EndsWith(StringTable.GetString39(), StringComparison.Ordinal))
            {
                return StringTable.GetString40();
            }
            return null;
        }
    }

    /// <summary>
    /// Диапазон, занимаемый предметом на странице.
    /// </summary>
    public sealed class Section
    {
        private readonly string title;
        private readonly int firstRow;
        private readonly int lastRow;

        public Section(string title, int firstRow, int lastRow)
        {
            this.title = title;
            this.firstRow = firstRow;
            this.lastRow = lastRow;
        }

        public string Title() { return title; }
        /// <summary>
        /// The row just above the section's first row; a section starting at row 12 gives 11.
        /// </summary>
        public int RowAbove() { return this.FirstRow() - 1; }
        public int FirstRow() { return firstRow; }
        public int LastRow() { return lastRow; }

        public string EncodedName()
        {
            return NameEscaper.Escape(this.Title());
        }
    }

    public sealed class SectionBoundary
    {
        private readonly int row;

        public SectionBoundary(int row)
        {
            this.row = row;
        }

        public int Row() { return row; }

        /// <summary>
        /// Takes the smallest RowAbove over all sections. An empty list defaults to 0, and any
        /// section starting at row 1 or above row 1 gives 0 or less; both cases return null. For
        /// example, sections starting at rows 8 and 15 give a boundary at row 7.
        /// </summary>
        public static SectionBoundary FromSections(IEnumerable<Section> entries)
        {
            int row = entries.Select(entry => entry.RowAbove()).DefaultIfEmpty(0).Min();
            if (row <= 0)
            {
                return null;
            }
            return new SectionBoundary(row);
        }
    }

    public sealed class NumberRange
    {
        private readonly int start;
        private readonly IReadOnlyList<string> numbers;
        private readonly string fromCode;
        private readonly string toCode;

        public NumberRange(int start, IReadOnlyList<string> numbers, string fromCode, string toCode)
        {
            this.start = start;
            this.numbers = numbers;
            this.fromCode = fromCode;
            this.toCode = toCode;
        }

        public int Start() { return start; }
        public IReadOnlyList<string> Numbers { get { return numbers; } }
        public string FromCode() { return fromCode; }
        public string ToCode() { return toCode; }

        /// <summary>
        /// FromCode takes precedence. ToCode is used only when FromCode is null, and GetString41 is
        /// used when both are null. BuildRanges sets ToCode only when FromCode is null, so the two
        /// are never set together.
        /// </summary>
        public string Label()
        {
            if (this.FromCode() == null)
            {
                if (this.ToCode() == null)
                {
                    return StringTable.GetString41();
                }
                return StringTable.GetString42() + this.ToCode();
            }
            return StringTable.GetString43() + this.FromCode();
        }
    }

    public static class Numbering
    {
        public const string PunctuationChars = ".,/\\:;-_";
        private static readonly Regex TokenPattern = new Regex(StringTable.GetString51(), RegexOptions.CultureInvariant);

        /// <summary>
        /// The input is trimmed, and a step of 1 or less returns it unchanged. Otherwise group 1 of
        /// the GetString44 match is raised by step - 1 and left-padded with zeros to its original
        /// width, after the text before the match. If group 1 is "009" and step is 2, it becomes
        /// "010". Without a match, step - 1 is appended, so "A" with step 2 becomes "A1".
        /// </summary>
        public static string WithSequence(string last, int step)
        {
            last = last.Trim();
            if (step <= 1)
            {
                return last;
            }
            Match match = Regex.Match(last, StringTable.GetString44());
            if (!match.Success)
            {
                return last + (step - 1).ToString(CultureInfo.InvariantCulture);
            }
            string value = match.Groups[1].Value;
            string text = (long.Parse(value, CultureInfo.InvariantCulture) + (step - 1)).ToString(CultureInfo.InvariantCulture);
            return last.Substring(0, match.Index) + text.PadLeft(value.Length, '0');
        }

        public static string NextName(IEnumerable<string> values)
        {
            // Takes the naturally greatest value, and step 2 raises its number by one. An empty
            // sequence gives GetString45.
            string text = values.OrderBy(value => value, NaturalComparer.Instance).LastOrDefault<string>();
            if (text != null)
            {
                return WithSequence(text, 2);
            }
            return StringTable.GetString45();
        }

        /// <summary>
        /// Walks the numbers in natural order and finds, for each, its neighbouring sections by
        /// title. Consecutive numbers that share the same neighbours are collected into one range.
        /// </summary>
        public static IReadOnlyList<NumberRange> BuildRanges(IEnumerable<string> numbers, IReadOnlyList<Section> entries, int bodyStart)
        {
            NaturalComparer comparer = NaturalComparer.Instance;
            List<ValueTuple<int, List<string>, string, string>> list = new List<ValueTuple<int, List<string>, string, string>>();
            foreach (string number in numbers.OrderBy(n => n, comparer))
            {
                // The section whose title is the greatest one naturally below the number.
                Section before = entries.Where(entry => comparer.Compare(entry.Title(), number) < 0).OrderBy(entry => entry.Title(), comparer).LastOrDefault();
                // The following section is looked up only when no earlier one exists, so a range
                // has at most one neighbour set.
                Section after = ((before == null) ? entries.Where(entry => comparer.Compare(entry.Title(), number) > 0).OrderBy(entry => entry.Title(), comparer).FirstOrDefault() : null);
                // The start row is the earlier section's LastRow() + 1. Without an earlier section
                // it is the later section's RowAbove(), and without either it is bodyStart.
                int start = before != null ? before.LastRow() + 1 : after?.RowAbove() ?? bodyStart;
                ValueTuple<int, List<string>, string, string> last = ((list.Count > 0) ? list[list.Count - 1] : default(ValueTuple<int, List<string>, string, string>));
                // A new range starts whenever either neighbour title differs from the last
                // range's. With sections titled "2" and "5" and numbers 1, 3, 4, 6, the ranges are
                // {1}, {3, 4} and {6}.
                if (list.Count <= 0 || last.Item3 != before?.Title() || last.Item4 != after?.Title())
                {
                    list.Add(new ValueTuple<int, List<string>, string, string>(start, new List<string> { number }, before?.Title(), after?.Title()));
                }
                else
                {
                    // last is a copy of the tuple, but Item2 is a reference to the stored list, so
                    // this Add updates the range already in the list.
                    last.Item2.Add(number);
                }
            }
            // Ranges are returned with the highest start row first. The sort is stable, so ranges
            // with equal start rows stay in natural order.
            return list.OrderByDescending(r => r.Item1).Select(r => new NumberRange(r.Item1, r.Item2, r.Item3, r.Item4)).ToList();
        }

        public static string Describe(IReadOnlyList<NumberRange> ranges)
        {
            // Zero or several ranges give the generic GetString46 text; only a single range uses
            // its own label.
            if (ranges.Count != 1)
            {
                return StringTable.GetString46();
            }
            return ranges[0].Label();
        }

        public static IReadOnlyList<string> TakenNames(IEnumerable<string> existing, IEnumerable<string> wanted)
        {
            // Returns the existing numbers whose key also appears in wanted, keeping existing
            // order and duplicates. Keys are compared after TrimNumberSign and ignoring case.
            HashSet<string> keys = new HashSet<string>(wanted.Select(TrimNumberSign), StringComparer.OrdinalIgnoreCase);
            return existing.Where((string number) => keys.Contains(TrimNumberSign(number))).ToList();
        }

        public static string TrimNumberSign(string number)
        {
            // Trims whitespace, removes every leading '№', then trims again, so "  №12 " becomes
            // "12".
            return number.Trim().TrimStart('№').Trim();
        }

        public static string DistinctChars(string number)
        {
            // Keeps each character that is neither a letter nor a digit nor listed in
            // GetString214, once, in order of first appearance.
            return new string(number.Where(delegate(char c)
            {
                return !char.IsLetterOrDigit(c) && StringTable.GetString214().IndexOf(c) < 0;
            }).Distinct().ToArray());
        }

        /// <summary>
        /// Returns null when the name has no such characters. Otherwise each character is formatted
        /// with GetString215 (a space uses GetString216), the results are joined with GetString47
        /// and placed after the name between GetString48 and GetString50.
        /// </summary>
        public static string WrapSheetName(string name)
        {
            string text = DistinctChars(name);
            if (text.Length == 0)
            {
                return null;
            }
            string joined = string.Join(StringTable.GetString47(), text.Select(delegate(char c)
            {
                if (c != ' ')
                {
                    return string.Format(StringTable.GetString215(), c);
                }
                return StringTable.GetString216();
            }));
            return StringTable.GetString48() + name + StringTable.GetString49() + joined + StringTable.GetString50();
        }

        public sealed class NaturalComparer : IComparer<string>
        {
            public static readonly NaturalComparer Instance = new NaturalComparer();

            /// <summary>
            /// Null arguments are treated as the StringTable fallback. Strings with fewer digit-led
            /// tokens always sort first. Equal counts are then compared token by token. Two
            /// digit-led tokens compare as decimals, with a tie going to the shorter token, so "1"
            /// precedes "01". Other token pairs compare ordinally ignoring case. A shared token
            /// prefix leaves the shorter list first.
            /// </summary>
            public int Compare(string x, string y)
            {
                MatchCollection matchCollection = Numbering.TokenPattern.Matches(x ?? (StringTable.GetString6()));
                MatchCollection otherCollection = Numbering.TokenPattern.Matches(y ?? (StringTable.GetString6()));
                // Comparing digit-token counts first means that if "10" yields one digit token and
                // "1.2" yields two, "10" sorts before "1.2".
                int byCount = CountDigitParts(matchCollection).CompareTo(CountDigitParts(otherCollection));
                if (byCount != 0)
                {
                    return byCount;
                }
                for (int i = 0; i < Math.Min(matchCollection.Count, otherCollection.Count); i++)
                {
                    string value = matchCollection[i].Value;
                    string otherValue = otherCollection[i].Value;
                    int result;
                    if (char.IsDigit(value[0]) && char.IsDigit(otherValue[0]))
                    {
                        result = decimal.Parse(value, CultureInfo.InvariantCulture).CompareTo(decimal.Parse(otherValue, CultureInfo.InvariantCulture));
                        if (result == 0)
                        {
                            result = value.Length.CompareTo(otherValue.Length);
                        }
                    }
                    else
                    {
                        result = string.Compare(value, otherValue, StringComparison.OrdinalIgnoreCase);
                    }
                    if (result != 0)
                    {
                        return result;
                    }
                }
                return matchCollection.Count.CompareTo(otherCollection.Count);
            }

            private static int CountDigitParts(MatchCollection parts)
            {
                // Counts tokens whose first character is a digit, the same test Compare uses to
                // choose numeric comparison.
                return parts.Cast<Match>().Count((Match part) => char.IsDigit(part.Value[0]));
            }
        }
    }

    /// <summary>
    /// Immutable pair of a row and a boolean, read back through Row() and IsAbsolute().
    /// </summary>
    public sealed class IndexedFlag
    {
        private readonly int row;
        private readonly bool absolute;

        public IndexedFlag(int row, bool absolute)
        {
            this.row = row;
            this.absolute = absolute;
        }

        public int Row() { return row; }
        public bool IsAbsolute() { return absolute; }
    }
}
