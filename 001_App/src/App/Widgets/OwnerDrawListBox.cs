/*
 * A multi-select list whose rows are BadgedItems painted in two lines: the title, with the
 * item's colored badges at its right end, and the muted description below. With the drag handle
 * enabled, each row shows a grip at its left edge; dragging a row by it onto another row moves it
 * there and reports (from, to), where to is its index in the new order. A click on a badge reports
 * the row as a tag click, a click anywhere else on a row as an item click.
 */
namespace App.Widgets;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

/// <summary>
/// Rows are painted by OnDrawItem at one fixed height, and the mouse handlers turn presses into
/// clicks, hover highlights or drags, using the index fields below, each -1 when unset.
/// </summary>
internal sealed class OwnerDrawListBox : ListBox
{
    private bool _dragHandleEnabled;
    private Action<int, int> _itemMoved;
    private Action<int> _itemClicked;
    private Action<int> _tagClicked;
    /// <summary>
    /// Row under the last left-button press, kept until mouse-up, which reports a click only if the
    /// button is released over the same row.
    /// </summary>
    private int _pressedIndex = -1;
    /// <summary>
    /// Row being dragged; it is -1 when no drag is running and gates OnMouseMove, OnDrawItem's drop
    /// marker and the move in OnMouseUp.
    /// </summary>
    private int _dragIndex = -1;
    /// <summary>
    /// Row the dragged row will land on; it starts equal to _dragIndex, so a drag released where it
    /// began moves nothing.
    /// </summary>
    private int _dropIndex = -1;
    /// <summary>
    /// Row under the pointer, drawn with the pale background; -1 when the pointer is off every row.
    /// </summary>
    private int _hoverIndex = -1;

    public OwnerDrawListBox()
    {
        // With OwnerDrawFixed, every row has ItemHeight and is painted by OnDrawItem.
        DrawMode = DrawMode.OwnerDrawFixed;
        SelectionMode = SelectionMode.MultiExtended;
        // Without integral height the control can take any height, so the last row may show only
        // in part.
        IntegralHeight = false;
        BorderStyle = BorderStyle.FixedSingle;
        Font = Theme.GetFont(9f, FontStyle.Regular);
        // The two-line layout fits in 44: the title band runs from 4 to 23 and the description
        // band from 22 to 39.
        ItemHeight = Theme.ScaleInt(44);
        BackColor = Theme.SurfaceWhite;
        Margin = new Padding(0, 0, 0, Theme.ScaleInt(6));
    }

    public void SetDragHandleEnabled(bool enabled)
    {
        _dragHandleEnabled = enabled;
        // The repaint adds or removes the grip and shifts the text, because the grip takes
        // HandleWidth from the row's left.
        Invalidate();
    }

    /// <summary>
    /// Handlers are combined with +=, so several subscribers each get the event.
    /// </summary>
    public void AddItemMoved(Action<int, int> moved) => _itemMoved += moved;

    public void AddItemClicked(Action<int> clicked) => _itemClicked += clicked;

    public void AddTagClicked(Action<int> clicked) => _tagClicked += clicked;

    /// <summary>
    /// Replaces the rows, keeping the scroll position where it can; a row is selected when
    /// isSelected, if given, returns true for its index.
    /// </summary>
    public void SetItems(IEnumerable<BadgedItem> items, Func<int, bool> isSelected)
    {
        // TopIndex is taken before Items.Clear, because clearing resets the scroll position.
        var top = TopIndex;
        BeginUpdate();
        try
        {
            Items.Clear();
            foreach (var item in items) { Items.Add(item); }
            // With a null isSelected, the loop does not run and no row is selected.
            for (var index = 0; isSelected != null && index < Items.Count; index++)
            {
                if (isSelected(index)) { SetSelected(index, true); }
            }
            // The old top row is clamped to the new list; for example, top 12 with 5 rows gives
            // TopIndex 4.
            if (Items.Count > 0) { TopIndex = Math.Min(top, Items.Count - 1); }
        }
        finally
        {
            // EndUpdate is in finally, so painting resumes even if enumerating items or isSelected
            // throws.
            EndUpdate();
        }
    }

    /// <summary>
    /// A width of zero when the handle is off means e.X &lt; HandleWidth never holds, so no drag
    /// can start and the resize cursor never shows.
    /// </summary>
    private int HandleWidth => _dragHandleEnabled ? Theme.ScaleInt(18) : 0;

