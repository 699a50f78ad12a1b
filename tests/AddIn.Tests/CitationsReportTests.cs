/*
 * Tests CitationFormatter's date parsing, key numbering, entry checks and field map, and Report's
 * quantity string, all on Report objects built in memory. Entry fills the title, people, section
 * and dates, so each test changes only the field it means to break.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Citations;
using Xunit;

public class CitationsReportTests
{
    static Report Entry(string title, string author, DateTime? start, DateTime? end)
    {
        var report = new Report();
        report.SetTitle(title);
        report.SetAuthor(author);
        report.SetReviewer("Reviewer");
        report.SetInspector("Inspector");
        report.SetSection("Section 1");
        report.SetStartDate(start);
        report.SetEndDate(end);
        return report;
    }

    [Fact]
    public void ParseDateReadsDayMonthYearAndFormatDatePrintsIt()
    {
        // Dates are read day first, with . / and - mixed freely and surrounding spaces trimmed; a
        // two-digit year 24 reads as 2024. An impossible day of the month, a 29th of February in a
        // non-leap year, and year-first text all give null.
        Assert.Equal(new DateTime(2024, 3, 5), CitationFormatter.ParseDate(" 5/3/24 "));
        Assert.Equal(new DateTime(2024, 2, 1), CitationFormatter.ParseDate("1-2.2024"));
        Assert.Equal("05.03.2024", CitationFormatter.FormatDate(CitationFormatter.ParseDate("05.03.2024")));
        Assert.Null(CitationFormatter.ParseDate("31.04.2024"));
        Assert.Null(CitationFormatter.ParseDate("29.02.2023"));
        Assert.Null(CitationFormatter.ParseDate("2024-03-05"));
    }

    [Fact]
    public void GenerateUniqueKeyNumbersOnFromTheLastTitledEntry()
    {
        // The last entry has an empty title, so numbering continues from the last titled one,
        // Rapor 010, to 011 with its padding kept; Act 99 shows the number may grow a digit.
        var list = new[] { Entry("Rapor 009", "Ali", null, null), Entry("Rapor 010", "Veli", null, null), Entry("", "Ali", null, null) };
        Assert.Equal("Rapor 011", CitationFormatter.GenerateUniqueKey(list, " ali"));
        Assert.Equal("Act 100", CitationFormatter.GenerateUniqueKey(new[] { Entry("Act 99", "x", null, null) }, "y"));
    }

    [Fact]
    public void ValidateEntryFlagsEachMissingOrWrongField()
    {
        var first = Entry("A-1", "Ali", new DateTime(2024, 3, 1), new DateTime(2024, 3, 10));
        var second = Entry("A-2", "ali ", null, new DateTime(2024, 3, 20));
        // The second author differs from the first only in case and spaces, and its start date is
        // empty; neither is flagged for the entry at index 1.
        Assert.Empty(CitationFormatter.ValidateEntry(new[] { first, second }, 1, path => true));

        // Then a blank reviewer, an end date earlier than the first entry's end, and one
        // attachment the existence check refuses each give one issue, in that order; the
        // attachment message names the file without its folder.
        second.SetReviewer(" ");
        second.SetEndDate(new DateTime(2024, 3, 5));
        second.SetItems(new List<string> { "present.pdf", @"docs/missing.pdf" });
        var issues = CitationFormatter.ValidateEntry(new[] { first, second }, 1, path => path == "present.pdf");

        Assert.Equal(new[] { IssueSeverity.Reviewer, IssueSeverity.EndDate, IssueSeverity.Attachment }, issues.Select(i => i.Owner).ToArray());
        Assert.Contains("missing.pdf", issues[2].Text);
        Assert.DoesNotContain("docs", issues[2].Text);
        Assert.Equal(3, CitationFormatter.BuildDiagnostics(new[] { first, second }, 1, path => path == "present.pdf").Count);
    }

    [Fact]
    public void ParseQuantitiesSkipsBadPairsClampsAndReadsFormatQuantitiesBack()
    {
        // Traced: c=x is not a number, =5 and " =6" have blank keys, and d=0 is zero, so all four
        // are dropped; b=500 is clamped to 200; a=40 replaces a=10; k=v=70 splits at its last '=',
        // giving key "k=v".
        var parsed = Report.ParseQuantities("a=10;b=500;c=x;=5; =6;d=0;k=v=70;a=40");
        Assert.Equal(new Dictionary<string, int> { ["a"] = 40, ["b"] = 200, ["k=v"] = 70 }, parsed);

        var report = new Report();
        report.SetQuantities(parsed);
        // FormatQuantities must write a string that ParseQuantities reads back to the same map.
        Assert.Equal(parsed, Report.ParseQuantities(report.FormatQuantities()));
    }

    [Fact]
    public void WorksheetLinesAndHeightsReachTheFieldMap()
    {
        var sheet = new Worksheet();
        string key = Worksheet.FieldKeys[0];
        sheet.SetCell(key, "one\ntwo\nthree");
        sheet.SetLine(key, 2, "TWO", 3);
        sheet.SetLine(key, 3, " ", 3);
        Assert.Equal("one\nTWO", sheet.GetCell(key));
        Assert.Equal("TWO", sheet.GetLine(key, 2, 3));

        sheet.SetCell(Worksheet.ToHeightKey(key), "500");
        var map = CitationFormatter.BuildFieldMap(sheet, new[] { new Report() }, 0);
        Assert.Equal("200", map[Worksheet.ToHeightKey(key)]);
        Assert.Equal("TWO", map[Worksheet.BuildKey(key, 2)]);
    }
}
