/*
 * Implements the fill form's field linking, preset choice, attachment list and side preview. A
 * field can be linked to an item returned by the pickValue callback: the item's title is stored in
 * sourceLink, presetLink or linkedValues, the field turns read-only, and a label shows the link
 * until it is removed. Attachments are kept as a list of paths that is redrawn after each change,
 * and removals restart refreshTimer. The preview can be shown only after the template loads;
 * toggling it widens or narrows the form by the preview and splitter widths, and OnContentResized
 * lays the parts side by side.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using App.Dialogs;
using App.Excel;
using App.Text;
using App.Widgets;
using PtoPro.Dialogs;
using SourceKind = App.Widgets.ValueState;

namespace Views {
    internal sealed partial class MainForm : Dialogs.BaseDialog {
        /// <summary>
        /// These are the fixed choices that ShowPresetMenu offers, in this order.
        /// </summary>
        private static readonly string[] presets = new string[] {
            StringPool.GetString115(), StringPool.GetString1021(), StringPool.GetString1022(), StringPool.GetString1023(), StringPool.GetString1024(), StringPool.GetString1025(), StringPool.GetString1026(), StringPool.GetString1027(), StringPool.GetString1028(), StringPool.GetString1029(), StringPool.GetString1030()
        };

        internal const string Page3FileNameKey = "АОСР.П3.ИмяФайла";

        internal const string Page4FileNameKey = "АОСР.П4.ИмяФайла";

        /// <summary>
        /// The click is forwarded to onClick without the sender or the event arguments.
        /// </summary>
        private static AnimatedButton CreateButton(string text, ButtonVariant variant, IconKind? icon, Action onClick) {
            AnimatedButton button = new AnimatedButton(text, variant, icon) {
                Tag = StringPool.GetString28()
            };
            button.Click += delegate (object sender, EventArgs e) {
                onClick();
            };
            return button;
        }

        /// <summary>
        /// Converts a DPI-scaled pixel size back to unscaled units by dividing by Theme.DpiScale
        /// and rounding; for example, 900 at scale 1.5 gives 600.
        /// </summary>
        internal static int UnscaleValue(int value) {
            return (int)Math.Round(value / Theme.DpiScale);
        }

        private SourceKind GetSource(string key) {
            return SettingsForm.GetSourceKind(key, this.formSettings);
        }

        private readonly int entryRow;

        /// <summary>
        /// Attachment paths are resolved against this folder when checking whether their files
        /// exist.
        /// </summary>
        private readonly string packageFolder;

        /// <summary>
        /// Takes a prompt and returns the chosen item or null. When the callback itself is null,
        /// the = shortcut and PickValue do nothing.
        /// </summary>
        private readonly Func<string, ValueItem> pickValue;

        private readonly InputField numberField;

        private readonly InputField field2;

        private readonly InputField field3;

        private readonly InputField sourceField;

        private readonly InputField presetField;

        private readonly InputField field6;

        private readonly InputField field7;

        private readonly InputField field8;

        private readonly InputField field9;

        private readonly InputField field10;

        private readonly InputField field11;

        private readonly InputField field12;

        private readonly InputField field13;

        private readonly InputField field14;

        private readonly AnimatedButton pickButton;

        private readonly AnimatedButton presetButton;

        private readonly StyledLabel linkLabel;

        private readonly StyledLabel hintLabel;

        private readonly SegmentedTabBar tabBar;

        private readonly OwnerDrawListBox attachmentList;

        private readonly List<string> attachments;

        private readonly StyledLabel emptyLabel;

        /// <summary>
        /// Holds the title of the item the source field is linked to. Any non-zero length counts as
        /// linked and makes the field read-only.
        /// </summary>
        private string sourceLink;

        /// <summary>
        /// Follows the same rule as sourceLink, for the preset field.
        /// </summary>
        private string presetLink;

        private bool numberEdited;

        /// <summary>
        /// Maps a key to the picked title. A key's presence here is what marks its field as linked.
        /// </summary>
        private readonly Dictionary<string, string> linkedValues;

        /// <summary>
        /// For each key it holds the field, its hidden link row, the row's label and the picker
        /// prompt, all registered by CreateLinkRow.
        /// </summary>
        private readonly Dictionary<string, ValueTuple<InputField, WrapPanel, StyledLabel, string>> linkedFields;

        private readonly SectionPanel extraSection;

        private readonly Timer refreshTimer;

        /// <summary>
        /// Loaded lazily by EnsureTemplateLoaded; while it is null the preview cannot be shown.
        /// </summary>
        private XDocument templateDocument;

        private readonly string templatePath;

        private readonly PreviewView preview;

        private bool previewVisible;

        private readonly AnimatedButton previewButton;

        /// <summary>
        /// Because it is static, the last preview state is shared by every instance of the form.
        /// </summary>
        private static bool previewWasOpen;

        private readonly SplitterHandle splitter;

        /// <summary>
        /// Holds the scroll panel width remembered across preview toggles; it is the preferred
        /// content width while the preview is visible.
        /// </summary>
        private int contentWidth;

        private int previewWidth;

        private string currentPage;

        private int pageNumber;

        private bool committed;

        /// <summary>Перезапускает таймер обновления.</summary>
        private void RestartRefreshTimer() {
            // Calling Stop and then Start resets the interval, so the tick is pushed back after
            // every call and a burst of changes ends in one tick.
            this.refreshTimer.Stop();
            this.refreshTimer.Start();
        }

        /// <summary>
        /// Only the first character is upper-cased; an empty text is returned unchanged, and a null
        /// text throws.
        /// </summary>
        private static string Capitalize(string text) {
            if (text.Length == 0) {
                return text;
            }
            return char.ToUpper(text[0]) + text.Substring(1);
        }

        private void ScrollToControl(Control control) {
            Control child = control;
            // Climbs to the ancestor that is a direct child of the scroll panel. If the control is
            // not inside the panel, the loop ends at the top and nothing scrolls.
            while (child.Parent != null && child.Parent != base.GetScrollPanel()) {
                child = child.Parent;
            }
            if (child.Parent != base.GetScrollPanel()) {
                return;
            }
            base.GetScrollPanel().ScrollIntoView(child, child.RectangleToClient(control.RectangleToScreen(control.ClientRectangle)));
        }

        /// <summary>
        /// Reports the sizes in unscaled units, followed by 1 or 0 for preview visibility. While
        /// the preview is hidden, the body's inner width and the remembered preview width are used
        /// instead of the live values.
        /// </summary>
        public string GetSavedSize() {
            int width = this.previewVisible ? base.GetScrollPanel().Width : base.GetContentWidth();
            int sideWidth = this.previewVisible ? this.preview.Width : this.previewWidth;
            return string.Format(StringPool.GetString987(), MainForm.UnscaleValue(width), MainForm.UnscaleValue(this.Height), MainForm.UnscaleValue(sideWidth), this.previewVisible ? 1 : 0);
        }

        /// <summary>
        /// Caches the parsed template, so later calls return true at once. On failure the message
        /// is shown, the field stays null, and the next call tries again.
        /// </summary>
        private bool EnsureTemplateLoaded() {
            if (this.templateDocument != null) {
                return true;
            }
            try {
                this.templateDocument = OfficePackageTools.LoadDocumentPart(this.templatePath);
                return true;
            } catch (Exception ex) {
                MessageBoxes.ShowMessage(this, StringPool.GetString988() + ex.Message + StringPool.GetString989(), StringPool.GetString990(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1, Array.Empty<string>());
                return false;
            }
        }

        internal void SetPreviewVisible(bool visible) {
            // Nothing happens until the template is loaded or when the state would not change. The
            // new state is stored in the static field before the layout runs with redraw
            // suspended.
            if (this.templateDocument == null || visible == this.previewVisible) {
                return;
            }
            MainForm.previewWasOpen = visible;
            WindowNative.RunWithRedrawSuspended(this, () => {
                this.ApplyPreviewVisible(visible);
            });
        }

        private void ApplyPreviewVisible(bool visible) {
            // Uses the form's screen once its handle exists, and otherwise the screen under the
            // cursor.
            Rectangle area = (this.IsHandleCreated ? Screen.FromControl(this) : Screen.FromPoint(Cursor.Position)).WorkingArea;
            if (visible) {
                this.contentWidth = base.GetContentWidth();
                // The clamp uses the form width before the form grows. At scale 1, with a 1920
                // pixel area, a 620 pixel form and a 6 pixel splitter, the cap is 1274, and a
                // remembered width of 0 becomes the 300 minimum.
                this.previewWidth = Math.Max(Theme.ScaleInt(300), Math.Min(this.previewWidth, area.Width - this.Width - this.splitter.Width - Theme.ScaleInt(20)));
                this.preview.Visible = this.previewVisible = true;
                this.splitter.Visible = true;
                base.Width += this.splitter.Width + this.previewWidth;
                // If the wider form runs past the working area, it is moved left, but never past
                // the area's left edge.
                if (this.Right > area.Right) {
                    this.Left = Math.Max(area.Left, area.Right - this.Width);
                }
                this.OnContentResized();
                this.RefreshPreview();
                this.preview.ShowPage(StringPool.GetString864());
            } else {
                // The current widths are saved before the form shrinks, so showing the preview
                // again restores them.
                this.previewWidth = this.preview.Width;
                this.contentWidth = base.GetScrollPanel().Width;
                this.preview.Visible = this.previewVisible = false;
                this.splitter.Visible = false;
                base.Width -= this.splitter.Width + this.previewWidth;
                this.OnContentResized();
            }
            if (this.previewButton != null) {
                this.previewButton.Text = (visible ? StringPool.GetString991() : StringPool.GetString985());
            }
        }

        protected override void OnContentResized() {
            base.OnContentResized();
            if (!this.previewVisible) {
                return;
            }
            int available = base.GetContentWidth();
            // The content width is contentWidth, limited so that 300 scaled pixels remain for the
            // preview, and never below 420. With 1100 available, a 6 pixel splitter and
            // contentWidth 600, min(600, 794) gives 600.
            int width = Math.Max(Theme.ScaleInt(420), Math.Min(this.contentWidth, available - this.splitter.Width - Theme.ScaleInt(300)));
            base.GetScrollPanel().Width = width;
            this.splitter.Bounds = new Rectangle(base.GetScrollPanel().Right, base.GetScrollPanel().Top, this.splitter.Width, base.GetScrollPanel().Height);
            // The preview takes the rest of the inner width, here 1100 - 600 - 6 = 494, with a
            // floor of 200.
            this.preview.Bounds = new Rectangle(this.splitter.Right, base.GetScrollPanel().Top, Math.Max(Theme.ScaleInt(200), base.GetBodyPanel().Padding.Left + available - this.splitter.Right), base.GetScrollPanel().Height);
        }

        public bool IsCommitted() {
            return this.committed;
        }

        private void SetCommitted(bool value) {
            this.committed = value;
        }

        /// <summary>
        /// Builds a link row that starts hidden and registers the field under key. The row's button
        /// removes the link, refreshes all linked fields and returns focus to the field, and typing
        /// = in the field opens the picker for this key.
        /// </summary>
        private WrapPanel CreateLinkRow(InputField field, string key, string prompt) {
            StyledLabel label = new StyledLabel(StringPool.GetString18(), true) {
                ForeColor = Theme.BrandGreenDark,
                Margin = new Padding(0, Theme.ScaleInt(6), Theme.ScaleInt(6), 0)
            };
            WrapPanel row = new WrapPanel(new Control[] { label, CreateButton(StringPool.GetString996(), ButtonVariant.Danger, null, delegate {
                this.linkedValues.Remove(key);
                this.UpdateLinkedFields();
                field.InnerTextBox().Focus();
            }) }) {
                Visible = false,
                Margin = new Padding(0, -Theme.ScaleInt(4), 0, Theme.ScaleInt(4))
            };
            this.linkedFields[key] = new ValueTuple<InputField, WrapPanel, StyledLabel, string>(field, row, label, prompt);
            this.AttachLinkShortcut(field, delegate () {
                this.PickLinkedValue(key);
            });
            return row;
        }

        private void AttachLinkShortcut(InputField field, Action onPick) {
            field.InnerTextBox().KeyPress += delegate (object sender, KeyPressEventArgs e) {
                TextBox box = field.InnerTextBox();
                // The shortcut fires only when a picker exists, the caret is at the start, and the
                // field is empty or fully selected. With the text abc, the caret at 0 and nothing
                // selected, the = is typed normally.
                if (e.KeyChar != '=' || this.pickValue == null) {
                    return;
                }
                if (box.SelectionStart != 0 || box.TextLength > 0 && box.SelectionLength != box.TextLength) {
                    return;
                }
                // The character is swallowed, and the picker opens only after the key event has
                // finished.
                e.Handled = true;
                base.BeginInvoke(onPick);
            };
        }

        private void PickLinkedValue(string key) {
            ValueTuple<InputField, WrapPanel, StyledLabel, string> entry = this.linkedFields[key];
            InputField field = entry.Item1;
            string prompt = entry.Item4;
            ValueItem item = this.PickValue(StringPool.GetString997() + prompt + StringPool.GetString848());
            if (item == null) {
                return;
            }
            // Three keys get their text through FormatValue, while all other keys take the raw
            // value. The item's title is stored as the link.
            field.Text = (key == StringPool.GetString673() || key == StringPool.GetString674() || key == StringPool.GetString675()) ? FormatValue(item) : item.GetValue();
            this.linkedValues[key] = item.GetTitle();
            this.UpdateLinkedFields();
        }

        /// <summary>
        /// Linked fields become read-only and show their row, and the label text is rewritten only
        /// while a field is linked.
        /// </summary>
        private void UpdateLinkedFields() {
            foreach (KeyValuePair<string, ValueTuple<InputField, WrapPanel, StyledLabel, string>> pair in this.linkedFields) {
                ValueTuple<InputField, WrapPanel, StyledLabel, string> entry = pair.Value;
                InputField field = entry.Item1;
                WrapPanel row = entry.Item2;
                StyledLabel label = entry.Item3;
                bool linked = this.linkedValues.TryGetValue(pair.Key, out string link);
                field.InnerTextBox().ReadOnly = linked;
                row.Visible = linked;
                if (linked) {
                    label.Text = StringPool.GetString998() + MainForm.FormatLink(link) + StringPool.GetString999();
                }
            }
        }

        /// <summary>
        /// Works as a toggle. With a link present, it removes only the link and keeps the text;
        /// otherwise it asks the picker and does nothing if the picker returns null.
        /// </summary>
        private void ToggleSourceLink() {
            if (this.sourceLink.Length > 0) {
                this.sourceLink = StringPool.GetString18();
                this.UpdateLinkState();
                return;
            }
            ValueItem item = this.PickValue(StringPool.GetString1009());
            if (item != null) {
                this.sourceLink = item.GetTitle();
                this.sourceField.Text = item.GetValue();
                this.UpdateLinkState();
            }
        }

        /// <summary>
        /// Picking a fixed preset clears any preset link before setting the text, so the field
        /// becomes editable again. The last item removes an existing link, or otherwise asks the
        /// picker.
        /// </summary>
        private void ShowPresetMenu() {
            ContextMenuStrip menu = new ContextMenuStrip {
                Font = Theme.GetFont(9.5f, FontStyle.Regular),
                ShowImageMargin = false
            };
            foreach (string preset in MainForm.presets) {
                menu.Items.Add(preset, null, delegate (object sender, EventArgs e) {
                    this.presetLink = StringPool.GetString18();
                    this.presetField.Text = preset;
                    this.UpdateLinkState();
                });
            }
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add((this.presetLink.Length > 0 ? StringPool.GetString1011() : StringPool.GetString1010()), null, delegate (object sender, EventArgs e) {
                if (this.presetLink.Length > 0) {
                    this.presetLink = StringPool.GetString18();
                } else {
                    ValueItem item = this.PickValue(StringPool.GetString1032());
                    if (item != null) {
                        this.presetLink = item.GetTitle();
                        this.presetField.Text = item.GetValue();
                    }
                }
                this.UpdateLinkState();
            });
            menu.Closed += delegate (object sender, ToolStripDropDownClosedEventArgs e) {
                // Disposal is posted with BeginInvoke, so the menu is not disposed inside its own
                // Closed event.
                this.BeginInvoke(new Action(menu.Dispose));
            };
            menu.Show(this.presetButton, new Point(0, this.presetButton.Height));
        }

        /// <summary>
        /// The form stays fully transparent while the picker runs. The finally block restores the
        /// opacity and reactivates the form even if the picker throws.
        /// </summary>
        private ValueItem PickValue(string prompt) {
            if (this.pickValue == null) {
                return null;
            }
            double opacity = this.Opacity;
            this.Opacity = 0;
            try {
                return this.pickValue(prompt);
            } finally {
                this.Opacity = opacity;
                this.Activate();
            }
        }

        private void UpdateLinkState() {
            this.sourceField.InnerTextBox().ReadOnly = this.sourceLink.Length > 0;
            this.presetField.InnerTextBox().ReadOnly = this.presetLink.Length > 0;
            this.pickButton.Text = ((this.sourceLink.Length > 0) ? StringPool.GetString996() : StringPool.GetString956());
            // The button stays visible while a link exists, even without a picker, so the link can
            // still be removed.
            this.pickButton.Visible = (this.pickValue != null || this.sourceLink.Length > 0);
            List<string> parts = new List<string>();
            if (this.sourceLink.Length > 0) {
                parts.Add(StringPool.GetString1012() + MainForm.FormatLink(this.sourceLink));
            }
            if (this.presetLink.Length > 0) {
                parts.Add(StringPool.GetString1013() + MainForm.FormatLink(this.presetLink));
            }
            // The label joins the source and preset links and is hidden when neither link exists.
            this.linkLabel.Text = ((parts.Count == 0) ? StringPool.GetString18() : (StringPool.GetString1014() + string.Join(StringPool.GetString286(), parts) + StringPool.GetString1015()));
            this.linkLabel.Visible = (parts.Count > 0);
        }

        /// <summary>
        /// Strips one pooled substring and replaces another before a title is displayed.
        /// </summary>
        private static string FormatLink(string link) {
            return link.Replace(StringPool.GetString285(), StringPool.GetString18()).Replace(StringPool.GetString20(), StringPool.GetString19());
        }

        private void RemoveSelectedAttachment() {
            int index = this.attachmentList.SelectedIndex;
            // Guards against having no selection (-1) and against an index past the end of the
            // list.
            if (index < 0 || index >= this.attachments.Count) {
                return;
            }
            this.attachments.RemoveAt(index);
            this.RefreshAttachments();
            this.RestartRefreshTimer();
        }

        private void MoveSelectedAttachment(int offset) {
            int index = this.attachmentList.SelectedIndex;
            // Moves past either end are refused; for example, moving the first item with offset -1
            // gives -1 and returns. Otherwise the two entries swap places and the selection
            // follows the moved item.
            if (index + offset < 0 || index < 0 || index + offset >= this.attachments.Count) {
                return;
            }
            (this.attachments[index], this.attachments[index + offset]) = (this.attachments[index + offset], this.attachments[index]);
            this.RefreshAttachments();
            this.attachmentList.SelectedIndex = index + offset;
        }

        private void RefreshAttachments() {
            this.attachmentList.Visible = (this.attachments.Count > 0);
            this.emptyLabel.Visible = (this.attachments.Count == 0);
            string prefix = this.numberField.Text.Trim();
            // Each item shows the file name and a subtitle built from the number field text, the
            // item's 1-based position and its folder. A danger badge is added when the path,
            // resolved within packageFolder, does not exist.
            this.attachmentList.SetItems(this.attachments.Select((string path, int index) => new BadgedItem(Path.GetFileName(path), string.Format(StringPool.GetString1034(), prefix, index + 1, Path.GetDirectoryName(path)), (File.Exists(ExcelReportHelper.ResolvePathWithin(this.packageFolder, path)) ? Array.Empty<ValueTuple<string, Color>>() : new ValueTuple<string, Color>[] {
                new ValueTuple<string, Color>(StringPool.GetString1035(), Theme.DangerRed)
            }))), null);
        }

        /// <summary>
        /// The toggle's initial state is read from user settings under key, and every click writes
        /// the new value back at once.
        /// </summary>
        private static LabeledToggle CreateToggle(string key, bool defaultValue) {
            LabeledToggle toggle = new LabeledToggle(StringPool.GetString1020(), UserSettings.ReadBool(key, defaultValue), true, false) {
                Margin = new Padding(0, -Theme.ScaleInt(2), 0, Theme.ScaleInt(4))
            };
            toggle.AddToggled(delegate (bool value) {
                UserSettings.WriteBool(key, value);
            });
            return toggle;
        }
    }
}