    /// <summary>
    /// Badge pills right-aligned on the title line of the row, last badge rightmost.
    /// </summary>
    private List<(Rectangle Bounds, string Text, Color Color)> BadgeBounds(int index, Rectangle row)
    {
        var result = new List<(Rectangle, string, Color)>();
        // An index out of range, or an item that is not a BadgedItem, gives no badges, so nothing
        // is drawn or hit.
        if (index < 0 || index >= Items.Count || Items[index] is not BadgedItem item) { return result; }
        var font = Theme.GetFont(7.5f, FontStyle.Regular);
        var right = row.Right - Theme.ScaleInt(8);
        var top = row.Top + Theme.ScaleInt(5);
        // Badges are placed from last to first, moving the right edge leftward, and Insert(0)
        // restores their order. At scale 1 with row.Right 300 and text widths 30 then 20, the last
        // badge spans 264 to 292 and the first spans 222 to 260.
        foreach (var (text, color) in Enumerable.Reverse(item.Badges))
        {
            var width = Theme.MeasureText(text, font).Width + Theme.ScaleInt(8);
            right -= width;
            result.Insert(0, (new Rectangle(right, top, width, Theme.ScaleInt(17)), text, color));
            right -= Theme.ScaleInt(4);
        }
        return result;
    }

    protected override void OnDrawItem(DrawItemEventArgs e)
    {
        var g = e.Graphics;
        var row = e.Bounds;
        var selected = (e.State & DrawItemState.Selected) != 0;
        // The background is drawn before the index check, so even a draw with index -1 clears its
        // area; selection wins over hover.
        using (var back = new SolidBrush(selected ? Theme.TintGreenWhite : e.Index == _hoverIndex ? Theme.NeutralPale : BackColor))
        {
            g.FillRectangle(back, row);
        }
        // The index is -1 when the list draws with no items.
        if (e.Index < 0 || e.Index >= Items.Count || Items[e.Index] is not BadgedItem item) { return; }
        Theme.ApplyQualitySettings(g);
        using (var line = new Pen(Theme.BorderGray))
        {
            g.DrawLine(line, row.Left, row.Bottom - 1, row.Right, row.Bottom - 1);
        }
        // An item marked hovered, or a selected row, carries a green bar on its left edge.
        if (selected || item.GetIsHovered())
        {
            using var accent = new SolidBrush(selected ? Theme.BrandGreen : Theme.BrandGreenLight);
            g.FillRectangle(accent, row.Left, row.Top, Theme.ScaleInt(3), row.Height - 1);
        }
        var left = row.Left + Theme.ScaleInt(8);
        if (_dragHandleEnabled)
        {
            using var grip = new SolidBrush(Theme.InkMuted);
            // The dot is at least 2 pixels at any scale; the grip is 2 columns of 3 dots, 5 apart,
            // centred on the row.
            var dot = Math.Max(2, Theme.ScaleInt(2));
            for (var column = 0; column < 2; column++)
            {
                for (var line = -1; line <= 1; line++)
                {
                    g.FillRectangle(grip, row.Left + Theme.ScaleInt(6) + column * Theme.ScaleInt(5),
                        row.Top + row.Height / 2 + line * Theme.ScaleInt(5) - dot / 2, dot, dot);
                }
            }
            left = row.Left + HandleWidth + Theme.ScaleInt(4);
        }
        // A null check state draws no box, and the text starts at left.
        if (item.GetCheckState() is bool isChecked)
        {
            var side = Theme.ScaleInt(14);
            var box = new Rectangle(left, row.Top + (row.Height - side) / 2, side, side);
            using (var frame = new Pen(isChecked ? Theme.BrandGreen : Theme.NeutralMid, Theme.ScaleFloat(1f)))
            {
                g.DrawRectangle(frame, box);
            }
            if (isChecked)
            {
                g.DrawImage(IconRenderer.RenderColoredIcon(IconKind.Check, side, Theme.BrandGreen, null), box);
            }
            left = box.Right + Theme.ScaleInt(8);
        }
        var badges = BadgeBounds(e.Index, row);
        // badges[0] is the leftmost pill, so the title stops 6 pixels short of it.
        var titleRight = badges.Count > 0 ? badges[0].Bounds.Left - Theme.ScaleInt(6) : row.Right - Theme.ScaleInt(8);
        var hasDescription = !string.IsNullOrEmpty(item.GetDescription());
        // A title without a description is centred in the row; an item marked selected gets the
        // emphasis face.
        var titleBounds = new Rectangle(left, row.Top + (hasDescription ? Theme.ScaleInt(4) : 0), Math.Max(0, titleRight - left),
            hasDescription ? Theme.ScaleInt(19) : row.Height);
        // NoPrefix shows '&' literally instead of as a mnemonic; EndEllipsis trims an overlong
        // title.
        Theme.DrawText(g, item.GetTitle(), item.GetIsSelected() ? Theme.GetEmphasisFont(9f) : Font, titleBounds, Theme.InkDark,
            TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
        if (hasDescription)
        {
            // The description may run the full width, because badges end at top 5 + 17 = 22, where
            // its band begins.
            Theme.DrawText(g, item.GetDescription(), Theme.GetFont(8f, FontStyle.Regular),
                new Rectangle(left, row.Top + Theme.ScaleInt(22), Math.Max(0, row.Right - Theme.ScaleInt(8) - left), Theme.ScaleInt(17)),
                Theme.InkMuted, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
        }
        foreach (var (bounds, text, color) in badges)
        {
            // Each pill is filled with Theme.Blend of its colour and white, and its text is drawn
            // in the colour itself.
            using (var path = Theme.CreatePillPath(bounds))
            using (var fill = new SolidBrush(Theme.Blend(color, Color.White, 0.85f)))
            {
                g.FillPath(fill, path);
            }
            Theme.DrawText(g, text, Theme.GetFont(7.5f, FontStyle.Regular), bounds, color,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
        }
        // While a row is dragged, a green line marks where it will land.
        if (_dragIndex >= 0 && e.Index == _dropIndex && _dropIndex != _dragIndex)
        {
            using var marker = new SolidBrush(Theme.BrandGreen);
            // The marker edge matches RemoveAt then Insert: in A B C D, moving B from 1 to 3 gives
            // A C D B, so it lands below D, and the line is drawn at the bottom.
            var y = _dropIndex > _dragIndex ? row.Bottom - Theme.ScaleInt(2) : row.Top;
            g.FillRectangle(marker, row.Left, y, row.Width, Theme.ScaleInt(2));
        }
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        // Any other button clears the press, so its mouse-up reports nothing.
        _pressedIndex = e.Button == MouseButtons.Left ? IndexFromPoint(e.Location) : -1;
        if (_dragHandleEnabled && _pressedIndex >= 0 && e.X < HandleWidth)
        {
            _dragIndex = _dropIndex = _pressedIndex;
            // Capture keeps moves and the release coming while the pointer is outside the control.
            Capture = true;
        }
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        if (_dragIndex >= 0)
        {
            // Above the first row lands first, below the last row lands last.
            var index = e.Y < 0 ? 0 : IndexFromPoint(new Point(Math.Max(0, Math.Min(ClientSize.Width - 1, e.X)), e.Y));
            // Below the last row IndexFromPoint finds nothing, so the drop goes to the last row.
            if (index < 0) { index = Items.Count - 1; }
            if (index != _dropIndex)
            {
                _dropIndex = index;
                Invalidate();
            }
            // While dragging, hover and cursor updates are skipped.
            return;
        }
        var hover = IndexFromPoint(e.Location);
        // Over the grip the cursor shows a vertical resize arrow; over a badge it shows a hand.
        Cursor = hover >= 0 && e.X < HandleWidth ? Cursors.SizeNS
            : hover >= 0 && BadgeBounds(hover, GetItemRectangle(hover)).Any(badge => badge.Bounds.Contains(e.Location)) ? Cursors.Hand
            : Cursors.Default;
        if (hover != _hoverIndex)
        {
            _hoverIndex = hover;
            Invalidate();
        }
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        base.OnMouseLeave(e);
        if (_hoverIndex < 0) { return; }
        _hoverIndex = -1;
        Invalidate();
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        base.OnMouseUp(e);
        // The press is copied and cleared first, so every release ends it, even on an early
        // return.
        var pressed = _pressedIndex;
        _pressedIndex = -1;
        if (_dragIndex >= 0)
        {
            var (from, to) = (_dragIndex, _dropIndex);
            // Drag state is cleared before rows move, so the repaint shows no marker.
            _dragIndex = _dropIndex = -1;
            Capture = false;
            // A drag released on its own row only repaints, then falls through to the click checks
            // below.
            if (to >= 0 && to != from)
            {
                var item = Items[from];
                BeginUpdate();
                Items.RemoveAt(from);
                Items.Insert(to, item);
                ClearSelected();
                // The moved row becomes the only selection.
                SetSelected(to, true);
                EndUpdate();
                // The event fires after EndUpdate, so handlers see the new order.
                _itemMoved?.Invoke(from, to);
                return;
            }
            Invalidate();
        }
        if (e.Button != MouseButtons.Left || pressed < 0 || IndexFromPoint(e.Location) != pressed) { return; }
        // Badge bounds are recomputed from the row's current rectangle, as in OnMouseMove.
        if (BadgeBounds(pressed, GetItemRectangle(pressed)).Any(badge => badge.Bounds.Contains(e.Location)))
        {
            _tagClicked?.Invoke(pressed);
            return;
        }
        _itemClicked?.Invoke(pressed);
    }
}
