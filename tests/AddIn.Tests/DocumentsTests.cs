using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App.Excel;
using App.Text;
using App.Widgets;
using Citations;
using Views;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

// The document page's actions as the program runs them once the page's licence check has let them
// through, on workbooks of the Excel stand-in; dialogs are answered by a timer, as a person would.
[Collection("Panel")]
public class DocumentsTests : IDisposable
{
    /// <summary>
    /// If the private static field is renamed, GetField returns null and the GetValue call on the
    /// next line throws as soon as the test class is built.
    /// </summary>
    private static readonly FieldInfo ExcelField = typeof(PanelController).GetField("_application", BindingFlags.NonPublic | BindingFlags.Static);
    /// <summary>
    /// Field initialisers run before the constructor body, so this holds the application in use
    /// before the test replaced it.
    /// </summary>
    private readonly object previous = ExcelField.GetValue(null);
    private readonly Excel.Application app = new Excel.Application();
    private readonly Excel.Workbook book;

    public DocumentsTests()
    {
        book = app.Workbooks.Add();
        ExcelField.SetValue(null, app);
    }

    public void Dispose() => ExcelField.SetValue(null, previous);

    private Excel.Worksheet Acts => (Excel.Worksheet)book.Worksheets[StringPool.GetString635()];

    private object Cell(int row, int column) => ((Excel.Range)Acts.Cells[row, column]).Value2;

    /// <summary>
    /// Reads a private instance field by name; the cast fails if its type is not T.
    /// </summary>
    private static T Part<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

    /// <summary>Runs act while a timer fills the dialog of type T that it opens and confirms it, or closes it for a null fill.</summary>
    private static void Answering<T>(Action<T> fill, Action act) where T : Form
    {
        using (var timer = new Timer { Interval = 100 })
        {
            timer.Tick += (s, e) =>
            {
                // Stops at the first visible form of type T, so each call handles one dialog. A
                // null fill closes it; otherwise the private HandleConfirmClick runs with a null
                // sender.
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form == null) return;
                timer.Stop();
                if (fill == null) { form.Close(); return; }
                fill(form);
                typeof(Dialogs.BaseDialog).GetMethod("HandleConfirmClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
            };
            timer.Start();
            act();
        }
    }

    private static void Fill(MainForm form, params string[] texts)
    {
        // Each text is "fieldName=value", split at the first '=', so a value may hold '=' itself;
        // the name is a private InputField of the form.
        foreach (var (name, text) in texts.Select(t => (t.Split('=')[0], t.Substring(t.IndexOf('=') + 1))))
            Part<InputField>(form, name).Text = text;
    }

    private void AddEntries(params (string Title, string Group)[] entries)
    {
        // Revisions number the entries 1, 2, ... in call order, and the group is stored as the
        // author.
        int number = 1;
        foreach (var (title, group) in entries)
        {
            var report = new Report();
            report.SetRevision(number++);
            report.SetTitle(title);
            report.SetAuthor(group);
            ExcelReportHelper.WriteEntry(book, 0, report);
        }
    }

    private string[] Titles() => ExcelReportHelper.ReadEntries(book).Select(r => r.GetTitle()).ToArray();

    [Fact]
    public void TheActFormAddsAnEntryToANewActSheetOnlyWhenConfirmed()
    {
        // Closing the form must leave the workbook without the entries sheet.
        Answering<MainForm>(null, () => PanelController.EditEntry(0));
        Assert.DoesNotContain(book.Worksheets.Cast<Excel.Worksheet>(), s => s.Name == StringPool.GetString635());

        // The field numbers match the columns: field2 goes to column 2, field3 to column 3 and
        // field11 to column 11, where the date is stored as an OLE Automation number. Row 2 holds
        // a heading and row 3 the entry with revision 1; the listed entry's id is 3, the same as
        // its row.
        Answering<MainForm>(form => Fill(form, "field2=Walls", "field3=Block A", "field11=01.02.2024"), () => PanelController.EditEntry(0));

        Assert.Equal(StringPool.GetString645(), Cell(2, 1));
        Assert.Equal(new object[] { 1d, "Walls", "Block A" }, new[] { Cell(3, 1), Cell(3, 2), Cell(3, 3) });
        Assert.Equal(new DateTime(2024, 2, 1).ToOADate(), Cell(3, 11));
        var listed = FileLookup.Load(app).GetSections().Single();
        Assert.Equal((3, "Block A", "Walls"), (listed.GetEntry().GetId(), listed.GetEntry().GetName(), listed.GetEntry().GetKey()));
    }

