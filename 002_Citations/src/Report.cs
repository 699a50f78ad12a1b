/*
 * Holds one report as a mutable record. Its text fields default to the shared default string, its
 * status defaults to the first entry of DocumentStatus.Statuses, and it also carries optional
 * dates, an item list, named field values and per-key integer values. The integer values go to
 * text through FormatQuantities and come back through ParseQuantities, which keeps them within the
 * Worksheet height limits. Duplicate gives a copy whose collections can be changed without
 * touching the original.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Localization;

namespace Citations {
public sealed class Report {
    private string _title = StringTable.GetString6();
    private string _author = StringTable.GetString6();
    private string _reviewer = StringTable.GetString6();
    private string _inspector = StringTable.GetString6();
    private string _location = StringTable.GetString6();
    private string _project = StringTable.GetString6();
    private string _contractor = StringTable.GetString6();
    private string _contract = StringTable.GetString6();
    private string _customer = StringTable.GetString6();
    private string _supervisor = StringTable.GetString6();
    private string _address = StringTable.GetString6();
    private string _section = StringTable.GetString6();
    private DateTime? _startDate;
    private DateTime? _endDate;
    private DateTime? _dueDate;
    private string _status = StringTable.GetString151();
    private string _remarks = StringTable.GetString6();
    private List<string> _items = new List<string>();
    /// <summary>
    /// Starts at 0 and changes only through SetRevision; nothing here increments it.
    /// </summary>
    private int _revision;
    private Dictionary<string, string> _fields = new Dictionary<string, string>(StringComparer.Ordinal);
    /// <summary>
    /// Keyed ordinally; values read through ParseQuantities are always within Worksheet.MinHeight
    /// and Worksheet.MaxHeight, but SetQuantities stores whatever it is
    /// given.
    /// </summary>
    private Dictionary<string, int> _quantities = new Dictionary<string, int>(StringComparer.Ordinal);

    public string GetTitle() { return _title; } public void SetTitle(string v) { _title = v; }
    public string GetAuthor() { return _author; } public void SetAuthor(string v) { _author = v; }
    public string GetReviewer() { return _reviewer; } public void SetReviewer(string v) { _reviewer = v; }
    public string GetInspector() { return _inspector; } public void SetInspector(string v) { _inspector = v; }
    public string GetLocation() { return _location; } public void SetLocation(string v) { _location = v; }
    public string GetProject() { return _project; } public void SetProject(string v) { _project = v; }
    public string GetContractor() { return _contractor; } public void SetContractor(string v) { _contractor = v; }
    public string GetContract() { return _contract; } public void SetContract(string v) { _contract = v; }
    public string GetCustomer() { return _customer; } public void SetCustomer(string v) { _customer = v; }
    public string GetSupervisor() { return _supervisor; } public void SetSupervisor(string v) { _supervisor = v; }
    public string GetAddress() { return _address; } public void SetAddress(string v) { _address = v; }
    public string GetSection() { return _section; } public void SetSection(string v) { _section = v; }
    public DateTime? GetStartDate() { return _startDate; } public void SetStartDate(DateTime? v) { _startDate = v; }
    public DateTime? GetEndDate() { return _endDate; } public void SetEndDate(DateTime? v) { _endDate = v; }
    public DateTime? GetDueDate() { return _dueDate; } public void SetDueDate(DateTime? v) { _dueDate = v; }
    public string GetStatus() { return _status; } public void SetStatus(string v) { _status = v; }
    public string GetRemarks() { return _remarks; } public void SetRemarks(string v) { _remarks = v; }
    /// <summary>
    /// Collection getters return the live instances and setters store the caller's instance, so
    /// outside edits change this report directly.
    /// </summary>
    public List<string> GetItems() { return _items; } public void SetItems(List<string> v) { _items = v; }
    public int GetRevision() { return _revision; } public void SetRevision(int v) { _revision = v; }
    public Dictionary<string, string> GetFields() { return _fields; } public void SetFields(Dictionary<string, string> v) { _fields = v; }
    /// <summary>
    /// SetQuantities replaces the integer map, not the string fields.
    /// </summary>
    public Dictionary<string, int> GetQuantities() { return _quantities; } public void SetQuantities(Dictionary<string, int> v) { _quantities = v; }

    /// <summary>
    /// An explicit due date wins; otherwise it is the day after the end date, for example an end of
    /// the 10th gives the 11th at the same time of day, and with neither set the result is null.
    /// </summary>
    public DateTime? GetEffectiveDueDate() {
        DateTime? due = GetDueDate();
        if (due.HasValue) return due;
        DateTime? end = GetEndDate();
        if (!end.HasValue) return null;
        return end.Value.AddDays(1d);
    }

    /// <summary>
    /// Sorting keys ordinally gives the same text for equal maps whatever their insertion order;
    /// values use invariant digits.
    /// </summary>
    public string FormatQuantities() {
        return string.Join(StringTable.GetString154(), GetQuantities()
            .OrderBy(pair => pair.Key, StringComparer.Ordinal)
            .Select(pair => pair.Key + StringTable.GetString59() + pair.Value.ToString(CultureInfo.InvariantCulture)));
    }

    /// <summary>
    /// Splits on ';' and uses the last '=' in each part, so keys may contain '='. Parts with an
    /// empty key, a non-integer value or a value of 0 or less are skipped, and a repeated key keeps
    /// its last value. For example "a=10;b=500;c=x" yields a=30 and b=200.
    /// </summary>
    public static Dictionary<string, int> ParseQuantities(string text) {
        var result = new Dictionary<string, int>(StringComparer.Ordinal);
        foreach (string part in (text ?? StringTable.GetString6()).Split(';')) {
            int separator = part.LastIndexOf('=');
            string key = part.Substring(0, Math.Max(separator, 0)).Trim();
            if (key.Length > 0 && int.TryParse(part.Substring(separator + 1).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) && value > 0) {
                result[key] = Math.Max(Worksheet.MinHeight, Math.Min(Worksheet.MaxHeight, value));
            }
        }
        return result;
    }

    /// <summary>
    /// MemberwiseClone copies every field, including the dates and strings; the list and both
    /// dictionaries are then replaced with fresh copies so edits to the duplicate's collections do
    /// not reach the original.
    /// </summary>
    public Report Duplicate() {
        var copy = (Report)MemberwiseClone();
        copy.SetItems(GetItems().ToList());
        copy.SetFields(new Dictionary<string, string>(GetFields(), StringComparer.Ordinal));
        copy.SetQuantities(new Dictionary<string, int>(GetQuantities(), StringComparer.Ordinal));
        return copy;
    }
}
}
