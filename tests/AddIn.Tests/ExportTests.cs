/*
 * Exercises the export path: filling .docx templates through OfficePackageTools, merging PDFs with
 * stamped annexes through PdfMerger, and an act export and the template setup dialog run against a
 * live Excel. The Word packages are built by hand as zips holding only the main document part and
 * its relationships, and read back with LINQ to XML; the PDFs are drawn with PdfSharp. The Excel
 * tests swap PanelController's private static Excel field through reflection, and put the previous
 * value back when done. The dialog is driven by a WinForms timer, because opening it does not
 * return until it closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using App.Excel;
using App.Text;
using App.Widgets;
using PdfSharp.Drawing;
using PtoPro.Dialogs;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

public class ExportTests
{
    static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
    const string Rels = "http://schemas.openxmlformats.org/package/2006/relationships";
    const string Words = "one two three four five six seven eight nine ten eleven twelve thirteen fourteen fifteen";

    /// <summary>
    /// A fresh GUID keeps concurrent tests from sharing files; name goes after it, so it can serve
    /// as an extension or, when empty, give a plain folder path.
    /// </summary>
    internal static string Temp(string name) => Path.Combine(Path.GetTempPath(), "export-" + System.Guid.NewGuid().ToString("N") + name);

    /// <summary>
    /// Every run is DejaVu Sans at size 24 half-points, that is 12 pt, the font the layout test
    /// measures lines with.
    /// </summary>
    static string Para(params string[] runs) =>
        "<w:p>" + string.Concat(runs.Select(r => "<w:r><w:rPr><w:rFonts w:ascii=\"DejaVu Sans\"/><w:sz w:val=\"24\"/></w:rPr><w:t xml:space=\"preserve\">" + r + "</w:t></w:r>")) + "</w:p>";

    // A table of two columns (2000 and 4000 wide) whose second cell, or first, holds the given paragraph.
    static string Table(string paragraph, bool inFirstCell = false) =>
        "<w:tbl><w:tblPr/><w:tblGrid><w:gridCol w:w=\"2000\"/><w:gridCol w:w=\"4000\"/></w:tblGrid><w:tr><w:tc>" + (inFirstCell ? paragraph : Para("Label"))
        + "</w:tc><w:tc>" + (inFirstCell ? Para("Label") : paragraph) + "</w:tc></w:tr></w:tbl>";

    /// <summary>
    /// extra is placed after the body content inside w:body, so elements other than paragraphs and
    /// tables can be added.
    /// </summary>
    static string Document(string body, string extra = "") =>
        "<w:document xmlns:w=\"" + W.NamespaceName + "\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><w:body>"
        + body + extra + "</w:body></w:document>";

    /// <summary>
    /// Writes UTF-8 without a byte order mark; relationships are wrapped in the package
    /// relationships root, so callers pass only Relationship elements.
    /// </summary>
    static string MakeDocx(string document, string relationships = "")
    {
        string path = Temp(".docx");
        using (var z = ZipFile.Open(path, ZipArchiveMode.Create))
        {
            foreach (var (name, text) in new[] { ("word/document.xml", document),
                ("word/_rels/document.xml.rels", "<Relationships xmlns=\"" + Rels + "\">" + relationships + "</Relationships>") })
                using (var w = new StreamWriter(z.CreateEntry(name).Open(), new UTF8Encoding(false))) w.Write(text);
        }
        return path;
    }

    static XDocument ReadPart(string path, string part)
    {
        // Throws if the part is absent, since GetEntry then gives null.
        using (var z = ZipFile.OpenRead(path)) using (var s = z.GetEntry(part).Open()) return XDocument.Load(s);
    }

    /// <summary>
    /// Joins every w:t in document order, so a placeholder split across runs reads as one string.
    /// </summary>
    static string Text(XElement e) => string.Concat(e.Descendants(W + "t").Select(t => t.Value));

    [Fact]
    public void FillTemplateCopyFillsPlaceholdersInAndOutOfCellsAndListsMissingKeys()
    {
        // {Number} is split over two runs, so filling has to match text across runs; Absent and
        // Gone have no data, and Gone occurs twice, once in a cell.
        string source = MakeDocx(Document(Para("Act {Nu", "mber} of {Date}, {Absent} {Gone}") + Table(Para("{Works}")) + Table(Para(" {Gone} "))));
        string dest = Temp(".docx");
        var data = new Dictionary<string, string> { ["Number"] = "12", ["Date"] = "5 May", ["Works"] = "first line\nsecond" };

        IReadOnlyList<string> missing = OfficePackageTools.FillTemplateCopy(source, dest, data);

        // Gone is listed once although it occurs twice, and the order is not fixed, hence the
        // sort.
        Assert.Equal(new[] { "Absent", "Gone" }, missing.OrderBy(k => k));
        XDocument doc = ReadPart(dest, "word/document.xml");
        List<XElement> paragraphs = doc.Descendants(W + "p").ToList();
        Assert.Equal("Act 12 of 5 May, {Absent} {Gone}", Text(paragraphs[0]));
        // The value's second line goes into a row of its own below the placeholder's row.
        List<XElement> rows = doc.Descendants(W + "tbl").First().Elements(W + "tr").ToList();
        // The first row keeps its label cell followed by the first line, and the added row holds
        // only the second line.
        Assert.Equal(new[] { "Labelfirst line", "second" }, rows.Select(Text));
        Assert.Contains("{Gone}", Text(doc.Root));
    }

    [Fact]
    public void UnmarkedRemoteRelationshipIsRefusedAndMarkedOneStripped()
    {
        // An external relationship without the marked type has to make FillTemplateCopy throw
        // before the destination file is created.
        const string remote = "<Relationship Id=\"rId9\" Type=\"http://x/image\" Target=\"http://example.org/a.png\" TargetMode=\"External\"/>";
        string refused = MakeDocx(Document(Para("{A}")), remote);
        string dest = Temp(".docx");
        Assert.Throws<InvalidDataException>(() => OfficePackageTools.FillTemplateCopy(refused, dest, new Dictionary<string, string>()));
        Assert.False(File.Exists(dest));

        // rId7 is external but has the marked type, so it and the element referring to it are
        // dropped; rId8 is internal and stays.
        string marked = "<Relationship Id=\"rId7\" Type=\"http://x/" + StringPool.GetString744() + "\" Target=\"http://example.org/b\" TargetMode=\"External\"/>"
            + "<Relationship Id=\"rId8\" Type=\"http://x/styles\" Target=\"styles.xml\"/>";
        string content = "<w:" + StringPool.GetString749() + " r:id=\"rId7\"/>";
        string source = MakeDocx(Document(Para("{A}"), content), marked);

        OfficePackageTools.FillTemplateCopy(source, dest, new Dictionary<string, string> { ["A"] = "a" });

        var ids = ReadPart(dest, "word/_rels/document.xml.rels").Root.Elements().Select(e => (string)e.Attribute("Id"));
        Assert.Equal(new[] { "rId8" }, ids);
        XDocument doc = ReadPart(dest, "word/document.xml");
        Assert.Empty(doc.Descendants(W + StringPool.GetString749()));
        Assert.Equal("a", Text(doc.Root));
    }

    [Fact]
    public void LayoutWrapsALongValueIntoAddedRowsWithinTheColumnWidth()
    {
        XDocument template = XDocument.Parse(Document(Table(Para("{Works}"))));
        var missing = new List<string>();

        // Fills the value into the second, wider cell; inFirst below puts it in the 2000-wide
        // first cell instead.
        XDocument filled = OfficePackageTools.FillTemplateDocument(template, new Dictionary<string, string> { ["Works"] = Words }, missing);
        // In the first of two cells the added rows keep that cell, so every line fits it, and the
        // paragraph setting that the chain drops stays on the last row only.
        string setting = "<w:pPr><w:" + StringPool.gg() + "/></w:pPr>";
        XDocument inFirst = OfficePackageTools.FillTemplateDocument(XDocument.Parse(Document(Table(Para("{Works}").Replace("<w:p>", "<w:p>" + setting), true))),
            new Dictionary<string, string> { ["Works"] = Words }, missing);

        List<XElement> rows = filled.Descendants(W + "tr").ToList();
        // More than two rows shows the words were wrapped across added rows rather than left on
        // one line.
        Assert.True(rows.Count > 2);
        List<string> lines = rows.Select(r => Text(r.Elements(W + "tc").Last())).ToList();
        // Joining the last cell of each row with spaces gives back the value exactly, so no word
        // is lost, repeated or split.
        Assert.Equal(Words, string.Join(" ", lines));
        List<XElement> firstRows = inFirst.Descendants(W + "tr").ToList();
        List<string> firstLines = firstRows.Select(r => Text(r.Elements(W + "tc").First())).ToList();
        Assert.Equal(Words, string.Join(" ", firstLines));
        // Only the last row carries the setting element.
        Assert.Equal(firstRows.Select((r, i) => i == firstRows.Count - 1), firstRows.Select(r => r.Descendants(W + StringPool.gg()).Any()));
        // The first line fits the cell (4000 less the default margins), the others the whole
        // table row (6000 less the margins), which the added rows' single cell spans.
        using (var bitmap = new Bitmap(1, 1)) using (var g = Graphics.FromImage(bitmap)) using (var font = new Font("DejaVu Sans", 12f, GraphicsUnit.Point))
        {
            // Measured in points, then multiplied by 20 to give twips; each line must stay within
            // 94% of the usable width.
            g.PageUnit = GraphicsUnit.Point;
            double Twips(string s) => g.MeasureString(s, font, int.MaxValue, StringFormat.GenericTypographic).Width * 20;
            Assert.True(Twips(lines[0]) <= (4000 - 216) * 0.94);
            Assert.All(lines.Skip(1), l => Assert.True(Twips(l) <= (6000 - 216) * 0.94));
            // Adding the second line's first word to the first line would overflow the cell, so
            // lines are filled as far as they fit before breaking.
            Assert.True(Twips(lines[0] + " " + lines[1].Split(' ')[0]) > (4000 - 216) * 0.94);
            Assert.All(firstLines, l => Assert.True(Twips(l) <= (2000 - 216) * 0.94));
        }
        XElement added = rows[1].Element(W + "tc");
        // Each added row has one cell 6000 twips wide spanning both grid columns.
        Assert.Single(rows[1].Elements(W + "tc"));
        Assert.Equal("6000", (string)added.Element(W + "tcPr").Element(W + "tcW").Attribute(W + "w"));
        Assert.Equal("2", (string)added.Element(W + "tcPr").Element(W + "gridSpan").Attribute(W + "val"));
        Assert.Empty(missing);
    }

    [Fact]
    public void WidthPercentFromTheFieldMapScalesThePlaceholderParagraph()
    {
        XDocument template = XDocument.Parse(Document(Table(Para("{Works}"))));
        // The key derived by ToHeightKey for Works carries 50, the percent applied to the
        // placeholder's paragraph.
        var data = new Dictionary<string, string> { ["Works"] = Words, [Citations.Worksheet.ToHeightKey("Works")] = "50" };

        XDocument filled = OfficePackageTools.FillTemplateDocument(template, data, new List<string>());

        List<XElement> rows = filled.Descendants(W + "tr").ToList();
        // The w:w value on the runs is the character scale; at 50 the characters are half as wide,
        // so more words fit each row.
        Assert.Equal("50", (string)rows[0].Descendants(W + "rPr").Last().Element(W + "w").Attribute(W + "val"));
        // At half width the words need fewer rows than at full width.
        Assert.True(rows.Count < OfficePackageTools.FillTemplateDocument(template, new Dictionary<string, string> { ["Works"] = Words }, new List<string>()).Descendants(W + "tr").Count());
    }

    [Fact]
    public void DefaultTemplateHoldsThePlaceholdersThatTheFieldMapFills()
    {
        // The default template is written under a fresh temp path. Filling it with no data lists
        // every placeholder as missing, and that list must equal the field map's keys.
        string template = FileHelper.EnsureDefaultFile(Temp(""));
        Dictionary<string, string> map = Citations.CitationFormatter.BuildFieldMap(new Citations.Worksheet(), new[] { new Citations.Report() }, 0);

        Assert.Equal(map.Keys.OrderBy(k => k), OfficePackageTools.FillTemplateCopy(template, Temp(".docx"), new Dictionary<string, string>()).OrderBy(k => k));
        // With the full field map, nothing is left missing.
        Assert.Empty(OfficePackageTools.FillTemplateCopy(template, Temp(".docx"), map));
    }

    /// <summary>
    /// Each page gets a rectangle, so it has content but no text; the defaults of 595 by 842 points
    /// are A4.
    /// </summary>
    static string MakePdf(int pages, double width = 595, double height = 842)
    {
        string path = Temp(".pdf");
        using (var doc = new PdfDocument())
        {
            for (int i = 0; i < pages; i++)
            {
                PdfPage page = doc.AddPage();
                page.Width = XUnit.FromPoint(width); page.Height = XUnit.FromPoint(height);
                using (XGraphics g = XGraphics.FromPdfPage(page)) g.DrawRectangle(XPens.Black, 100, 100, 50, 50);
            }
            doc.Save(path);
        }
        return path;
    }

    /// <summary>
    /// Concatenates the decoded content streams of a page, so tests can look for operators in it.
    /// </summary>
    static string Content(PdfPage page) => string.Concat(Enumerable.Range(0, page.Contents.Elements.Count)
        .Select(i => Encoding.ASCII.GetString(page.Contents.Elements.GetDictionary(i).Stream.UnfilteredValue)));

    [Fact]
    public void MergeAppendsStampedAttachmentsAndPadsOddParts()
    {
        string output = Temp(".pdf");

        // Padding is on. The main part and the first annex have odd page counts and get a blank
        // page each; the second annex, with 2 pages, gets none.
        PdfMerger.MergeToPdf(MakePdf(1), new[] { (MakePdf(3, 300, 400), "Annex 1"), (MakePdf(2), "Annex 2") }, output, true);

        using (PdfDocument merged = PdfReader.Open(output, PdfDocumentOpenMode.Import))
        {
            // main 1 + blank, annex 1: 3 + blank, annex 2: 2.
            Assert.Equal(8, merged.PageCount);
            // BT opens a PDF text object. The drawn pages have none, so only the stamp at the
            // start of each annex at indexes 2 and 6 shows one.
            bool[] stamped = merged.Pages.Cast<PdfPage>().Select(p => Content(p).Contains("BT")).ToArray();
            Assert.Equal(new[] { false, false, true, false, false, false, true, false }, stamped);
            Assert.Equal("", Content(merged.Pages[1]).Trim());
            // Index 5 is the blank page padding the first annex, and it takes that annex's 300 by
            // 400 size.
            Assert.Equal(300, merged.Pages[5].MediaBox.Width, 1);
            Assert.Equal(400, merged.Pages[5].MediaBox.Height, 1);
        }
        string unpadded = Temp(".pdf");
        // Without padding the count is just 1 + 3.
        PdfMerger.MergeToPdf(MakePdf(1), new[] { (MakePdf(3), "Annex 1") }, unpadded, false);
        using (PdfDocument merged = PdfReader.Open(unpadded, PdfDocumentOpenMode.Import)) Assert.Equal(4, merged.PageCount);
    }

    // A saved workbook whose act sheet holds one entry in row 3, and whose template settings give the first signer.
    internal static Microsoft.Office.Interop.Excel.Workbook ActWorkbook()
    {
        var workbook = new Microsoft.Office.Interop.Excel.Application().Workbooks.Add();
        // Saved into a new folder of its own, so each call has a separate place on disk for the
        // folders and files the export makes.
        workbook.SaveAs(Path.Combine(Directory.CreateDirectory(Temp("")).FullName, "book.xlsx"));
        ExcelReportHelper.ActivateSheet(workbook, StringPool.GetString635());
        var sheet = (Microsoft.Office.Interop.Excel.Worksheet)workbook.Worksheets[StringPool.GetString635()];
        ((Microsoft.Office.Interop.Excel.Range)sheet.Cells[3, 2]).Value2 = "Act 7";
        Citations.Worksheet settings = ExcelReportHelper.ReadSettings(workbook);
        // Sets the first named template setting and saves the settings back into the workbook.
        settings.SetCell(Citations.Worksheet.AllNames.First(), "Ivanov");
        ExcelReportHelper.SaveSettings(workbook, settings);
        return workbook;
    }

    /// <summary>Runs act with app as the Excel the panel's commands work on, then puts the previous one back.</summary>
    internal static void WithPanelExcel(Microsoft.Office.Interop.Excel.Application app, Action act)
    {
        // The field is static, so the swap affects every caller in the process until the finally
        // block restores it.
        FieldInfo excel = typeof(PanelController).GetField("_application", BindingFlags.NonPublic | BindingFlags.Static);
        object before = excel.GetValue(null);
        excel.SetValue(null, app);
        try { act(); }
        finally { excel.SetValue(null, before); }
    }

    [Fact]
    public void ExportOfAnEntryWritesItsFilledDocxAndReportsThatWordIsMissing()
    {
        var workbook = ActWorkbook();
        string folder = ExcelReportHelper.GetBlankFilePath(workbook);
        // The folders tool; the folder window it opens last can't start off Windows.
        WithPanelExcel(workbook.Application, () => Record.Exception(WorkbookExporter.InitializeWorkbookFolders));
        Assert.True(Directory.Exists(Path.Combine(folder, ExcelReportHelper.DocumentsFolderName)));

        (string text, Tone tone) = ActExport.Run(workbook, new[] { 3 }, ExportMode.PerSheet, true);

        string acts = Path.Combine(folder, ExcelReportHelper.ActsFolderName);
        // The document is named after the entry's text, passed through SanitizeFileName.
        string docx = Path.Combine(acts, Citations.CitationFormatter.SanitizeFileName("Act 7") + ".docx");
        string filled = Text(ReadPart(docx, "word/document.xml").Root);
        Assert.Contains("Act 7", filled);
        Assert.Contains("Ivanov", filled);
        // No brace is left, so every placeholder in the default template got a value.
        Assert.DoesNotContain("{", filled);
        Assert.Empty(Directory.GetFiles(acts, "*.pdf"));
        // No PDF is produced and the result is Danger; the message names the .docx that was kept.
        Assert.Equal(Tone.Danger, tone);
        Assert.Contains(Path.GetFileName(docx), text);
    }
}

// The template setup dialog as the program opens it; it shares PanelController's Excel with the panel tests.
[Collection("Panel")]
public class ExportDialogTests
{
    // Clicks the preview where it shows the key, as a person would.
    static void Press(PreviewView view, string key, MouseButtons button)
    {
        MethodInfo keyAt = typeof(PreviewView).GetMethod("KeyAt", BindingFlags.NonPublic | BindingFlags.Instance);
        // Walks down a vertical line at three quarters of the width and takes the first point that
        // KeyAt maps to key, then calls OnMouseDown there directly.
        System.Drawing.Point at = Enumerable.Range(0, view.ClientSize.Height).Select(y => new System.Drawing.Point(view.ClientSize.Width * 3 / 4, y))
            .First(p => (string)keyAt.Invoke(view, new object[] { p }) == key);
        typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(view, new object[] { new MouseEventArgs(button, 1, at.X, at.Y, 0) });
    }

    // Opens the dialog, picks the cell for the key on the first tick and closes with result on the next.
    static void SetUp(Microsoft.Office.Interop.Excel.Range cell, string key, DialogResult result)
    {
        // Set before the dialog opens, because ShowSettingsDialog does not return until the form
        // closes.
        cell.Application.InputBoxResult = cell;
        int ticks = 0;
        using (var timer = new Timer { Interval = 200 })
        {
            timer.Tick += (s, e) =>
            {
                // Ticks where the topmost visible form is not the settings dialog are skipped
                // without counting.
                if (!(Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible) is SettingsForm form)) return;
                // The first counted tick right-clicks the key's row; the next closes the dialog
                // with result.
                if (ticks++ == 0) Press(form.Preview, key, MouseButtons.Right);
                else form.DialogResult = result;
            };
            timer.Start();
            WorkbookExporter.ShowSettingsDialog();
        }
    }

    [Fact]
    public void TemplateSetupSavesThePickedCellOnOkAndNothingOnCancel()
    {
        var workbook = ExportTests.ActWorkbook();
        var sheet = (Microsoft.Office.Interop.Excel.Worksheet)workbook.Worksheets[1];
        sheet.Range["B2"].Value2 = "Sidorov";
        sheet.Range["B3"].Value2 = "Kuznetsov";
        string key = Citations.Worksheet.AllNames.ElementAt(1);
        ExportTests.WithPanelExcel(workbook.Application, () =>
        {
            // OK after picking B2 must save it; Cancel after picking B3 must leave that saved
            // value as it was.
            SetUp(sheet.Range["B2"], key, DialogResult.OK);
            SetUp(sheet.Range["B3"], key, DialogResult.Cancel);
        });

        Citations.Worksheet saved = ExcelReportHelper.ReadSettings(workbook);
        Assert.Equal("Sidorov", saved.GetCell(key));
        // The settings record which cell the value came from, as the reference GetCellReference
        // gives for B2.
        Assert.Equal(ExcelReportHelper.GetCellReference(sheet.Range["B2"]), saved.Metadata[key]);
        // The first setting written by ActWorkbook survives both runs of the dialog.
        Assert.Equal("Ivanov", saved.GetCell(Citations.Worksheet.AllNames.First()));
        // The defined name taken from StringPool must resolve to a target matching the pattern
        // StringPool gives.
        Assert.Matches(StringPool.GetString299(), ExcelReportHelper.ReadDefinedNameTarget(workbook, StringPool.GetString298()));
    }
}

