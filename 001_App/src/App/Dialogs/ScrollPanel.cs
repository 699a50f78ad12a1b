/*
 * Lays out child controls in a vertical stack shifted up by a scroll offset and draws its own
 * pill-shaped thumb in place of a system scrollbar. Wheel input, clicks in the right padding strip
 * and thumb drags all lead to ScrollTo, which stores the offset and relayouts with redraw
 * suspended. OnLayout then arranges the children, measures the content height and clamps the
 * offset. ThumbBounds derives the thumb from those values and the hover animation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using App.Widgets;

namespace App.Dialogs {
    /// <summary>
    /// A panel that stacks its children vertically and scrolls them, with a slim thumb
    /// that widens while the cursor is over its strip and can be dragged.
    /// </summary>
    internal sealed class ScrollPanel : Panel, IWheelScrollable {
        /// <summary>
        /// ThumbGap sets the gap between the thumb and the right edge, and TrackInset sets the track
        /// inset at top and bottom; both are scaled where they are used.
        /// </summary>
        private const int ThumbGap = 3, TrackInset = 4;
        private readonly AnimatedValue hover;
        /// <summary>
        /// Stops OnLayout from re-entering while ArrangeStack moves the children.
        /// </summary>
        private bool layingOut;
        private int scrollOffset;
        private int contentHeight;
        private int? dragStartY;
        private int dragStartOffset;

        public ScrollPanel() {
            SetStyle(
                ControlStyles.UserPaint |
                ControlStyles.ResizeRedraw |
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.Selectable, true);
            TabStop = false;
            hover = new AnimatedValue(this, 0.2f);
            BackColor = Theme.NeutralLight;
            Padding = new Padding(Theme.ScaleInt(10), Theme.ScaleInt(8), Theme.ScaleInt(12), Theme.ScaleInt(4));
            LayoutHelper.EnableAutoLayout(this);
        }

        private int MaxScroll() => Math.Max(0, contentHeight - Height);

        public void ScrollBy(int delta) {
            // Only the sign of delta counts: each call moves 60 scaled pixels, and positive values
            // scroll toward the top. From offset 100, delta 120 gives 40; from offset 30 it clamps
            // to 0.
            int target = Math.Max(0, Math.Min(MaxScroll(), scrollOffset - Math.Sign(delta) * Theme.ScaleInt(60)));
            if (target == scrollOffset) return;
            ScrollTo(target);
        }

        public void ScrollIntoView(Control ownerControl, Rectangle bounds) {
            // Keeps a 24-pixel margin around the area and moves the offset only by how far the
            // area overshoots the view above or below.
            int top = ownerControl.Top + bounds.Top - Theme.ScaleInt(24);
            int bottom = ownerControl.Top + bounds.Bottom + Theme.ScaleInt(24);
            int target = scrollOffset;
            if (top < 0) target = scrollOffset + top;
            else if (bottom > Height) target = scrollOffset + bottom - Height;
            target = Math.Max(0, Math.Min(MaxScroll(), target));
            if (target == scrollOffset) return;
            ScrollTo(target);
        }

        private void ScrollTo(int target) {
            // OnLayout places the children from scrollOffset, so the relayout is what actually
            // moves them.
            WindowNative.RunWithRedrawSuspended(this, () => { scrollOffset = target; PerformLayout(); });
        }

        protected override void OnMouseWheel(MouseEventArgs e) { base.OnMouseWheel(e); ScrollBy(e.Delta); }

        // Thumb rectangle in control coords
        private Rectangle ThumbBounds() {
            if (contentHeight <= Height) return Rectangle.Empty;
            int track = Height - Theme.ScaleInt(TrackInset * 2);
            // Thumb length follows the visible fraction, with a minimum of 30. At Height 400,
            // contentHeight 1000 and scale 1: track 392, thumb 156, MaxScroll 600; offset 300 puts
            // the top at 4 + 236 * 300 / 600 = 122.
            int thumb = Math.Max(Theme.ScaleInt(30), track * Height / contentHeight);
            int top = Theme.ScaleInt(TrackInset) + (int)((long)(track - thumb) * scrollOffset / Math.Max(1, MaxScroll()));
            int thumbWidth = Theme.ScaleInt(4) + (int)(Theme.ScaleInt(3) * hover.CurrentValue);
            return new Rectangle(Width - Theme.ScaleInt(ThumbGap) - thumbWidth, top, thumbWidth, thumb);
        }

        protected override void OnMouseMove(MouseEventArgs e) {
            base.OnMouseMove(e);
            if (dragStartY.HasValue) {
                int start = dragStartY.GetValueOrDefault();
                int travel = Height - Theme.ScaleInt(TrackInset * 2) - ThumbBounds().Height;
                // Cursor travel maps linearly onto the scroll range: with travel 236 and MaxScroll
                // 600, a 59-pixel drag adds 150 to the offset held at drag start.
                if (travel > 0) ScrollTo(Math.Max(0, Math.Min(MaxScroll(), dragStartOffset + (e.Y - start) * MaxScroll() / travel)));
                return;
            }
            hover.SetTarget(e.X >= Width - Padding.Right && contentHeight > Height ? 1 : 0);
        }

        protected override void OnMouseLeave(EventArgs e) {
            base.OnMouseLeave(e);
            // Capture keeps the thumb wide for the whole drag.
            if (!dragStartY.HasValue) hover.SetTarget(0);
        }

        protected override void OnMouseDown(MouseEventArgs e) {
            base.OnMouseDown(e);
            // A click above the thumb pages up one step, a click below pages down, and a click on
            // the thumb starts a drag.
            if (e.X < Width - Padding.Right || contentHeight <= Height) return;
            Rectangle thumb = ThumbBounds();
            if (e.Y < thumb.Top) { ScrollBy(120); return; }
            if (e.Y > thumb.Bottom) { ScrollBy(-120); return; }
            dragStartY = e.Y;
            dragStartOffset = scrollOffset;
            Capture = true;
        }

        protected override void OnMouseUp(MouseEventArgs e) {
            base.OnMouseUp(e);
            dragStartY = null;
            Capture = false;
            hover.SetTarget(e.X >= Width - Padding.Right ? 1 : 0);
        }

        protected override void OnLayout(LayoutEventArgs e) {
            base.OnLayout(e);
            if (layingOut) return;
            layingOut = true;
            try {
                int width = Width - Padding.Horizontal;
                int bottom = LayoutHelper.ArrangeStack(Controls, Padding.Left, Padding.Top - scrollOffset, width);
                // Adds the offset back so that contentHeight is the unscrolled height.
                contentHeight = bottom + scrollOffset + Padding.Bottom;
                // Shrunken content or a taller panel can leave the offset past the range; the
                // offset is clamped and the children are arranged again.
                if (scrollOffset > MaxScroll()) {
                    scrollOffset = MaxScroll();
                    LayoutHelper.ArrangeStack(Controls, Padding.Left, Padding.Top - scrollOffset, width);
                }
            } finally { layingOut = false; }
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e) {
            Graphics gfx = e.Graphics;
            gfx.Clear(BackColor);
            Rectangle r = ThumbBounds();
            if (r.IsEmpty) return;
            Theme.ApplyQualitySettings(gfx);
            using (GraphicsPath gp = Theme.CreateRoundedPath(r, r.Width / 2f))
            using (var brush = new SolidBrush(Theme.Blend(Theme.TintGreenPale, Theme.BrandGreenLight, hover.CurrentValue)))
                gfx.FillPath(brush, gp);
        }
    }
}
