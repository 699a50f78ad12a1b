/*
 * Builds the add-in's modal dialogs on the shared DialogForm base: a license-key form with a
 * status badge, copyable codes and a key field; a read-only license viewer; an about box that can
 * open that viewer; and a colour settings form with a toggle and two swatch pickers. Each dialog
 * lays out its body panel by hand, top to bottom. Every control is placed at the previous
 * control's Bottom plus a scaled gap, so inserting a control means re-chaining the next one's
 * position. Callers read the outcome from the DialogResult of the pressed button, then from
 * accessors such as IsSizable or PrimaryColor. The colour dialog also pushes toggle changes to
 * subscribers while it is still open.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using App.Text;
using App.Widgets;
namespace App.Dialogs
{
    internal sealed partial class InputDialog : DialogForm
    {
        /// <summary>
        /// Holds the key text: the constructor styles and places it, IsSizable reads it, and the
        /// two handlers flag and refocus it.
        /// </summary>
        private readonly InputField keyField = new InputField(StringPool.GetString781());
        /// <summary>
        /// Builds the whole form in one pass. remaining against limit picks the badge tone and
        /// which buttons appear, status fills the badge, and each keys entry becomes a caption plus
        /// a copyable pill. code gets its own copyable pill near the bottom, and key prefills the
        /// field. A null keys list adds no rows. The pressed button's result tells the caller the
        /// choice: OK for activate, Ignore for continue, Cancel, Yes, or Retry.
        /// </summary>
        public InputDialog(int remaining, int limit, string status, string code, string key = "", System.Collections.Generic.IReadOnlyList<System.ValueTuple<string, string>> keys = null)
            : base(StringPool.GetString782(), 480)
        {
            bool hasRemaining = remaining > 0;
            int left = this.GetBodyPanel().Padding.Left;
            int width = this.Width - this.GetBodyPanel().Padding.Horizontal;
            // Three-way tone: at or above the limit is Success, any positive count below it is
            // Neutral, and zero or negative is Danger. With limit 14, remaining 14 gives Success,
            // 3 gives Neutral and 0 gives Danger.
            Tone tone = remaining >= limit ? Tone.Success : (hasRemaining ? Tone.Neutral : Tone.Danger);
            ToneBadge badge = new ToneBadge(tone);
            badge.SetPreferredWidth(width);
            badge.Location = new Point(left, this.GetBodyPanel().Padding.Top);
            badge.Configure(status, tone);
            this.GetBodyPanel().Controls.Add(badge);
            // bottom tracks the lowest edge laid out so far; each loop pass moves it down to the
            // last pill, so the key caption sits under all entries.
            int bottom = badge.Bottom;
            foreach (var (label, value) in keys ?? System.Array.Empty<(string, string)>())
            {
                WrappingLabel caption = CreateCaption(StringPool.GetString783() + label, left, bottom + Theme.ScaleInt(12));
                this.GetBodyPanel().Controls.Add(caption);
                bottom = this.AddCopyableValue(value, left, caption.Bottom + Theme.ScaleInt(6), width);
            }
            // The caption text and the activate button's variant both switch on hasRemaining, so
            // activation is styled as the primary action only once nothing remains.
            WrappingLabel keyCaption = CreateCaption(hasRemaining ? StringPool.GetString785() : StringPool.GetString784(), left, bottom + Theme.ScaleInt(12));
            this.GetBodyPanel().Controls.Add(keyCaption);
            // The button carries DialogResult.OK, so a click closes the form unless OnConfirmClick
            // resets the result.
            AnimatedButton activateButton = new AnimatedButton(StringPool.GetString786(), hasRemaining ? ButtonVariant.Secondary : ButtonVariant.Primary){DialogResult = DialogResult.OK, BackColor = Theme.SurfaceWhite, Width = Theme.ScaleInt(130)};
            keyField.Text = key;
            // The field and the button share one row: the field takes the full width minus the
            // 130-unit button and an 8-unit gap, and the button is then placed at the field's
            // right edge.
            keyField.Width = width - activateButton.Width - Theme.ScaleInt(8);
            keyField.Location = new Point(left, keyCaption.Bottom + Theme.ScaleInt(6));
            keyField.InnerTextBox().Font = new Font(StringPool.GetString213(), 11f, FontStyle.Bold);
            // Typed letters are upper-cased and the length is capped at 40 characters.
            keyField.InnerTextBox().CharacterCasing = CharacterCasing.Upper;
            keyField.InnerTextBox().MaxLength = 40;
            activateButton.Location = new Point(keyField.Right + Theme.ScaleInt(8), keyField.Top);
            activateButton.Click += this.OnConfirmClick;
            keyField.InnerTextBox().TextChanged += this.OnKeyTextChanged;
            this.GetBodyPanel().Controls.Add(keyField);
            this.GetBodyPanel().Controls.Add(activateButton);
            WrappingLabel keyNote = CreateNote(StringPool.GetString787(), left, keyField.Bottom + Theme.ScaleInt(2), width);
            this.GetBodyPanel().Controls.Add(keyNote);
            // Ignore is the result for leaving without entering a key; this button spans the full
            // body width.
            AnimatedButton continueButton = new AnimatedButton(StringPool.GetString788(), ButtonVariant.Secondary){DialogResult = DialogResult.Ignore, BackColor = Theme.SurfaceWhite, Location = new Point(left, keyNote.Bottom + Theme.ScaleInt(10))};
            continueButton.Width = width;
            this.GetBodyPanel().Controls.Add(continueButton);
            WrappingLabel codeCaption = CreateCaption(StringPool.GetString789(), left, continueButton.Bottom + Theme.ScaleInt(14));
            this.GetBodyPanel().Controls.Add(codeCaption);
            // AddCopyableValue returns the pill's bottom edge, which positions the footer below
            // the code row.
            int codeBottom = this.AddCopyableValue(code, left, codeCaption.Bottom + Theme.ScaleInt(6), width);
            WrappingLabel footer = CreateNote(StringPool.GetString790(), left, codeBottom + Theme.ScaleInt(12), width);
            // Only this last body control gets a bottom margin; the rows above it have none.
            footer.Margin = new Padding(0, 0, 0, Theme.ScaleInt(10));
            this.GetBodyPanel().Controls.Add(footer);
            this.CancelButton = this.AddButton(StringPool.GetString223(), ButtonVariant.Secondary, DialogResult.Cancel);
            this.AddButton(StringPool.GetString791(), ButtonVariant.Secondary, DialogResult.Yes, IconKind.Link);
            // The Retry button appears only while remaining is under limit; at or above the limit
            // the footer holds just Cancel and the linked Yes button.
            if (remaining < limit)
            {
                this.AddButton(StringPool.GetString792(), ButtonVariant.Secondary, DialogResult.Retry);
            }
            // Enter triggers activate, which runs the empty-key check in OnConfirmClick.
            this.AcceptButton = activateButton;
            // Focus moves to the key field only when nothing remains; otherwise the form's default
            // focus is left alone.
            this.Shown += delegate
            {
                if (!hasRemaining)
                {
                    keyField.InnerTextBox().Focus();
                }
            };
        }
        /// <summary>
        /// Adds a read-only pill showing value with a copy button to its right, and returns the
        /// pill's bottom edge for the caller's next row. The pill takes width minus 122 scaled
        /// units and the button fills the rest minus an 8-unit gap. At 100% scale with width 440,
        /// that gives a 318-wide pill and a 114-wide button. The button is centred against a
        /// 32-unit height inside the 40-unit pill.
        /// </summary>
        private int AddCopyableValue(string value, int x, int y, int width)
        {
            var valueLabel = new PillLabel(value){Location = new Point(x, y), Width = width - Theme.ScaleInt(122)};
            this.GetBodyPanel().Controls.Add(valueLabel);
            AnimatedButton copyButton = new AnimatedButton(StringPool.GetString793(), ButtonVariant.Secondary, IconKind.Copy){Location = new Point(valueLabel.Right + Theme.ScaleInt(8), valueLabel.Top + (valueLabel.Height - Theme.ScaleInt(32)) / 2), BackColor = Theme.SurfaceWhite};
            copyButton.Width = width - valueLabel.Width - Theme.ScaleInt(8);
            // Each copy button gets its own timer. Every click restarts it, so the button text
            // returns to the copy label 1.6 seconds after the last click.
            System.Windows.Forms.Timer resetTimer = new System.Windows.Forms.Timer{Interval = 1600};
            resetTimer.Tick += delegate
            {
                resetTimer.Stop();
                copyButton.Text = StringPool.GetString793();
                // Width is set again after every text change, so the button keeps the same size
                // whichever label it shows.
                copyButton.Width = width - valueLabel.Width - Theme.ScaleInt(8);
            };
            copyButton.Click += delegate
            {
                try
                {
                    // Clipboard.SetText throws for a null or empty string and when the clipboard
                    // cannot be opened; in either case the button shows the failure label instead
                    // of the success label.
                    Clipboard.SetText(value);
                    copyButton.Text = StringPool.GetString933();
                }
                catch (System.Exception)
                {
                    copyButton.Text = StringPool.GetString934();
                }
                copyButton.Width = width - valueLabel.Width - Theme.ScaleInt(8);
                resetTimer.Start();
            };
            // The timers are not in the control tree, so each one is disposed explicitly when the
            // form is disposed.
            this.Disposed += delegate
            {
                resetTimer.Dispose();
            };
            this.GetBodyPanel().Controls.Add(copyButton);
            return valueLabel.Bottom;
        }
        /// <summary>
        /// Returns the key as typed, trimmed of surrounding whitespace; callers read it after the
        /// dialog closes with OK. An empty result means the field held nothing or only spaces.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public string IsSizable()
        {
            return keyField.Text.Trim();
        }
        /// <summary>
        /// Section heading label; it is auto-sized with no wrap width, so it grows on one line.
        /// </summary>
        private static WrappingLabel CreateCaption(string text, int x, int y)
        {
            return new WrappingLabel{Text = text, AutoSize = true, Font = Theme.GetEmphasisFont(9f), ForeColor = Theme.InkMid, BackColor = Theme.SurfaceWhite, Location = new Point(x, y)};
        }
        /// <summary>
        /// Note label that wraps at width, because MaximumSize caps its width while leaving its
        /// height free.
        /// </summary>
        private static WrappingLabel CreateNote(string text, int x, int y, int width)
        {
            return new WrappingLabel{Text = text, AutoSize = true, MaximumSize = new Size(width, 0), Font = Theme.GetFont(8.5f, FontStyle.Regular), ForeColor = Theme.InkMid, BackColor = Theme.SurfaceWhite, Location = new Point(x, y)};
        }
        /// <summary>
        /// Blocks an empty submission. Resetting DialogResult to None keeps the form open despite
        /// the OK button, and the field is flagged and refocused. A key of only spaces counts as
        /// empty because IsSizable trims.
        /// </summary>
        private void OnConfirmClick(object sender, System.EventArgs e)
        {
            if (this.IsSizable().Length == 0)
            {
                this.DialogResult = DialogResult.None;
                keyField.SetFlagged(true);
                keyField.InnerTextBox().Focus();
            }
        }
        /// <summary>
        /// Any edit clears the flag set by an empty submission, then RefreshKeyState runs on every
        /// keystroke.
        /// </summary>
        private void OnKeyTextChanged(object sender, System.EventArgs e)
        {
            keyField.SetFlagged(false);
            this.RefreshKeyState();
        }
        /// <summary>
        /// Read-only value display, drawn by hand as a filled, outlined rounded box with the text
        /// centred in bold.
        /// </summary>
        private sealed class PillLabel : Control
        {
            public PillLabel(string text)
            {
                // With UserPaint and double buffering, OnPaint draws everything, with no default
                // background pass and no flicker.
                this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, value: true);
                this.Text = text;
                this.Font = new Font(StringPool.GetString213(), 12.5f, FontStyle.Bold);
                this.Height = Theme.ScaleInt(40);
                this.BackColor = Theme.SurfaceWhite;
            }
            protected override void OnPaint(PaintEventArgs e)
            {
                Graphics graphics = e.Graphics;
                Theme.ApplyQualitySettings(graphics);
                graphics.Clear(this.BackColor);
                // The half-pixel offset and the one-pixel-smaller size keep the outline stroke
                // inside the control's bounds.
                using (GraphicsPath path = Theme.CreateRoundedPath(new RectangleF(0.5f, 0.5f, this.Width - 1, this.Height - 1), Theme.ScaleFloat(8f)))
                {
                    using (SolidBrush brush = new SolidBrush(Theme.NeutralPale))
                    {
                        graphics.FillPath(brush, path);
                    }
                    using (Pen pen = new Pen(Theme.NeutralMid))
                    {
                        graphics.DrawPath(pen, path);
                    }
                    // NoPrefix stops an ampersand in the value from being treated as a mnemonic
                    // marker, so codes show exactly as given.
                    Theme.DrawText(graphics, this.Text, this.Font, this.ClientRectangle, Theme.InkDark, TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
                }
            }
        }
    }
    /// <summary>
    /// License viewer: loads the embedded license text into a read-only, vertically scrolling text
    /// box.
    /// </summary>
    internal sealed class LicenseDialog : DialogForm
    {
        public LicenseDialog()
            : base(StringPool.GetString794(), 640)
        {
            // Reads the whole embedded resource at construction; the reader and stream close when
            // the block ends, after the text has been copied into the box.
            using (Stream stream = typeof(LicenseDialog).Assembly.GetManifestResourceStream(StringPool.GetString795()))
            using (StreamReader streamReader = new StreamReader(stream))
            {
                var viewer = new TextBox
                {
                    Multiline = true,
                    ReadOnly = true,
                    ScrollBars = ScrollBars.Vertical,
                    WordWrap = true,
                    Text = streamReader.ReadToEnd().Replace(StringPool.GetString146(), StringPool.GetString218()).Replace(StringPool.GetString218(), StringPool.GetString146()),
                    Font = new Font(StringPool.GetString213(), 9f),
                    ForeColor = Theme.InkDark,
                    BackColor = Theme.NeutralPale,
                    BorderStyle = BorderStyle.FixedSingle,
                    Size = new Size(this.Width - this.GetBodyPanel().Padding.Horizontal, Theme.ScaleInt(420)),
                    Margin = new Padding(0, 0, 0, Theme.ScaleInt(10)),
                    Location = new Point(this.GetBodyPanel().Padding.Left, this.GetBodyPanel().Padding.Top)
                };
                this.GetBodyPanel().Controls.Add(viewer);
                // Once shown, clears the selection and puts the caret at the start, so the text
                // does not open fully selected.
                Shown += delegate
                {
                    viewer.Select(0, 0);
                };
                // The single Close button is both accept and cancel, so Enter and Escape both
                // close the dialog with OK.
                AnimatedButton closeButton = this.AddButton(StringPool.GetString223(), ButtonVariant.Primary, DialogResult.OK);
                CancelButton = closeButton;
                AcceptButton = closeButton;
            }
        }
    }
    /// <summary>
    /// About box: a logo header, five label/value rows and two wrapped notes, plus a button that
    /// opens the license viewer on top.
    /// </summary>
    internal sealed class AboutDialog : DialogForm
    {
        public const string CopyrightNotice = "© 2026 Example Author.";
        /// <summary>
        /// The three arguments fill the values of the first three rows in order; the last two rows
        /// use fixed strings.
        /// </summary>
        public AboutDialog(string addInVersion, string excelVersion, string runtimeVersion)
            : base(StringPool.GetString796(), 400)
        {
            int width = this.Width - this.GetBodyPanel().Padding.Horizontal;
            AboutHeader header = new AboutHeader
            {
                Location = new Point(this.GetBodyPanel().Padding.Left, this.GetBodyPanel().Padding.Top),
                Width = width
            };
            this.GetBodyPanel().Controls.Add(header);
            int top = header.Bottom + Theme.ScaleInt(10);
            (string, string)[] rows = new (string, string)[5]
            {
                (StringPool.GetString797(), addInVersion),
                (StringPool.GetString798(), excelVersion),
                (StringPool.GetString799(), runtimeVersion),
                (StringPool.GetString800(), StringPool.GetString801()),
                (StringPool.GetString802(), StringPool.GetString803())
            };
            // Rows are stacked with no gap: each starts at the previous row's bottom, and each row
            // draws its own divider line.
            for (int index = 0; index < rows.Length; index++)
            {
                var (label, value) = rows[index];
                InfoRow row = new InfoRow(label, value);
                row.Location = new Point(this.GetBodyPanel().Padding.Left, top);
                row.Width = width;
                this.GetBodyPanel().Controls.Add(row);
                top = row.Bottom;
            }
            WrappingLabel note = new WrappingLabel{Text = StringPool.GetString804(), AutoSize = true, MaximumSize = new Size(width, 0), Font = Theme.GetFont(8.5f, FontStyle.Regular), ForeColor = Theme.InkMid, BackColor = Theme.SurfaceWhite};
            note.Location = new Point(this.GetBodyPanel().Padding.Left, top + Theme.ScaleInt(12));
            note.Margin = new Padding(0, 0, 0, Theme.ScaleInt(10));
            this.GetBodyPanel().Controls.Add(note);
            WrappingLabel secondNote = new WrappingLabel{Text = StringPool.GetString805(), AutoSize = true, MaximumSize = new Size(width, 0), Font = Theme.GetFont(8.5f, FontStyle.Regular), ForeColor = Theme.InkMid, BackColor = Theme.SurfaceWhite};
            secondNote.Location = new Point(this.GetBodyPanel().Padding.Left, note.Bottom + Theme.ScaleInt(4));
            secondNote.Margin = new Padding(0, 0, 0, Theme.ScaleInt(10));
            // Only the last control keeps a bottom margin; the first note's margin is cleared once
            // the second note sits below it.
            note.Margin = Padding.Empty;
            this.GetBodyPanel().Controls.Add(secondNote);
            AnimatedButton closeButton = this.AddButton(StringPool.GetString223(), ButtonVariant.Primary, DialogResult.OK);
            // DialogResult.None lets this button open the license dialog without closing the about
            // box.
            AnimatedButton licenseButton = this.AddButton(StringPool.GetString794(), ButtonVariant.Secondary, DialogResult.None);
            licenseButton.Click += this.OnLicenseClick;
            this.CancelButton = closeButton;
            this.AcceptButton = closeButton;
        }
        /// <summary>
        /// Shows the license viewer modally over this dialog and disposes it once it closes.
        /// </summary>
        private void OnLicenseClick(object sender, System.EventArgs e)
        {
            using (LicenseDialog dialog = new LicenseDialog())
            {
                dialog.ShowCentered(this);
            }
        }
        /// <summary>
        /// Header strip: the logo on the left, vertically centred, with the drawn caption and a
        /// subtitle to its right.
        /// </summary>
        private sealed class AboutHeader : Control
        {
            public AboutHeader()
            {
                this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, value: true);
                this.Height = Theme.ScaleInt(72);
                this.BackColor = Theme.SurfaceWhite;
            }
            protected override void OnPaint(PaintEventArgs e)
            {
                Graphics graphics = e.Graphics;
                Theme.ApplyQualitySettings(graphics);
                graphics.Clear(this.BackColor);
                // At 100% scale, the 64-unit icon sits (72 − 64) / 2 = 4 units from the top, and
                // the text starts at 64 + 16 = 80.
                int iconSize = Theme.ScaleInt(64);
                graphics.DrawImage(IconRenderer.RenderIcon(IconKind.Logo, iconSize), 0, (this.Height - iconSize) / 2, iconSize, iconSize);
                int textLeft = iconSize + Theme.ScaleInt(16);
                IconRenderer.DrawCaption(graphics, new PointF(textLeft, Theme.ScaleInt(6)), Theme.ScaleFloat(40f), Theme.BrandDeepGreen, Theme.BrandGreenLight);
                Font subtitleFont = Theme.GetFont(9f, FontStyle.Regular);
                Theme.DrawTextAtPoint(graphics, StringPool.GetString935(), subtitleFont, new Point(textLeft + Theme.ScaleInt(2), Theme.ScaleInt(44)), Theme.InkMid, TextFormatFlags.NoPrefix);
            }
        }
        /// <summary>
        /// One label/value line: the label in the left third, the value in the remaining two
        /// thirds, and a grey rule along the bottom.
        /// </summary>
        private sealed class InfoRow : Control
        {
            private readonly string valueText;
            public InfoRow(string label, string value)
            {
                this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, value: true);
                this.Text = label;
                this.valueText = value;
                this.Height = Theme.ScaleInt(30);
                this.Font = Theme.GetFont(9f, FontStyle.Regular);
                this.BackColor = Theme.SurfaceWhite;
            }
            protected override void OnPaint(PaintEventArgs e)
            {
                Graphics graphics = e.Graphics;
                graphics.Clear(this.BackColor);
                // Columns use integer thirds: width 352 gives a 117-unit label column and a
                // 235-unit value column starting at 117. EndEllipsis cuts long values with an
                // ellipsis.
                Theme.DrawText(graphics, this.Text, this.Font, new Rectangle(0, 0, this.Width / 3, this.Height), Theme.InkMid, TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
                Font font = Theme.GetEmphasisFont(9f);
                Theme.DrawText(graphics, this.valueText, font, new Rectangle(this.Width / 3, 0, this.Width - this.Width / 3, this.Height), Theme.InkDark, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
                using (Pen pen = new Pen(Theme.BorderGray))
                {
                    graphics.DrawLine(pen, 0, this.Height - 1, this.Width, this.Height - 1);
                }
            }
        }
    }
    /// <summary>
    /// Colour settings: a toggle whose changes go straight to subscribers, and two swatch pickers
    /// whose choices are read after the dialog closes.
    /// </summary>
    internal sealed class ColorSettingsDialog : DialogForm
    {
        private readonly ColorSwatchPicker roomPicker;
        private readonly ColorSwatchPicker detailPicker;
        /// <summary>
        /// Multicast delegate holding every subscriber; it is null while none is registered.
        /// </summary>
        private Action<bool> changeListeners;
        /// <summary>
        /// Adds a listener without a lock. It combines the delegate with the value it read, then
        /// swaps the result in only if the field still holds that value. If another thread changed
        /// the field in between, it retries, so no concurrent add is lost.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void AddChangeListener(Action<bool> listener)
        {
            Action<bool> current = this.changeListeners;
            Action<bool> previous;
            do
            {
                previous = current;
                Action<bool> combined = (Action<bool>)Delegate.Combine(previous, listener);
                current = Interlocked.CompareExchange<Action<bool>>(ref this.changeListeners, combined, previous);
            }
            while ((object)current != previous);
        }
        /// <summary>
        /// Mirror of AddChangeListener using Delegate.Remove. Removing a listener that was never
        /// added leaves the list unchanged, and removing the last one sets the field back to null.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void RemoveChangeListener(Action<bool> listener)
        {
            Action<bool> current = this.changeListeners;
            Action<bool> previous;
            do
            {
                previous = current;
                Action<bool> remaining = (Action<bool>)Delegate.Remove(previous, listener);
                current = Interlocked.CompareExchange<Action<bool>>(ref this.changeListeners, remaining, previous);
            }
            while ((object)current != previous);
        }
        /// <summary>
        /// themeEnabled sets the toggle's starting state. canEdit enables both pickers, picks the
        /// footer note and decides whether the Retry and OK buttons are added. With canEdit false
        /// only Cancel exists, so the dialog cannot close with OK.
        /// </summary>
        public ColorSettingsDialog(bool themeEnabled, bool canEdit, int roomColor, int detailColor)
            : base(StringPool.GetString806(), 480)
        {
            int left = this.GetBodyPanel().Padding.Left;
            int width = this.Width - this.GetBodyPanel().Padding.Horizontal;
            LabeledToggle toggle = new LabeledToggle(StringPool.GetString807(), themeEnabled, true, false){Location = new Point(left, this.GetBodyPanel().Padding.Top), Width = width};
            // Toggle changes are forwarded live to listeners while the dialog is open, regardless
            // of the final DialogResult.
            toggle.AddToggled(this.OnToggleChanged);
            this.GetBodyPanel().Controls.Add(toggle);
            WrappingLabel toggleNote = CreateNote(StringPool.GetString808(), left, toggle.Bottom + Theme.ScaleInt(2), width);
            this.GetBodyPanel().Controls.Add(toggleNote);
            WrappingLabel roomCaption = CreateCaption(StringPool.GetString809(), left, toggleNote.Bottom + Theme.ScaleInt(16));
            this.GetBodyPanel().Controls.Add(roomCaption);
            // roomColor and detailColor outline a swatch only when they equal one of the list's
            // values. If no swatch is clicked, the passed value is still returned either way.
            this.roomPicker = new ColorSwatchPicker(ThemeManager.RoomThemes, roomColor){Location = new Point(left, roomCaption.Bottom + Theme.ScaleInt(6)), Enabled = canEdit};
            this.GetBodyPanel().Controls.Add(this.roomPicker);
            WrappingLabel detailCaption = CreateCaption(StringPool.GetString810(), left, this.roomPicker.Bottom + Theme.ScaleInt(12));
            this.GetBodyPanel().Controls.Add(detailCaption);
            this.detailPicker = new ColorSwatchPicker(ThemeManager.DetailThemes, detailColor){Location = new Point(left, detailCaption.Bottom + Theme.ScaleInt(6)), Enabled = canEdit};
            this.GetBodyPanel().Controls.Add(this.detailPicker);
            WrappingLabel footer = CreateNote(canEdit ? StringPool.GetString812() : StringPool.GetString811(), left, this.detailPicker.Bottom + Theme.ScaleInt(10), width);
            footer.Margin = new Padding(0, 0, 0, Theme.ScaleInt(10));
            this.GetBodyPanel().Controls.Add(footer);
            this.CancelButton = this.AddButton(StringPool.GetString223(), ButtonVariant.Secondary, DialogResult.Cancel);
            if (canEdit)
            {
                this.AddButton(StringPool.GetString813(), ButtonVariant.Secondary, DialogResult.Retry);
                this.AcceptButton = this.AddButton(StringPool.GetString814(), ButtonVariant.Primary, DialogResult.OK);
            }
        }
        /// <summary>
        /// The room picker's current value: the passed roomColor until a swatch is clicked.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public int PrimaryColor()
        {
            return this.roomPicker.SelectedValue();
        }
        /// <summary>
        /// The detail picker's current value, following the same rule as PrimaryColor.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public int DetailColor()
        {
            return this.detailPicker.SelectedValue();
        }
        private static WrappingLabel CreateCaption(string text, int x, int y)
        {
            return new WrappingLabel{Text = text, AutoSize = true, Font = Theme.GetEmphasisFont(9f), ForeColor = Theme.InkMid, BackColor = Theme.SurfaceWhite, Location = new Point(x, y)};
        }
        private static WrappingLabel CreateNote(string text, int x, int y, int width)
        {
            return new WrappingLabel{Text = text, AutoSize = true, MaximumSize = new Size(width, 0), Font = Theme.GetFont(8.5f, FontStyle.Regular), ForeColor = Theme.InkMid, BackColor = Theme.SurfaceWhite, Location = new Point(x, y)};
        }
        /// <summary>
        /// The null-conditional call does nothing while no listener is registered.
        /// </summary>
        private void OnToggleChanged(bool isChecked)
        {
            this.changeListeners?.Invoke(isChecked);
        }
        /// <summary>
        /// Row of colour swatches with names beneath; clicking one selects its value and repaints.
        /// </summary>
        private sealed class ColorSwatchPicker : Control
        {
            private readonly IReadOnlyList<(string Name, int Value)> swatches;
            private int selectedValue;
            private readonly int swatchWidth = Theme.ScaleInt(58);
            private readonly int swatchGap = Theme.ScaleInt(10);
            public ColorSwatchPicker(IReadOnlyList<(string, int)> colors, int selected)
            {
                this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, value: true);
                this.swatches = colors;
                this.SetSelectedValue(selected);
                this.BackColor = Theme.SurfaceWhite;
                this.Font = Theme.GetFont(8f, FontStyle.Regular);
                // The width fits every swatch plus the gaps between them, with no gap after the
                // last. At 100% scale, 5 swatches give 5 × (58 + 10) − 10 = 330 units.
                this.Size = new Size(colors.Count * (this.swatchWidth + this.swatchGap) - this.swatchGap, Theme.ScaleInt(50));
                this.Cursor = Cursors.Hand;
            }
            [System.Runtime.CompilerServices.SpecialName]
            public int SelectedValue()
            {
                return this.selectedValue;
            }
            [System.Runtime.CompilerServices.SpecialName]
            private void SetSelectedValue(int value)
            {
                this.selectedValue = value;
            }
            protected override void OnMouseClick(MouseEventArgs e)
            {
                base.OnMouseClick(e);
                // Maps the click to a slot by integer division over swatch plus gap. At 100%
                // scale, x = 70 gives 70 / 68 = 1, the second swatch, and a click in the gap at x
                // = 62 still counts for the first.
                int index = e.X / (this.swatchWidth + this.swatchGap);
                // The bounds check ignores clicks past the last slot.
                if (index >= 0 && index < this.swatches.Count)
                {
                    this.SetSelectedValue(this.swatches[index].Value);
                    this.Invalidate();
                }
            }
            protected override void OnPaint(PaintEventArgs e)
            {
                Graphics graphics = e.Graphics;
                graphics.Clear(this.BackColor);
                int swatchHeight = Theme.ScaleInt(28);
                for (int i = 0; i < this.swatches.Count; i++)
                {
                    int x = i * (this.swatchWidth + this.swatchGap);
                    var (text, value) = this.swatches[i];
                    // Selection is matched by value, so two swatches with the same value would
                    // both be outlined.
                    bool isSelected = value == this.SelectedValue();
                    Rectangle rect = new Rectangle(x, 1, this.swatchWidth - 1, swatchHeight);
                    using (SolidBrush brush = new SolidBrush(ToColor(value)))
                    {
                        graphics.FillRectangle(brush, rect);
                    }
                    // The selected swatch gets a thicker brand-green outline; the others get a
                    // one-pixel grey border.
                    using (Pen pen = new Pen(isSelected ? Theme.BrandGreen : Theme.BorderGray, isSelected ? Theme.ScaleInt(2) : 1))
                    {
                        graphics.DrawRectangle(pen, rect);
                    }
                    // Names switch to the muted colour when the picker is disabled.
                    TextRenderer.DrawText(graphics, text, this.Font, new Rectangle(x, swatchHeight + Theme.ScaleInt(3), this.swatchWidth, Theme.ScaleInt(18)), this.Enabled ? Theme.InkMid : Theme.InkMuted, TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPadding);
                }
            }
            /// <summary>
            /// Unpacks the int with red in the low byte, green in the next and blue in the third,
            /// ignoring the top byte. So 0x0000FF gives pure red and 0xFF0000 gives pure blue.
            /// </summary>
            private static Color ToColor(int value)
            {
                return Color.FromArgb(value & 0xFF, (value >> 8) & 0xFF, (value >> 16) & 0xFF);
            }
        }
    }
}
