/*
 * Holds the named text cells of one worksheet and a fixed catalogue of approvers and recipients
 * whose names and paths serve as cell keys. Multi-line fields live both as a whole text under a
 * prefix key and, once edited by line, as numbered cells whose keys end in a colon and a row
 * index. GetLine reads the numbered cells when any exist and otherwise splits the whole text.
 * SetLine creates the numbered cells from that text and then writes the whole text back. Row
 * heights sit in extra cells and are clamped between MinHeight and MaxHeight, and ResolveReference
 * turns any key into a readable reference.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Localization;

namespace Citations {
    /// <summary>
    /// Immutable description of one signer; the Worksheet catalogue uses Name as a cell key,
    /// Position as its readable reference and Note as its label.
    /// </summary>
    public sealed class Approver {
        private readonly string _name; private readonly string _position; private readonly string _department;
        private readonly bool _isRequired;
        private readonly string _note;
        public Approver(string name, string position, string department, bool isRequired = true, string note = "") {
            _name = name;
            _position = position;
            _department = department;
            _isRequired = isRequired;
            _note = note;
        }
        public string Name => _name;
        public string Position => _position;
        public string Department => _department;
        public bool IsRequired => _isRequired;
        public string Note => _note;
    }
    /// <summary>
    /// Immutable recipient; each one owns two cell keys, built by putting a different string-table
    /// prefix in front of the same Id.
    /// </summary>
    public sealed class Recipient {
        private readonly string _id;
        private readonly string _label;
        private readonly string _suffix;
        public Recipient(string id, string label, string suffix = "") {
            _id = id;
            _label = label;
            _suffix = suffix;
        }
        public string Id => _id;
        public string Label => _label;
        public string Suffix => _suffix;
        public string PrimaryPath => StringTable.GetString112() + Id;
        public string SecondaryPath => StringTable.GetString113() + Id;
    }
    /// <summary>
    /// Instances are mutable and not synchronized; Cells and Metadata are exposed directly, so
    /// callers can bypass SetCell's null handling.
    /// </summary>
    public sealed class Worksheet {
        public const int MinHeight = 30;
        public const int MaxHeight = 200;
        public static readonly IReadOnlyList<Approver> Approvers = new[] {
            new Approver(StringTable.GetString120(), StringTable.GetString121(), StringTable.GetString122(), true, StringTable.GetString6()),
            new Approver(StringTable.GetString123(), StringTable.GetString124(), StringTable.GetString125(), true, StringTable.GetString126()),
            new Approver(StringTable.GetString127(), StringTable.GetString128(), StringTable.GetString125(), true, StringTable.GetString129()),
            new Approver(StringTable.GetString130(), StringTable.GetString131(), StringTable.GetString125(), true, StringTable.GetString129()),
            new Approver(StringTable.GetString132(), StringTable.GetString133(), StringTable.GetString134(), false, StringTable.GetString6()),
            new Approver(StringTable.GetString135(), StringTable.GetString136(), StringTable.GetString137(), false, StringTable.GetString6())
        };
        public static readonly IReadOnlyList<Recipient> Recipients = new[] {
            new Recipient(StringTable.GetString138(), StringTable.GetString139(), StringTable.GetString140()),
            new Recipient(StringTable.GetString141(), StringTable.GetString142(), StringTable.GetString6()),
            new Recipient(StringTable.GetString143(), StringTable.GetString144(), StringTable.GetString6()),
            new Recipient(StringTable.GetString145(), StringTable.GetString146(), StringTable.GetString6()),
            new Recipient(StringTable.GetString147(), StringTable.GetString148(), StringTable.GetString6())
        };
        public static readonly IReadOnlyList<string> FieldKeys = new[] { StringTable.GetString120(), StringTable.GetString123(), StringTable.GetString127(), StringTable.GetString149(), StringTable.GetString150() };
        private readonly Dictionary<string, string> _cells = new Dictionary<string, string>(StringComparer.Ordinal);
        private readonly Dictionary<string, string> _metadata = new Dictionary<string, string>(StringComparer.Ordinal);
        /// <summary>
        /// Yields every approver name first, then each recipient's primary path followed by its
        /// secondary path, in catalogue order.
        /// </summary>
        public static IEnumerable<string> AllNames => Approvers.Select(approver => approver.Name).Concat(Recipients.SelectMany(recipient => new[] { recipient.PrimaryPath, recipient.SecondaryPath }));
        public Dictionary<string, string> Cells => _cells;
        public Dictionary<string, string> Metadata => _metadata;
        /// <summary>
        /// Missing cells read as the same default string that other unset values use, so callers
        /// cannot tell an absent cell from a blank one.
        /// </summary>
        public string GetCell(string name) { return Cells.TryGetValue(name, out var value) ? value : StringTable.GetString6(); }
        public void SetCell(string name, string value) { Cells[name] = value ?? StringTable.GetString6(); }
        public static string BuildKey(string prefix, int suffix) { return prefix + StringTable.GetString61() + suffix.ToString(CultureInfo.InvariantCulture); }
        /// <summary>
        /// Key "wall:3" gives "wall", while "wall:x" is returned unchanged because the suffix is
        /// not an integer, and ":3" is unchanged because a colon at position 0 leaves no base.
        /// </summary>
        public static string GetBaseKey(string key) {
            int separator = key.LastIndexOf(':');
            if (separator <= 0 || !int.TryParse(key.Substring(separator + 1), out int _)) return key;
            return key.Substring(0, separator);
        }
        /// <summary>
        /// Same parsing as GetBaseKey; every key without a valid numeric suffix maps to 0, so
        /// callers treat indexes above 0 as numbered rows.
        /// </summary>
        public static int GetRowIndex(string key) {
            int separator = key.LastIndexOf(':');
            if (separator <= 0 || !int.TryParse(key.Substring(separator + 1), out int index)) return 0;
            return index;
        }
        /// <summary>
        /// Scans every cell, so the cost grows with the sheet size; a SortedDictionary returns rows
        /// in ascending index order and skips missing indexes.
        /// </summary>
        public SortedDictionary<int, string> GetRowValues(string prefix) {
            var rows = new SortedDictionary<int, string>();
            foreach (KeyValuePair<string, string> cell in Cells) {
                if (GetBaseKey(cell.Key) == prefix && GetRowIndex(cell.Key) > 0) rows[GetRowIndex(cell.Key)] = cell.Value;
            }
            return rows;
        }
        public string GetLine(string prefix, int line, int total) {
            SortedDictionary<int, string> rows = GetRowValues(prefix);
            if (rows.Count > 0) return rows.TryGetValue(line, out var stored) ? stored : StringTable.GetString6();
            string[] lines = GetCell(prefix).Replace(StringTable.GetString114(), StringTable.GetString115()).Split('\n');
            if (line < total) {
                if (line > lines.Length) return StringTable.GetString6();
                return lines[line - 1];
            }
            return string.Join(StringTable.GetString115(), lines.Skip(line - 1));
        }
        /// <summary>
        /// Order matters here: all total rows are first copied from the whole text, because after
        /// the single write below GetRowValues would be non-empty and GetLine would stop reading
        /// the unsplit text, losing the other lines.
        /// </summary>
        public void SetLine(string prefix, int line, string value, int total) {
            if (GetRowValues(prefix).Count == 0) {
                List<string> existing = Enumerable.Range(1, total).Select(index => GetLine(prefix, index, total)).ToList();
                for (int row = 1; row <= total; row++) Cells[BuildKey(prefix, row)] = existing[row - 1];
            }
            Cells[BuildKey(prefix, line)] = value ?? StringTable.GetString6();
            // Rebuilds the whole text from the rows in index order and drops trailing blank rows,
            // always keeping at least one. Rows "a", "b", " " therefore store only "a" and "b".
            List<string> rows = GetRowValues(prefix).Values.ToList();
            while (rows.Count > 1 && rows[rows.Count - 1].Trim().Length == 0) rows.RemoveAt(rows.Count - 1);
            Cells[prefix] = string.Join(StringTable.GetString115(), rows);
        }
        /// <summary>
        /// Removes only numbered cells and their metadata, and keeps the whole-text cell under the
        /// prefix itself. ToList takes a snapshot first because removing entries while enumerating
        /// the dictionary would throw.
        /// </summary>
        public void ClearRow(string prefix) {
            foreach (string key in Cells.Keys.Where(key => GetBaseKey(key) == prefix && GetRowIndex(key) > 0).ToList()) {
                Cells.Remove(key);
                Metadata.Remove(key);
            }
        }
        public static string ToHeightKey(string key) { return key + StringTable.GetString116(); }
        public static bool IsHeightKey(string key) { return key.EndsWith(StringTable.GetString116(), StringComparison.Ordinal); }
        /// <summary>
        /// Missing, non-numeric, zero or negative values read as null (no custom height). Other
        /// values are clamped, so a stored 500 reads as 200 and a stored 10 reads as 30.
        /// </summary>
        public int? GetRowHeight(string key) {
            if (!int.TryParse(GetCell(ToHeightKey(key)), NumberStyles.Integer, CultureInfo.InvariantCulture, out int height) || height <= 0) return null;
            return Math.Max(MinHeight, Math.Min(MaxHeight, height));
        }
        /// <summary>
        /// A null height deletes the height cell rather than storing a value, so GetRowHeight then
        /// returns null.
        /// </summary>
        public void SetRowHeight(string key, int? height) {
            if (height.HasValue) {
                Cells[ToHeightKey(key)] = Math.Max(MinHeight, Math.Min(MaxHeight, height.Value)).ToString(CultureInfo.InvariantCulture);
                return;
            }
            Cells.Remove(ToHeightKey(key));
        }
        /// <summary>
        /// Matches the key's base against approver names first, then against recipient primary
        /// paths only; the ?? chain falls through only when no match is found or the matched value
        /// is null.
        /// </summary>
        public static string ResolveLabel(string key) {
            return Approvers.FirstOrDefault(approver => approver.Name == GetBaseKey(key))?.Note
                ?? Recipients.FirstOrDefault(recipient => recipient.PrimaryPath == GetBaseKey(key))?.Suffix
                ?? StringTable.GetString6();
        }
        /// <summary>
        /// Recursive: a height key resolves the key with its last character removed and adds a
        /// suffix, a numbered key resolves its base and appends the row index, and then approvers
        /// win over recipients. Unknown keys come back unchanged.
        /// </summary>
        public static string ResolveReference(string key) {
            if (IsHeightKey(key)) return ResolveReference(key.Substring(0, key.Length - 1)) + StringTable.GetString117();
            if (GetRowIndex(key) > 0) return ResolveReference(GetBaseKey(key)) + StringTable.GetString118() + GetRowIndex(key).ToString();
            Approver approver = Approvers.FirstOrDefault(item => item.Name == key);
            if (approver != null) return approver.Position;
            Recipient recipient = Recipients.FirstOrDefault(item => item.PrimaryPath == key || item.SecondaryPath == key);
            if (recipient != null) return recipient.Label + (key == recipient.SecondaryPath ? StringTable.GetString119() : StringTable.GetString6());
            return key;
        }
    }
    /// <summary>
    /// The string constants and the Statuses list are independent values; Statuses comes from the
    /// string table.
    /// </summary>
    public static class DocumentStatus {
        public const string Draft = "черновик";
        public const string SupervisionCalled = "технадзор вызван"; public const string Signed = "подписан";
        public static readonly IReadOnlyList<string> Statuses = new[] { StringTable.GetString151(), StringTable.GetString152(), StringTable.GetString153() };
    }
    /// <summary>
    /// Pairs a text with an IssueSeverity value; both are fixed at construction.
    /// </summary>
    public sealed class Annotation {
        private readonly IssueSeverity _owner;
        private readonly string _text;
        public Annotation(IssueSeverity owner, string text) {
            _owner = owner;
            _text = text;
        }
        public IssueSeverity Owner => _owner;
        public string Text => _text;
    }
}
