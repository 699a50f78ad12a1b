/*
 * Modal dialog that asks for one text value. A message label sits above a multiline input, and the
 * dialog height follows the input's size. Cancel is the dialog's cancel button. Ctrl+Enter
 * accepts, like the OK button. The caller reads the result through Value after the dialog closes.
 */
using App.Dialogs;
using System;
using System.Drawing;
using System.Windows.Forms;
using App.Text;
using App.Widgets;
using Font = System.Drawing.Font;

namespace PtoPro.Dialogs
{
    internal sealed class PromptDialog : DialogForm
    {
        private readonly InputField input;

        public PromptDialog(string title, string message, string initialValue)
            : base(title, 560)
        {
            // The content width is the 560 base width minus the body padding. The label and the
            // input both use it.
            int width = Width - GetBodyPanel().Padding.Horizontal;
            int top = GetBodyPanel().Padding.Top;
            WrappingLabel label = new WrappingLabel
            {
                Text = ((message.Length == 0) ? StringPool.GetString18() : (message + StringPool.GetString218())) + StringPool.GetString882(),
                AutoSize = true,
                MaximumSize = new Size(width, 0),
                ForeColor = Theme.InkMid,
                BackColor = Theme.SurfaceWhite,
                Location = new Point(GetBodyPanel().Padding.Left, top)
            };
            GetBodyPanel().Controls.Add(label);
            this.input = new InputField(StringPool.GetString18(), false, 0)
            {
                Width = width,
                Location = new Point(GetBodyPanel().Padding.Left, label.Bottom + Theme.ScaleInt(10))
            };
            // A null initial value is treated as empty, and its text goes through two replacements
            // before it is shown.
            input.Text = (initialValue ?? StringPool.GetString18()).Replace(StringPool.GetString146(), StringPool.GetString218()).Replace(StringPool.GetString218(), StringPool.GetString146());
            input.EnableMultiline(10);
            input.Margin = new Padding(0, 0, 0, Theme.ScaleInt(12));
            GetBodyPanel().Controls.Add(input);
            // Growing the multiline input resizes the whole dialog to fit.
            input.SizeChanged += this.OnInputSizeChanged;
            AnimatedButton cancel = AddButton(StringPool.GetString83(), ButtonVariant.Secondary, DialogResult.Cancel, null);
            AddButton(StringPool.GetString883(), ButtonVariant.Primary, DialogResult.OK, IconKind.Confirm);
            // Making Cancel the CancelButton lets Escape close the dialog with
            // DialogResult.Cancel.
            CancelButton = cancel;
            input.InnerTextBox().KeyDown += this.OnInputKeyDown;
            Shown += this.HandleShown;
        }

        public string Value
        {
            get
            {
                // The first replacement applied on input is reversed here, and surrounding
                // whitespace is trimmed.
                return input.Text.Replace(StringPool.GetString146(), StringPool.GetString218()).Trim();
            }
        }

        private void OnInputSizeChanged(object sender, EventArgs e)
        {
            FitHeightToContent();
        }

        private void OnInputKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return && e.Control)
            {
                // Suppressing the key stops the multiline box from inserting a line break before
                // the dialog closes with OK.
                e.SuppressKeyPress = true;
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void HandleShown(object sender, EventArgs e)
        {
            input.InnerTextBox().Focus();
            // The caret is placed after the initial text, so typing appends to it.
            input.InnerTextBox().SelectionStart = input.InnerTextBox().TextLength;
        }
    }
}
