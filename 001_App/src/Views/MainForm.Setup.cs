/*
 * The other half of MainForm: it builds the act form and carries the entry in and out. The fields
 * follow the act sheet's columns, one section per header band: the number, the text fields, the
 * source field with its pick button and the preset field with its menu, the three dates and the
 * attachments, which are copied into the package folder's documents folder. A field that has a
 * document field name can be linked to a cell. The entry comes in and goes out as a Citations.Report
 * whose named fields hold the links; the preview fills the template from the form's settings, the
 * other entries and this one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using App.Excel;
using App.Text;
using App.Widgets;
using Citations;
using SourceKind = App.Widgets.ValueState;

namespace Views {
    internal sealed partial class MainForm {
        /// <summary>The template settings the preview fills the template with.</summary>
        private readonly Worksheet formSettings;

        /// <summary>The act entries in row order; this entry stands at entryIndex, a new one past the last.</summary>
        private readonly IReadOnlyList<Report> entries;

        private readonly int entryIndex;

        /// <summary>The entry as it came in; what the form does not show passes through unchanged.</summary>
        private readonly Report entry;

        /// <summary>The field of each act sheet column from the first, up to the attachments column.</summary>
        private readonly InputField[] columnFields;

        /// <summary>
        /// entryRow is the entry's row on the act sheet, 0 for a new entry, which is numbered one past
        /// the highest number. packageFolder is null for a workbook never saved; attachments can then
        /// not be added.
        /// </summary>
        public MainForm(Worksheet formSettings, IReadOnlyList<Report> entries, int entryIndex, int entryRow, string packageFolder, string templatePath, Func<string, ValueItem> pickValue)
            : base(entryRow > 0 ? StringPool.GetString937() : StringPool.GetString936()) {
            this.formSettings = formSettings;
            this.entries = entries;
            this.entryIndex = entryIndex;
            this.entryRow = entryRow;
            this.packageFolder = packageFolder;
            this.templatePath = templatePath;
            this.pickValue = pickValue;
            this.entry = entryIndex < entries.Count ? entries[entryIndex].Duplicate() : new Report();
            if (entryIndex >= entries.Count) {
                this.entry.SetRevision(entries.Select(item => item.GetRevision()).DefaultIfEmpty(0).Max() + 1);
            }
            this.sourceLink = this.entry.GetFields().TryGetValue(Page3FileNameKey, out string source) ? source : StringPool.GetString18();
            this.presetLink = this.entry.GetFields().TryGetValue(Page4FileNameKey, out string preset) ? preset : StringPool.GetString18();
            this.linkedValues = new Dictionary<string, string>();
            this.linkedFields = new Dictionary<string, ValueTuple<InputField, WrapPanel, StyledLabel, string>>();
            this.attachments = this.entry.GetItems().ToList();
            object[] values = ExcelReportHelper.GetColumnValues(this.entry);
            this.columnFields = values.Take(16).Select((value, index) => CreateField(value is double serial ? CitationFormatter.FormatDate(DateTime.FromOADate(serial)) : Convert.ToString(value, CultureInfo.CurrentCulture), StringPool.GetString18(), 0)).ToArray();
            this.numberField = this.columnFields[0];
            this.field2 = this.columnFields[1];
            this.field3 = this.columnFields[2];
            this.sourceField = this.columnFields[3];
            this.presetField = this.columnFields[4];
            this.field6 = this.columnFields[5];
            this.field7 = this.columnFields[6];
            this.field8 = this.columnFields[7];
            this.field9 = this.columnFields[8];
            this.field10 = this.columnFields[9];
            this.field11 = this.columnFields[10];
            this.field12 = this.columnFields[11];
            this.field13 = this.columnFields[12];
            this.field14 = this.columnFields[13];
            foreach (InputField field in this.columnFields.Skip(1).Where(field => field != this.field11 && field != this.field12 && field != this.field13)) {
                field.EnableMultiline(4);
            }
            this.field11.AttachDateInputHandlers();
            this.field12.AttachDateInputHandlers();
            this.field13.AttachDateInputHandlers();
            this.pickButton = CreateButton(StringPool.GetString956(), ButtonVariant.Secondary, IconKind.Link, this.ToggleSourceLink);
            this.presetButton = CreateButton(StringPool.GetString1016(), ButtonVariant.Secondary, IconKind.List, this.ShowPresetMenu);
            this.linkLabel = new StyledLabel(StringPool.GetString18(), true) { ForeColor = Theme.BrandGreenDark };
            this.hintLabel = new StyledLabel(StringPool.GetString938(), true);
            this.attachmentList = new OwnerDrawListBox { Height = Theme.ScaleInt(140), SelectionMode = SelectionMode.One };
            this.emptyLabel = new StyledLabel(StringPool.GetString940(), true);
            base.GetScrollPanel().Controls.Add(this.hintLabel);
            // One section per header band of the act sheet; the number, which has no band, opens the first.
            foreach (var (first, last, title) in ExcelReportHelper.GetRegisterBands()) {
                SectionPanel section = new SectionPanel(title, IconKind.Document);
                for (int column = first == 2 ? 1 : first; column <= last; column++) {
                    this.AddColumn(section, column);
                }
                base.GetScrollPanel().Controls.Add(section);
                this.extraSection = section;
            }
            foreach (KeyValuePair<string, string> link in this.entry.GetFields().Where(link => this.linkedFields.ContainsKey(link.Key))) {
                this.linkedValues[link.Key] = link.Value;
            }
            this.refreshTimer = new Timer { Interval = 400 };
            this.refreshTimer.Tick += delegate (object sender, EventArgs e) {
                this.refreshTimer.Stop();
                this.RefreshPreview();
            };
            foreach (InputField field in this.columnFields) {
                field.InnerTextBox().TextChanged += delegate (object sender, EventArgs e) {
                    this.RestartRefreshTimer();
                };
            }
            // The attachments are listed under the entry's number.
            this.numberField.InnerTextBox().TextChanged += delegate (object sender, EventArgs e) {
                this.RefreshAttachments();
            };
            this.preview = new PreviewView(key => false) { Visible = false };
            this.splitter = new SplitterHandle { Visible = false };
            this.splitter.DragMoved += delegate (int left) {
                this.contentWidth = left - base.GetScrollPanel().Left;
                this.OnContentResized();
            };
            base.GetBodyPanel().Controls.Add(this.splitter);
            base.GetBodyPanel().Controls.Add(this.preview);
            this.previewButton = this.AddButton(StringPool.GetString985(), ButtonVariant.Secondary, DialogResult.None, IconKind.Document);
            this.previewButton.Click += delegate (object sender, EventArgs e) {
                if (this.previewVisible || this.EnsureTemplateLoaded()) {
                    this.SetPreviewVisible(!this.previewVisible);
                }
            };
            this.Shown += delegate (object sender, EventArgs e) {
                if (MainForm.previewWasOpen && this.EnsureTemplateLoaded()) {
                    this.SetPreviewVisible(true);
                }
            };
            this.FormClosed += delegate (object sender, FormClosedEventArgs e) {
                this.refreshTimer.Dispose();
            };
            this.UpdateLinkedFields();
            this.UpdateLinkState();
            this.RefreshAttachments();
        }

        /// <summary>
        /// Adds a column's caption and field to its section: the source field with its pick button, the
        /// preset field with its menu button and the link label, a field with a document field name with
        /// its link row, and for the last column the attachments with their buttons.
        /// </summary>
        private void AddColumn(SectionPanel section, int column) {
            section.AddControl(CreateLabel(ExcelReportHelper.GetColumnTitle(column)));
            if (column > this.columnFields.Length) {
                section.AddControl(this.attachmentList);
                section.AddControl(this.emptyLabel);
                section.AddControl(new WrapPanel(
                    new AnimatedButton[] {
                        CreateButton(StringPool.GetString941(), ButtonVariant.Secondary, IconKind.Add, this.AddAttachments),
                        CreateButton(StringPool.GetString942(), ButtonVariant.Danger, IconKind.Delete, this.RemoveSelectedAttachment),
                        CreateButton(StringPool.GetString943(), ButtonVariant.Ghost, null, delegate { this.MoveSelectedAttachment(-1); }),
                        CreateButton(StringPool.GetString944(), ButtonVariant.Ghost, null, delegate { this.MoveSelectedAttachment(1); })
                    }.Select((button, index) => { button.Enabled = index > 0 || this.packageFolder != null; return button; }).ToArray()));
                return;
            }
            InputField field = this.columnFields[column - 1];
            section.AddControl(field);
            if (field == this.sourceField) {
                section.AddControl(new WrapPanel(this.pickButton));
            } else if (field == this.presetField) {
                section.AddControl(new WrapPanel(this.presetButton));
                section.AddControl(this.linkLabel);
            } else if (ExcelReportHelper.GetEntryLinks().FirstOrDefault(link => link.Row == column).Name is string key) {
                section.AddControl(this.CreateLinkRow(field, key, ExcelReportHelper.GetColumnTitle(column)));
            }
        }

        /// <summary>Copies the chosen files into the package's documents folder and lists them by their path there.</summary>
        private void AddAttachments() {
            using (OpenFileDialog dialog = new OpenFileDialog { Multiselect = true, Title = StringPool.GetString945() }) {
                if (dialog.ShowDialog(this) != DialogResult.OK) {
                    return;
                }
                foreach (string file in dialog.FileNames) {
                    this.attachments.Add(FileHelper.CopyIntoFolder(this.packageFolder, ExcelReportHelper.DocumentsFolderName, file));
                }
            }
            this.RefreshAttachments();
            this.RestartRefreshTimer();
        }

        /// <summary>
        /// The number must be a positive whole number and each date, when given, a day.month.year date;
        /// the first fault is the message that keeps the form open.
        /// </summary>
        protected override string Validate() {
            if (!int.TryParse(ReadText(this.numberField), NumberStyles.Integer, CultureInfo.CurrentCulture, out int number) || number <= 0) {
                return StringPool.GetString946() + ExcelReportHelper.GetColumnTitle(1) + StringPool.GetString947();
            }
            foreach (int column in new[] { 11, 12, 13 }) {
                string text = ReadText(this.columnFields[column - 1]);
                if (text.Length > 0 && CitationFormatter.ParseDate(text) == null) {
                    return StringPool.GetString948() + ExcelReportHelper.GetColumnTitle(column) + StringPool.GetString947();
                }
            }
            this.SetCommitted(true);
            return null;
        }

        /// <summary>The entry as the form now holds it, its links among its named fields.</summary>
        internal Report GetEntry() {
            Report result = this.entry.Duplicate();
            for (int column = 1; column <= this.columnFields.Length; column++) {
                ExcelReportHelper.SetColumnText(result, column, ReadText(this.columnFields[column - 1]));
            }
            result.SetItems(this.attachments.ToList());
            result.SetFields(new Dictionary<string, string>(this.linkedValues, StringComparer.Ordinal));
            if (this.sourceLink.Length > 0) {
                result.GetFields()[Page3FileNameKey] = this.sourceLink;
            }
            if (this.presetLink.Length > 0) {
                result.GetFields()[Page4FileNameKey] = this.presetLink;
            }
            return result;
        }

        /// <summary>
        /// Fills the template as the export would for this entry among the others, each key coloured by
        /// where its value comes from; nothing happens while the preview is hidden.
        /// </summary>
        private void RefreshPreview() {
            if (!this.previewVisible || this.templateDocument == null) {
                return;
            }
            List<Report> members = this.entries.ToList();
            int index = Math.Min(this.entryIndex, members.Count);
            if (index < members.Count) {
                members[index] = this.GetEntry();
            } else {
                members.Add(this.GetEntry());
            }
            Dictionary<string, string> values = CitationFormatter.BuildFieldMap(this.formSettings, members, index);
            this.preview.SetDocument(OfficePackageTools.FillTemplateDocument(this.templateDocument, values, new List<string>()), values,
                key => !values.TryGetValue(key, out string value) ? SourceKind.Invalid
                    : value.Trim().Length == 0 || value == Localization.StringTable.GetString197() ? SourceKind.Empty : this.GetSource(key));
        }

        /// <summary>A number picked for a date field is the date it stands for; any other value stays as it is.</summary>
        private static string FormatValue(ValueItem item) {
            return double.TryParse(item.GetValue(), NumberStyles.Float, CultureInfo.CurrentCulture, out double serial) && serial >= 0 && serial < 2958466
                ? CitationFormatter.FormatDate(DateTime.FromOADate(serial)) : item.GetValue();
        }
    }
}