    [Fact]
    public void EditingRewritesTheEntrysRowAndKeepsALinkedFieldAsAReference()
    {
        AddEntries(("Walls", "A"), ("Roof", "A"));
        var source = (Excel.Worksheet)book.Worksheets[1];
        source.Range["B5"].Value2 = "from the cell";
        app.InputBoxResult = source.Range["B5"];
        string key = ExcelReportHelper.GetEntryLinks().First(link => link.Row == 6).Name;

        Answering<MainForm>(form =>
        {
            Fill(form, "field2=Floors");
            form.GetType().GetMethod("PickLinkedValue", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { key });
        }, () => PanelController.EditEntry(4));

        Assert.Equal(new[] { "Walls", "Floors" }, Titles());
        // The linked field is written to column 6 of row 4 as a formula referring to the source
        // cell, with the sheet name quoted or not. Read back, the location is the cell's text and
        // the field value is the formula without its '='.
        Assert.Matches("^='?" + source.Name + "'?!\\$B\\$5$", (string)((Excel.Range)Acts.Cells[4, 6]).Formula);
        Report edited = ExcelReportHelper.ReadEntries(book)[1];
        Assert.Equal("from the cell", edited.GetLocation());
        Assert.Equal(((string)((Excel.Range)Acts.Cells[4, 6]).Formula).Substring(1), edited.GetFields()[key]);
    }

