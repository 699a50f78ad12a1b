/*
 * Provides themed building blocks for the dialogs: a message filter that routes wheel input, a
 * card section with an optional header band, a colored notice badge and a bordered text input. The
 * filter sends each wheel turn to the nearest scrollable ancestor of the control under the cursor.
 * It leaves the wheel to a focused list box, or to an input field that can still scroll itself,
 * which InputField.HasOverflow reports. The card and the badge size themselves from their content.
 * InputField wraps a borderless TextBox whose placeholder, height and date typing are driven by
 * handlers on that box.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using App.Dialogs;
using App.Text;

namespace App.Widgets {
    /// <summary>
    /// Returning true from PreFilterMessage consumes a message; returning false lets normal
    /// dispatch continue.
    /// </summary>
    internal sealed class WheelMessageFilter : IMessageFilter {
        [DllImport("user32.dll")]
        private static extern IntPtr WindowFromPoint(Point p);
        [DllImport("user32.dll")]
        private static extern IntPtr GetFocus();
        public bool PreFilterMessage(ref Message m) {
            // user32's GetFocus and WindowFromPoint exist only on Windows; elsewhere (Mono) the
            // controls keep their own click and wheel handling.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) return false;
            // A click outside a focused list box hands focus to the scroll panel around it,
            // so the wheel scrolls the panel again.
            if (m.Msg is 0x201 or 0x204) {
                // Only a list box that holds keyboard focus matters here; any other focus leaves
                // the click untouched.
                var focusedList = Control.FromHandle(GetFocus()) as ListBox;
                if (focusedList != null) {
                    var hit = Control.FromChildHandle(m.HWnd);
                    // Clicks on the list box itself, or on windows with no matching control, are
                    // skipped; otherwise the nearest ScrollPanel ancestor takes focus.
                    if (hit != null && hit != focusedList) {
                        for (Control c = focusedList.Parent; c != null; c = c.Parent)
                            if (c is ScrollPanel sp) { sp.Focus(); break; }
                    }
                }
                // The click is never swallowed, so it still reaches its target.
                return false;
            }

            // This message goes to the first IWheelHandler up the parent chain from the control
            // under the cursor. It is consumed only if such a handler is found.
            if (m.Msg == 0x020E) {
                for (Control c = Control.FromChildHandle(WindowFromPoint(Cursor.Position)); c != null; c = c.Parent)
                    if (c is IWheelHandler wh) { wh.HandleHorizontalWheel((short)((long)m.WParam >> 16)); return true; }
                return false;
            }

            if (m.Msg != 0x20A) return false;
            // Targets the control under the cursor rather than the focused one, so panels scroll
            // on hover.
            Control under = Control.FromChildHandle(WindowFromPoint(Cursor.Position));
            if (under == null) return false;
            // A focused list box whose items are taller than its client area keeps the wheel for
            // its own scrolling.
            if (under is ListBox lb && lb.Focused && lb.Items.Count * lb.ItemHeight > lb.ClientSize.Height) return false;
            // Likewise a focused multiline box inside an InputField whose lines overflow; a box
            // without overflow lets the panel scroll.
            if (under is TextBox { Multiline: true } mtb && under.Focused && mtb.Parent is InputField f && f.HasOverflow()) return false;
            // The first IWheelScrollable, from the control itself upward, gets the signed high
            // word of WParam as its delta.
            for (Control c = under; c != null; c = c.Parent)
                if (c is IWheelScrollable ws) { ws.ScrollBy((short)((long)m.WParam >> 16)); return true; }
            return false;
        }
    }

    /// <summary>
    /// A card with an optional header band that holds a title, an icon, a right-aligned subtitle
    /// and a trailing control; it stacks its children and sets its own height to fit them.
    /// </summary>
    internal sealed class SectionPanel : Panel {
        private readonly string header;
        private readonly IconKind? headerIcon;
        private bool layingOut;
        private string subtitle = StringPool.GetString18();
        private Control? trailing;
        public SectionPanel(string title, IconKind? icon = null) {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            header = title; headerIcon = icon;
            BackColor = Theme.NeutralLight;
            Font = Theme.GetFont(9f, FontStyle.Regular);
            // An empty title drops the header band, so the body starts 14 scaled pixels down
            // instead of 50, below the 36-pixel band.
            int topPad = title.Length == 0 ? Theme.ScaleInt(14) : Theme.ScaleInt(50);
            Padding = new Padding(Theme.ScaleInt(14), topPad, Theme.ScaleInt(14), Theme.ScaleInt(14));
            Margin = new Padding(0, 0, 0, Theme.ScaleInt(6));
            LayoutHelper.EnableAutoLayout(this);
        }

        public string GetSubtitle() { return subtitle; }
        private void SetSubtitle(string s) { subtitle = s; }
        public void UpdateSubtitle(string text) { SetSubtitle(text); Invalidate(); }
        /// <summary>
        /// Body children get the card's white so they blend into it.
        /// </summary>
        public T AddControl<T>(T c) where T : Control { c.BackColor = Theme.SurfaceWhite; Controls.Add(c); return c; }
        /// <summary>
        /// OnLayout positions the trailing control in the header band, and the control takes the
        /// band's color.
        /// </summary>
        public void SetTrailingControl(Control c) {
            c.Tag = StringPool.GetString27();
            c.BackColor = Theme.NeutralPale;
            // Child labels take the header band color as well
            foreach (Control ch in c.Controls)
                if (ch is Label)
                    ch.BackColor = Theme.NeutralPale;
            trailing = c;
            Controls.Add(c);
            PerformLayout();
        }

        protected override void OnLayout(LayoutEventArgs e) {
            base.OnLayout(e);
            // Setting Height below raises layout again; this flag turns that nested call into a
            // no-op.
            if (layingOut) return;
            layingOut = true;
            try {
                // Right-aligned 16 pixels from the edge and centered in the 36-pixel band, which
                // starts 4 pixels down; a 24-pixel control lands at y 10.
                if (trailing != null) trailing.Location = new Point(Width - Theme.ScaleInt(16) - trailing.Width,
                    Theme.ScaleInt(4) + (Theme.ScaleInt(36) - trailing.Height) / 2);
                int bottom = LayoutHelper.ArrangeStack(Controls, Padding.Left, Padding.Top, Width - Padding.Horizontal);
                // Height is the bottom of the stacked children plus the bottom padding.
                Height = bottom + Padding.Bottom;
            } finally { layingOut = false; }
        }
        protected override void OnPaint(PaintEventArgs e) {
            Graphics gfx = e.Graphics;
            Theme.ApplyQualitySettings(gfx);
            gfx.Clear(BackColor);
            // The card is inset 2 pixels at the top and sides and ends 6 pixels above the
            // control's bottom edge.
            RectangleF card = new RectangleF(Theme.ScaleFloat(2f), Theme.ScaleFloat(2f), Width - Theme.ScaleFloat(4f), Height - Theme.ScaleFloat(8f));
            using (var panelBrush = new SolidBrush(Theme.SurfaceWhite))
                gfx.FillRectangle(panelBrush, card);
            using (var framePen = new Pen(Theme.BorderGray, Theme.ScaleFloat(1f)))
                gfx.DrawRectangle(framePen, card.X, card.Y, card.Width, card.Height);

            // Without a title, only the plain card is drawn.
            if (header.Length == 0) return;

            RectangleF headerBand = new RectangleF(card.X + Theme.ScaleFloat(1f), card.Y + Theme.ScaleFloat(1f), card.Width - Theme.ScaleFloat(1f), Theme.ScaleFloat(36f));
            using (var headerBrush = new SolidBrush(Theme.NeutralPale))
                gfx.FillRectangle(headerBrush, headerBand);
            // Divider between header and body
            using (var dividerPen = new Pen(Theme.BorderGray, Theme.ScaleFloat(1f)))
                gfx.DrawLine(dividerPen, card.X, headerBand.Bottom, card.Right, headerBand.Bottom);

            // Title text starts 12 pixels in and 9 down from the card corner; an icon shifts it
            // right by 16 + 8 pixels.
            int tx = (int)card.X + Theme.ScaleInt(12), ty = (int)card.Y + Theme.ScaleInt(9);
            if (headerIcon.HasValue) {
                int iconSize = Theme.ScaleInt(16);
                gfx.DrawImage(IconRenderer.RenderColoredIcon(headerIcon.Value, iconSize, Theme.BrandGreen, Theme.NeutralPale), tx, ty + Theme.ScaleInt(1), iconSize, iconSize);
                tx += iconSize + Theme.ScaleInt(8);
            }
            var titleFont = Theme.GetEmphasisFont(9.5f);
            Theme.DrawTextAtPoint(gfx, header, titleFont, new Point(tx, ty), Theme.InkDark,
                TextFormatFlags.NoPrefix);
            // The subtitle is measured so that its right edge sits 14 pixels inside the card;
            // nothing is drawn while it is empty.
            if (GetSubtitle().Length > 0) {
                var countFont = Theme.GetFont(8.5f, FontStyle.Regular);
                var subtitleSize = Theme.MeasureTextWithGraphics(gfx, GetSubtitle(), countFont);
                Theme.DrawTextAtPoint(gfx, GetSubtitle(), countFont,
                    new Point((int)(card.Right - subtitleSize.Width - Theme.ScaleInt(14)), ty + Theme.ScaleInt(1)), Theme.InkMid, TextFormatFlags.NoPrefix);
            }
        }
    }

    /// <summary>
    /// A rounded notice strip whose colors and icon follow its Tone, with a left accent bar and
    /// word-wrapped text; its width is the preferred width and its height fits the wrapped text.
    /// </summary>
    internal sealed class ToneBadge : Control {
        private Tone tone;
        /// <summary>
        /// Unscaled; AutoSizeToText applies it directly as the pixel width.
        /// </summary>
        private int preferredWidth = 240;
        public ToneBadge(Tone type = Tone.Neutral) {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            tone = type;
            Font = Theme.GetFont(8.5f, FontStyle.Regular);
            Margin = new Padding(0, 0, 0, Theme.ScaleInt(8));
            BackColor = Theme.SurfaceWhite;
        }

        public Tone GetTone() { return tone; }
        public void SetTone(Tone value) { tone = value; Invalidate(); }

        public int GetPreferredWidth() { return preferredWidth; }
        /// <summary>
        /// Takes effect on the next AutoSizeToText call, not immediately.
        /// </summary>
        public void SetPreferredWidth(int width) { preferredWidth = width; }

        public void Configure(string text, Tone type) {
            tone = type;
            Text = Theme.SanitizeText(text);
            // Visibility follows the raw text length, so an empty message hides the badge.
            Visible = text.Length > 0;
            // Called explicitly because OnTextChanged does not fire when the text is unchanged and
            // only the tone differs.
            AutoSizeToText();
        }

        /// <summary>
        /// Recompute height from the text wrapped to the preferred width.
        /// </summary>
        public void AutoSizeToText() {
            Width = GetPreferredWidth();
            // The 40 pixels match the text rectangle in OnPaint: 32 on the left for the bar and
            // icon, and 8 on the right.
            int maxW = Width - Theme.ScaleInt(40);
            int textH = Theme.MeasureTextBounds(Text, Font, new Size(maxW, int.MaxValue),
                TextFormatFlags.WordBreak).Height;
            // Height is at least 30 pixels, otherwise the text height plus 14: a 30-pixel text
            // block yields 44.
            Height = Math.Max(Theme.ScaleInt(30), textH + Theme.ScaleInt(14));
            Invalidate();
        }

        protected override void OnTextChanged(EventArgs e) {
            base.OnTextChanged(e);
            AutoSizeToText();
        }

        protected override void OnPaint(PaintEventArgs e) {
            Graphics gfx = e.Graphics;
            Theme.ApplyQualitySettings(gfx);
            gfx.Clear(BackColor);
            Color fill; Color fg; Color accent; IconKind icon;
            // Neutral and any unlisted tone fall through to the default colors.
            switch (tone) {
                case Tone.Primary: (fill, fg, accent, icon) = (Theme.TintGreenWhite, Theme.BrandGreenDark, Theme.BrandGreenLight, IconKind.Check); break;
                case Tone.Warning: (fill, fg, accent, icon) = (Theme.WarningTint, Color.FromArgb(122, 78, 10), Theme.WarningBrown, IconKind.Alert); break;
                case Tone.Info: (fill, fg, accent, icon) = (Theme.NeutralLight, Theme.InkMid, Theme.InkMuted, IconKind.Info); break;
                case Tone.Danger: (fill, fg, accent, icon) = (Theme.DangerTint, Color.FromArgb(138, 28, 28), Theme.DangerRed, IconKind.Alert); break;
                default: (fill, fg, accent, icon) = (Theme.TintGreenWhite, Theme.BrandDeepGreen, Theme.BrandAccent, IconKind.Info); break;
            }
            using (GraphicsPath gp = Theme.CreateRoundedPath(new RectangleF(0.5f, 0.5f, Width - 1, Height - 1), Theme.ScaleFloat(8f))) {
                using (var brush = new SolidBrush(fill)) gfx.FillPath(brush, gp);
            }
            // The accent bar runs along the left edge, 3 pixels wide and inset 6 pixels at top and
            // bottom.
            using (var accentBrush = new SolidBrush(accent)) gfx.FillRectangle(accentBrush, 0, Theme.ScaleInt(6), Theme.ScaleInt(3), Height - Theme.ScaleInt(12));
            int iconSize = Theme.ScaleInt(14);
            gfx.DrawImage(IconRenderer.RenderColoredIcon(icon, iconSize, accent, fill), Theme.ScaleInt(11), Theme.ScaleInt(8), iconSize, iconSize);
            Theme.DrawText(gfx, Text, Font,
                new Rectangle(Theme.ScaleInt(32), Theme.ScaleInt(7), Width - Theme.ScaleInt(40), Height - Theme.ScaleInt(10)),
                fg, TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak);
        }
    }

    /// <summary>
    /// A bordered input that hosts a borderless TextBox docked inside its padding and draws the
    /// frame itself; the frame color animates with the box's focus.
    /// </summary>
    internal sealed class InputField : Panel {
        private readonly AnimatedValue focusAnim;
        private TextDisplay? placeholderLabel;
        private readonly TextBox box;
        /// <summary>
        /// When set, the frame takes the danger color and a thicker pen.
        /// </summary>
        private bool flagged;
        /// <summary>
        /// The placeholder argument is not the initial value; a height of 0 means
        /// the default of 32 scaled pixels.
        /// </summary>
        public InputField(string placeholder = "", bool multiline = false, int height = 0) {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            focusAnim = new AnimatedValue(this, 0.2f);
            BackColor = Theme.SurfaceWhite;
            box = new TextBox { BorderStyle = BorderStyle.None, Multiline = multiline, Font = Theme.GetFont(9.5f, FontStyle.Regular), ForeColor = Theme.InkDark, BackColor = Theme.SurfaceWhite, ScrollBars = ScrollBars.None };
            Padding = new Padding(Theme.ScaleInt(10), Theme.ScaleInt(7), Theme.ScaleInt(8), Theme.ScaleInt(6));
            box.Dock = DockStyle.Fill;
            Controls.Add(box);
            Height = height > 0 ? height : Theme.ScaleInt(32);
            Margin = new Padding(0, 0, 0, Theme.ScaleInt(8));
            // Focus events of the inner box drive focusAnim, which OnPaint uses to blend the
            // border color.
            box.GotFocus += (s, e) => focusAnim.SetTarget(1f);
            box.LostFocus += (s, e) => focusAnim.SetTarget(0f);
            SetPlaceholder(placeholder);
        }

        public TextBox InnerTextBox() { return box; }
        public override string Text {
            get => box.Text;
            set => box.Text = value;
        }

        public bool IsFlagged() { return flagged; }
        public void SetFlagged(bool value) {
            if (flagged == value) return;
            flagged = value;
            Invalidate();
        }

        /// <summary>Get the placeholder text displayed when the field is empty.</summary>
        public string GetPlaceholder() { return placeholderLabel?.Text ?? StringPool.GetString18(); }

        /// <summary>
        /// Set placeholder text shown while the text box is empty.
        /// </summary>
        public void SetPlaceholder(string value) {
            // An empty placeholder never creates the label, but once the label exists an empty
            // value just hides it.
            if (value.Length == 0 && placeholderLabel == null) return;
            if (placeholderLabel == null) {
                // Created on first use, as a child of the inner text box.
                placeholderLabel = new TextDisplay {
                    Font = box.Font,
                };
                // The handlers are attached only here, when the label is created, so repeated
                // calls do not stack them.
                box.Controls.Add(placeholderLabel);
                box.SizeChanged += (s, ea) => UpdatePlaceholder();
                box.TextChanged += (s, ea) => UpdatePlaceholder();
                box.HandleCreated += (s, ea) => UpdatePlaceholder();
            }
            placeholderLabel.Text = value;
            UpdatePlaceholder();
        }

        /// <summary>Position and visibility logic — called on every state change.</summary>
        private void UpdatePlaceholder() {
            if (placeholderLabel == null) return;
            int x = 0, y = 0;
            // Before the box has a handle the label sits at 0,0; the HandleCreated handler places
            // it again later.
            if (box.IsHandleCreated) {
                // EM_GETRECT: the formatting rectangle of the text box; Left/Top less 1 px.
                var r = new NativeRect();
                SendMessage(box.Handle, EM_GETRECT, IntPtr.Zero, out r);
                // Aligns the placeholder with the point where typed text begins.
                x = Math.Max(0, r.Left - Theme.ScaleInt(1));
                y = Math.Max(0, r.Top - Theme.ScaleInt(1));
            }
            // Width is at least 1, and height is one font line plus 2 pixels.
            placeholderLabel.Bounds = new Rectangle(x, y, Math.Max(1, box.ClientSize.Width - x), box.Font.Height + Theme.ScaleInt(2));
            // Show only while the box is empty
            placeholderLabel.Visible = box.TextLength == 0 && placeholderLabel.Text.Length > 0;
        }

        /// <summary>Make the text box auto-grow up to <paramref name="maxLines"/> lines as content is added.</summary>
        public void EnableMultiline(int maxLines = 8) {
            // maxLines is zero until this call, which keeps FitHeight inert for single-line
            // fields.
            this.maxLines = maxLines;
            box.Multiline = true;
            box.WordWrap = true;
            box.AcceptsReturn = true;
            box.TextChanged += (s, ea) => FitHeight();
            box.SizeChanged += (s, ea) => FitHeight();
            box.HandleCreated += (s, ea) => FitHeight();
            FitHeight();
        }

        /// <summary>Restrict input to digits and dots, insert separators while typing, and drop a date picker on double click.</summary>
        public void AttachDateInputHandlers() {
            // Ten characters: eight digits plus two separators.
            box.MaxLength = 10;
            // Setting box.Text inside TextChanged raises the event again; this flag makes that
            // nested call return at once.
            bool feeding = false; // suppress re-format while we adjust the caret after typing

            // Chars that can never be part of a date are dropped outright.
            box.KeyPress += (s, ea) => {
                // Control characters pass, so Backspace and editing shortcuts still work; text
                // that arrives by other routes is still reduced to digits by the TextChanged
                // handler.
                if (!char.IsDigit(ea.KeyChar) && !char.IsControl(ea.KeyChar) && ea.KeyChar != '.')
                    ea.Handled = true;
            };

            // Backspace right after a separator removes the separator and the character before it.
            box.KeyDown += (s, ea) => {
                int c = box.SelectionStart;
                // The check c >= 2 keeps the two-character selection inside the text.
                if (ea.KeyCode == Keys.Back && box.SelectionLength == 0 && c >= 2 && box.Text[c - 1] == '.') {
                    box.Select(c - 2, 2);
                    box.SelectedText = StringPool.GetString18();
                    ea.SuppressKeyPress = true;
                }
            };

            box.TextChanged += (s, ea) => {
                if (feeding) return;

                // Position of the caret within the digit sequence
                int caret = box.Text.Substring(0, box.SelectionStart).Count(char.IsDigit);
                // At most eight digits survive, grouped as 2, 2 and the rest, with the pooled
                // separator between the groups: the digits 12032024 become 12, 03 and 2024 joined
                // by it.
                string digits = new string(box.Text.Where(char.IsDigit).Take(8).ToArray());
                string formatted = digits.Length <= 2 ? digits
                    : digits.Length <= 4 ? digits.Substring(0, 2) + StringPool.GetString389() + digits.Substring(2)
                    : digits.Substring(0, 2) + StringPool.GetString389() + digits.Substring(2, 2) + StringPool.GetString389() + digits.Substring(4);
                // When the output is unchanged, the text and the caret are left alone.
                if (formatted == box.Text) return;

                feeding = true;
                box.Text = formatted;
                // The caret is restored by digit count, not by character index: with four digits
                // before it, it lands right after the fourth digit of the new text, past any
                // separator inserted earlier.
                int pos = 0, digitsToPass = caret;
                while (pos < formatted.Length && digitsToPass > 0) {
                    if (char.IsDigit(formatted[pos])) digitsToPass--;
                    pos++;
                }
                box.SelectionStart = pos;
                feeding = false;
            };

            box.MouseDown += (s, ea) => {
                if (ea.Button == MouseButtons.Left && ea.Clicks >= 2) PickDate();
            };
        }

        /// <summary>One-off date picker below the field; sets the value only on selection, closes otherwise.</summary>
        private void PickDate() {
            // A single-date calendar; if the current text parses with the pooled format under the
            // invariant culture, the calendar opens on that date, otherwise on its default.
            var cal = new MonthCalendar { MaxSelectionCount = 1, ShowToday = true };
            if (DateTime.TryParseExact(box.Text, StringPool.GetString30(), CultureInfo.InvariantCulture, DateTimeStyles.None, out var current))
                cal.SetDate(current);
            var host = new ToolStripControlHost(cal) { Margin = Padding.Empty, Padding = Padding.Empty, AutoSize = false, Size = cal.Size };
            var dropDown = new ToolStripDropDown { Padding = Padding.Empty };
            dropDown.Items.Add(host);
            // Picking a date writes it in the same format, which runs the TextChanged formatting
            // again, and then closes the drop-down.
            cal.DateSelected += (s, ea) => {
                box.Text = ea.Start.ToString(StringPool.GetString30(), CultureInfo.InvariantCulture);
                box.SelectionStart = box.TextLength;
                dropDown.Close();
            };
            // Disposal is posted with BeginInvoke so the drop-down is not disposed inside its own
            // Closed event.
            dropDown.Closed += (s, ea) => BeginInvoke((Action)(() => dropDown.Dispose()));
            dropDown.Show(this, new Point(0, Height));
        }

        private void FitHeight() {
            if (maxLines == 0 || !box.IsHandleCreated) return;
            // EM_GETLINECOUNT reports the wrapped line count, which is then clamped to between 1
            // and maxLines.
            int lines = (int)SendMessage(box.Handle, EM_GETLINECOUNT, IntPtr.Zero, IntPtr.Zero);
            lines = Math.Max(1, Math.Min(maxLines, lines));
            // lines * line height + the panel padding + 2px
            int target = Math.Max(Theme.ScaleInt(32), Padding.Vertical + lines * box.Font.Height + Theme.ScaleInt(2));
            // With 13 pixels of vertical padding and a 17-pixel font, three lines give 13 + 51 + 2
            // = 66, while one line stays at the 32-pixel minimum.
            if (Height != target) Height = target;
        }

        public bool HasOverflow() {
            // True when the box holds more lines than its client area shows; always false before a
            // handle exists.
            return box.IsHandleCreated && (int)SendMessage(box.Handle, EM_GETLINECOUNT, IntPtr.Zero, IntPtr.Zero) * box.Font.Height
                > box.ClientSize.Height;
        }

        protected override void OnPaint(PaintEventArgs e) {
            Graphics gfx = e.Graphics;
            Theme.ApplyQualitySettings(gfx);
            // Clearing with the parent's color makes the corners outside the rounded path match
            // the surroundings.
            gfx.Clear(Parent?.BackColor ?? Theme.SurfaceWhite);

            // Read-only boxes fill with the pale neutral instead of white.
            using (GraphicsPath path = Theme.CreateRoundedPath(new RectangleF(0.75f, 0.75f, Width - 1.5f, Height - 1.5f), Theme.ScaleFloat(2f)))
            using (var fill = new SolidBrush(box.ReadOnly ? Theme.NeutralPale : Theme.SurfaceWhite)) {
                gfx.FillPath(fill, path);
                float t = focusAnim.CurrentValue;
                // The frame blends from danger red when flagged, or neutral otherwise, toward
                // brand green as focusAnim rises; it thickens to 1.5 when flagged or once the
                // animation is past halfway.
                using (var pen = new Pen(Theme.Blend(flagged ? Theme.DangerRed : Theme.NeutralMid, Theme.BrandGreen, t), flagged || t > 0.5f ? Theme.ScaleFloat(1.5f) : Theme.ScaleFloat(1f)))
                    gfx.DrawPath(pen, path);
            }
        }

        // === Native Windows Messages ===
        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, out NativeRect lParam);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, string? lParam);
        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Sequential layout matches the Win32 RECT that EM_GETRECT fills: left, top, right,
        /// bottom.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct NativeRect { public int Left, Top, Right, Bottom; }

        private const int EM_GETRECT = 0x00B2;
        private const int EM_GETLINECOUNT = 0x00BA;

        /// <summary>
        /// The line cap for FitHeight; zero disables auto-growth.
        /// </summary>
        private int maxLines;
    }
}
