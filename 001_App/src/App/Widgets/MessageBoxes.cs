/*
 * The add-in's message and prompt boxes. A message without button labels is the system box; with
 * labels it is a small dialog whose buttons carry those labels in the order of the buttons'
 * results. A text prompt stays open while its validator rejects the value.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using App.Dialogs;
using PtoPro.Dialogs;

namespace App.Widgets
{
    internal static class MessageBoxes
    {
        /// <summary>buttonLabels name the buttons' results in order, e.g. Yes then No.</summary>
        public static DialogResult ShowMessage(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, params string[] buttonLabels)
        {
            if (buttonLabels == null || buttonLabels.Length == 0)
            {
                // Mono's box takes its owner from the owner's control, so a window that is no
                // control of ours (Excel's) leaves the box unowned.
                return MessageBox.Show(owner != null && Control.FromHandle(owner.Handle) == null ? null : owner, text, caption, buttons, icon, defaultButton);
            }
            DialogResult[] results = GetResults(buttons);
            using (DialogForm box = new DialogForm(caption, 420))
            {
                Panel body = box.GetBodyPanel();
                int left = body.Padding.Left;
                Bitmap image = GetIcon(icon)?.ToBitmap();
                if (image != null)
                {
                    body.Controls.Add(new PictureBox { Image = image, Size = image.Size, Location = new Point(left, body.Padding.Top) });
                    left += image.Width + Theme.ScaleInt(12);
                }
                body.Controls.Add(new WrappingLabel
                {
                    Text = text,
                    AutoSize = true,
                    MaximumSize = new Size(box.Width - left - body.Padding.Right, 0),
                    ForeColor = Theme.InkDark,
                    BackColor = Theme.SurfaceWhite,
                    Location = new Point(left, body.Padding.Top),
                    Margin = new Padding(0, 0, 0, Theme.ScaleInt(10))
                });
                int defaultIndex = defaultButton == MessageBoxDefaultButton.Button3 ? 2 : defaultButton == MessageBoxDefaultButton.Button2 ? 1 : 0;
                // The row fills from the right, so the last result's button is added first.
                for (int i = results.Length - 1; i >= 0; i--)
                {
                    AnimatedButton button = box.AddButton(buttonLabels[i], i == defaultIndex ? ButtonVariant.Primary : ButtonVariant.Secondary, results[i]);
                    if (i == defaultIndex)
                    {
                        box.AcceptButton = button;
                        box.Shown += (s, e) => button.Focus();
                    }
                }
                return box.ShowCentered(owner);
            }
        }

        /// <summary>
        /// Asks for a text through PromptDialog. While validate returns a message for the value,
        /// that message is shown and the dialog stays open. Returns null when cancelled.
        /// </summary>
        public static string PromptText(IWin32Window owner, string title, string prompt, string initial, Func<string, string> validate)
        {
            using (PromptDialog dialog = new PromptDialog(title, prompt, initial))
            {
                dialog.FormClosing += (s, e) =>
                {
                    string error = dialog.DialogResult == DialogResult.OK ? validate?.Invoke(dialog.Value) : null;
                    if (error != null)
                    {
                        e.Cancel = true;
                        ShowMessage(dialog, error, title, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                    }
                };
                return dialog.ShowCentered(owner) == DialogResult.OK ? dialog.Value : null;
            }
        }

        private static DialogResult[] GetResults(MessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel: return new[] { DialogResult.OK, DialogResult.Cancel };
                case MessageBoxButtons.AbortRetryIgnore: return new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
                case MessageBoxButtons.YesNoCancel: return new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
                case MessageBoxButtons.YesNo: return new[] { DialogResult.Yes, DialogResult.No };
                case MessageBoxButtons.RetryCancel: return new[] { DialogResult.Retry, DialogResult.Cancel };
                default: return new[] { DialogResult.OK };
            }
        }

        private static Icon GetIcon(MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Hand: return SystemIcons.Hand;
                case MessageBoxIcon.Question: return SystemIcons.Question;
                case MessageBoxIcon.Exclamation: return SystemIcons.Exclamation;
                case MessageBoxIcon.Asterisk: return SystemIcons.Asterisk;
                default: return null;
            }
        }
    }
}
