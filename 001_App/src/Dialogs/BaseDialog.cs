/*
 * Provides an abstract dialog base whose body holds a scroll panel, with a cancel button and a
 * confirm button at the bottom. The constructor builds the panel and the buttons and hooks the
 * form events. Subclasses supply Validate, which the confirm click calls, and add controls through
 * the static helpers. OnContentResized keeps the scroll panel as wide as the body panel's inner
 * width. The wheel message filter is registered only between Shown and FormClosed.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using App.Dialogs;
using App.Text;
using App.Widgets;

namespace Dialogs {
    /// <summary>Базовая форма с прокручиваемой областью контента и кнопками внизу.</summary>
    internal abstract class BaseDialog : DialogForm {
        /// <summary>
        /// The panel's height is capped by the working area of the screen under the cursor. At
        /// scale 1, a 1040 pixel working area gives min(640, 820) = 640, and an 800 pixel area
        /// gives 580.
        /// </summary>
        protected BaseDialog(string title, int width = 620) : base(title, width) {
            Rectangle workingArea = Screen.FromPoint(Cursor.Position).WorkingArea;
            scrollPanel = new ScrollPanel {
                Location = new Point(base.GetBodyPanel().Padding.Left, base.GetBodyPanel().Padding.Top),
                Size = new Size(Width - base.GetBodyPanel().Padding.Horizontal, Math.Min(Theme.ScaleInt(640), workingArea.Height - Theme.ScaleInt(220))),
                Margin = Padding.Empty
            };
            // The body padding is replaced only after the panel's first location was taken from
            // the old padding, so the next line moves the panel to match the new values.
            base.GetBodyPanel().Padding = new Padding(Theme.ScaleInt(6), Theme.ScaleInt(6), Theme.ScaleInt(6), Theme.ScaleInt(0));
            this.GetScrollPanel().Location = new Point(base.GetBodyPanel().Padding.Left, base.GetBodyPanel().Padding.Top);
            this.GetScrollPanel().Width = (Width - base.GetBodyPanel().Padding.Horizontal) - Padding.Horizontal;
            base.GetBodyPanel().Controls.Add(this.GetScrollPanel());

            // Cancel carries DialogResult.Cancel and is also set as CancelButton, so Escape closes
            // the form. Confirm uses DialogResult.None, so it closes the form only when
            // HandleConfirmClick finds no validation error.
            AnimatedButton cancelButton = this.AddButton(StringPool.GetString83(), ButtonVariant.Secondary, DialogResult.Cancel, null);
            this.AddButton(StringPool.GetString844(), ButtonVariant.Primary, DialogResult.None, IconKind.Check).Click += this.HandleConfirmClick;
            CancelButton = cancelButton;
            Shown += this.HandleShown;
            FormClosed += this.HandleFormClosed;
            base.SetSizable(true);
            MinimumSize = new Size(Theme.ScaleInt(480), Theme.ScaleInt(420));
        }

        protected ScrollPanel GetScrollPanel() {
            return this.scrollPanel;
        }

        protected int GetContentWidth() {
            return base.GetBodyPanel().ClientSize.Width - base.GetBodyPanel().Padding.Horizontal;
        }

        /// <summary>
        /// Height follows the body panel only while IsFillingContent is true, and never drops below
        /// 200 scaled pixels. Width always tracks GetContentWidth.
        /// </summary>
        protected override void OnContentResized() {
            if (this.IsFillingContent()) {
                this.GetScrollPanel().Height = Math.Max(Theme.ScaleInt(200), base.GetBodyPanel().ClientSize.Height - base.GetBodyPanel().Padding.Vertical);
            }
            this.GetScrollPanel().Width = this.GetContentWidth();
        }

        protected static InputField AddField(SectionPanel section, string caption, string text, string placeholder = "", bool multiline = true) {
            section.AddControl(new StyledLabel(caption, false) {
                Margin = new Padding(0, Theme.ScaleInt(4), 0, Theme.ScaleInt(4))
            });
            InputField field = BaseDialog.CreateField(text, placeholder, 0);
            if (multiline) {
                field.EnableMultiline(8);
            }
            section.AddControl(field);
            return field;
        }

        /// <summary>
        /// A width of 0 keeps the control's own sizing; a positive width is DPI-scaled and also
        /// gets the tag and a right margin. The two Replace calls leave every occurrence of either
        /// pooled string in the GetString146 form, and ReadText converts that form back before
        /// trimming.
        /// </summary>
        protected static InputField CreateField(string text, string placeholder, int width) {
            InputField field = new InputField(placeholder, false, 0);
            if (width > 0) {
                field.Width = Theme.ScaleInt(width);
                field.Tag = StringPool.GetString28();
                field.Margin = new Padding(0, 0, Theme.ScaleInt(12), Theme.ScaleInt(4));
            }
            field.Text = (text ?? StringPool.GetString18()).Replace(StringPool.GetString146(), StringPool.GetString218()).Replace(StringPool.GetString218(), StringPool.GetString146());
            return field;
        }

        protected static StyledLabel CreateLabel(string text) {
            return new StyledLabel(text, false) {
                Margin = new Padding(0, Theme.ScaleInt(8), Theme.ScaleInt(6), 0)
            };
        }

        protected static string ReadText(InputField field) {
            return field.Text.Replace(StringPool.GetString146(), StringPool.GetString218()).Trim();
        }

        /// <summary>
        /// Validate returns null when the input is acceptable. Any other value is shown as warning
        /// text, and the dialog stays open.
        /// </summary>
        private void HandleConfirmClick(object sender, EventArgs e) {
            string error = this.Validate();
            if (error == null) {
                this.DialogResult = DialogResult.OK;
                this.Close();
                return;
            }

            MessageBoxes.ShowMessage(this, error, StringPool.GetString923(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1, Array.Empty<string>());
        }

        private void HandleShown(object sender, EventArgs e) {
            Application.AddMessageFilter(this.wheelFilter);
        }

        private void HandleFormClosed(object sender, FormClosedEventArgs e) {
            Application.RemoveMessageFilter(this.wheelFilter);
        }

        private readonly ScrollPanel scrollPanel;

        protected abstract string Validate();

        private readonly WheelMessageFilter wheelFilter = new WheelMessageFilter();
    }
}