    [Fact]
    public void TheFormStaysOpenOnABadNumberOrDate()
    {
        using (var form = new MainForm(new Citations.Worksheet(), new Report[0], 0, 0, null, "", null))
        {
            // NonPublic only, so this picks the form's own parameterless Validate rather than the
            // public Validate every ContainerControl has.
            MethodInfo validate = typeof(MainForm).GetMethod("Validate", BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
            // The number field starts at 1. A non-number, then an impossible day of the month,
            // must each give a non-null result and leave the form uncommitted; a valid date gives
            // null and commits it.
            Assert.Equal("1", Part<InputField>(form, "numberField").Text);
            Fill(form, "numberField=x");
            Assert.NotNull(validate.Invoke(form, null));
            Fill(form, "numberField=2", "field12=31.02.2024");
            Assert.NotNull(validate.Invoke(form, null));
            Assert.False(form.IsCommitted());
            Fill(form, "field12=28.02.2024");
            Assert.Null(validate.Invoke(form, null));
            Assert.True(form.IsCommitted());
        }
    }

    [Fact]
    public void DeletingRemovesTheEntriesRowsAndMovingShiftsARowIntoItsGroup()
    {
        AddEntries(("one", "A"), ("two", "A"), ("three", "B"), ("four", "B"));
        // Rows 3 to 6 hold one, two, three and four; afterwards only "two", from row 4, must be
        // gone.
        PanelController.DeleteEntries(new[] { 4, 2 });
        Assert.Equal(new[] { "one", "three", "four" }, Titles());

        // "four", now in row 5, moves to row 3 and takes the group "a" as given, though it differs
        // from "A" only in case. Moving it again with null and "B" puts it last, and row 2 keeps
        // its heading.
        PanelController.MoveEntry(5, 3, "a");
        Assert.Equal(new[] { "four", "one", "three" }, Titles());
        Assert.Equal(new[] { "a", "A", "B" }, ExcelReportHelper.ReadEntries(book).Select(r => r.GetAuthor()));

        PanelController.MoveEntry(3, null, "B");
        Assert.Equal(new[] { "one", "three", "four" }, Titles());
        Assert.Equal(StringPool.GetString646(), Cell(2, 2));
    }

    [Fact]
    public void TheCheckFlagsMissingFieldsAndAttachmentsOutsideThePackageFolder()
    {
        // The book is saved in folder, and the attachments live under a subfolder of it.
        // "docs/here.pdf" resolves there, while "../outside.pdf" reaches a file that exists but is
        // still reported missing because it lies outside that subfolder.
        string folder = Path.Combine(Path.GetTempPath(), "docs-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(folder, StringPool.GetString366(), "docs"));
        File.WriteAllText(Path.Combine(folder, StringPool.GetString366(), "docs", "here.pdf"), "x");
        File.WriteAllText(Path.Combine(folder, "outside.pdf"), "x");
        book.SaveAs(Path.Combine(folder, "book.xlsx"));
        var report = new Report();
        report.SetRevision(1);
        report.SetTitle("Walls");
        report.SetItems(new[] { Path.Combine("docs", "here.pdf"), Path.Combine("docs", "gone.pdf"), Path.Combine("..", "outside.pdf") }.ToList());
        ExcelReportHelper.WriteEntry(book, 0, report);

        var problems = FileLookup.Check(book);

        // Missing builds the message the check gives for a file; problems are matched by their
        // endings, so any prefix the check adds is left open.
        string Missing(string file) => Localization.StringTable.GetString178() + file + Localization.StringTable.GetString179();
        Assert.Contains(problems, p => p.EndsWith(Localization.StringTable.GetString168()));
        Assert.Contains(problems, p => p.EndsWith(Missing("gone.pdf")));
        Assert.Contains(problems, p => p.EndsWith(Missing("outside.pdf")));
        Assert.DoesNotContain(problems, p => p.EndsWith(Missing("here.pdf")));
        // The same missing-file message must also reach the listed section's issues.
        Assert.Contains(Missing("gone.pdf"), FileLookup.Load(app).GetSections().Single().GetIssues());
    }

    [Fact]
    public void AnAttachmentIsCopiedUnderAFreeNameUnlessTheSameFileIsThere()
    {
        string root = Path.Combine(Path.GetTempPath(), "docs-" + Guid.NewGuid().ToString("N"));
        string first = Path.Combine(root, "a", "plan.pdf"), second = Path.Combine(root, "b", "plan.pdf");
        Directory.CreateDirectory(Path.GetDirectoryName(first));
        Directory.CreateDirectory(Path.GetDirectoryName(second));
        File.WriteAllText(first, "one");
        File.WriteAllText(second, "two");
        string docs = ExcelReportHelper.DocumentsFolderName, kept = Path.Combine(docs, "plan.pdf");

        // A copy keeps its file name under docs and is returned as a path relative to root.
        // Copying the same source again returns that path, while a different file with the same
        // name gets another name and leaves the first copy's content untouched.
        Assert.Equal(kept, FileHelper.CopyIntoFolder(root, docs, first));
        Assert.Equal(kept, FileHelper.CopyIntoFolder(root, docs, first));
        string copied = FileHelper.CopyIntoFolder(root, docs, second);

        Assert.NotEqual(kept, copied);
        Assert.Equal("two", File.ReadAllText(Path.Combine(root, copied)));
        Assert.Equal("one", File.ReadAllText(Path.Combine(root, kept)));
    }

    [Fact]
    public void TheObjectDataDialogKeepsWhatIsConfirmed()
    {
        // The approver field starts with a cell reference in Metadata. After typed text is
        // confirmed, the text is saved with CRLF turned into LF, and the reference must be
        // removed.
        string approver = Citations.Worksheet.Approvers[1].Name, recipient = Citations.Worksheet.Recipients[0].SecondaryPath;
        var settings = ExcelReportHelper.ReadSettings(book);
        settings.Metadata[approver] = "'Sheet1'!$A$1";

        Answering<ConfigDialog>(dialog =>
        {
            var fields = Part<System.Collections.Generic.Dictionary<string, InputField>>(dialog, "fields");
            fields[approver].Text = "Ivanov\r\nengineer";
            fields[recipient].Text = "Office";
        }, () => PanelController.EditObjectData(book, settings));

        var saved = ExcelReportHelper.ReadSettings(book);
        Assert.Equal(("Ivanov\nengineer", "Office"), (saved.GetCell(approver), saved.GetCell(recipient)));
        Assert.False(saved.Metadata.ContainsKey(approver));
    }
}
