/*
 * Checks the Citations helpers that need no Excel: name escaping and its round trip, natural
 * ordering, grouping numbers into ranges between sections, and reading rows into coded kinds. Each
 * test compares whole result sequences, so a changed rule shows up as a changed order or a missing
 * item.
 */
using System.Linq;
using Citations;
using Xunit;

public class CitationsCoreTests
{
    [Fact]
    public void NameEscaperRoundTripsPunctuation()
    {
        // A name mixing non-Latin letters, spaces and several punctuation marks; the escaped form
        // must hold no hyphen and must unescape back unchanged.
        const string name = "Кв. 1_2-3/4:5;6,7 _";
        string escaped = NameEscaper.Escape(name);
        Assert.DoesNotContain("-", escaped);
        Assert.Equal(name, NameEscaper.Unescape(escaped));
        // An escaped "a" followed by "_Db" must unescape to "a-b", and text with no escape code
        // unescapes to null, not to itself.
        Assert.Equal("a-b", NameEscaper.Unescape(NameEscaper.Escape("a") + "_Db"));
        Assert.Null(NameEscaper.Unescape("plain"));
    }

    [Fact]
    public void NaturalComparerOrdersByDigitGroupsThenValue()
    {
        // OrderBy is stable and "01" comes before "1" in the input, so the comparer itself must
        // rank "1" first; letters sort before numbers, and "1.2", with more digit groups, sorts
        // after "10".
        var sorted = new[] { "10", "1.2", "b", "2", "01", "A", "1" }.OrderBy(x => x, Numbering.NaturalComparer.Instance);
        Assert.Equal(new[] { "A", "b", "1", "01", "2", "10", "1.2" }, sorted);
    }

    [Fact]
    public void NumberingGroupsNumbersBetweenSectionsAndCountsOn()
    {
        var sections = new[] { new Section("2", 10, 14), new Section("5", 20, 24) };
        // Traced: "6" lies past section 5 (20 to 24) and starts at 25; "3" and "4" fall between
        // the sections and start at 15, after 14; "1" lies below section 2 and starts at 9, before
        // 10.
        var ranges = Numbering.BuildRanges(new[] { "6", "3", "1", "4" }, sections, 1);

        Assert.Equal(new[] { 25, 15, 9 }, ranges.Select(r => r.Start()));
        Assert.Equal(new[] { "6", "3,4", "1" }, ranges.Select(r => string.Join(",", r.Numbers)));
        // Item 009 is trimmed and its number raised by 2 to 010, keeping three digits; NextName
        // takes the numeric maximum 10, not the text maximum "9".
        Assert.Equal("Item 010", Numbering.WithSequence(" Item 009 ", 2));
        Assert.Equal("11", Numbering.NextName(new[] { "2", "10", "9" }));
    }

    [Fact]
    public void RowReaderReadsKindsThatSheetNamesWrite()
    {
        // Expected: "a1" repeats "A1" and is dropped, "B2" with kind "?" is dropped but the later
        // "B2" is kept, the two-cell row is dropped, and a null unit is accepted.
        var rows = RowReader.ReadRows(new[]
        {
            new[] { "A1", " Wall ", "m2", SheetNames.LabelForKind(WorkKind.Demolition).ToLowerInvariant() },
            new[] { "a1", "Again", "m2", SheetNames.LabelForKind(WorkKind.General) },
            new[] { "B2", "Odd", "m", "?" },
            new[] { "B2", "Late", "m", SheetNames.LabelForKind(WorkKind.General) },
            new[] { "C3", "Short" },
            new[] { "D4", "Floor", null, SheetNames.LabelForKind(WorkKind.Installation) },
        });

        Assert.Equal(new[] { "A1:Wall:Demolition", "B2:Late:General", "D4:Floor:Installation" }, rows.Select(r => r.Code() + ":" + r.Name() + ":" + r.Kind()));
    }
}
