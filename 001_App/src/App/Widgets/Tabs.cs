/*
 * Provides two painted header controls. HoverIconButton is a small square with a tooltip; as its
 * hover animation advances, it fades in a translucent fill and recolors its icon. SegmentedTabBar
 * splits its width into equal segments, tracks the hovered segment from mouse moves and selects it
 * on mouse down. The selected index changes at once and raises SelectionChanged, while a timer
 * eases a fractional visual index toward it so the underline slides. Label colors and the
 * underline are drawn from that visual index, and icons are shown only when every iconed tab fits.
 */
namespace App.Widgets;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

internal sealed class HoverIconButton : Control
{
    private readonly AnimatedValue _animator;
    private readonly IconKind _icon;
    private readonly Color _color;
    private readonly Color _background;
    private readonly Color _activeColor;
    
    public HoverIconButton(IconKind icon, Color color, Color background, Color activeColor, string label)
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor |
            ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        BackColor = Color.Transparent;
        _animator = new AnimatedValue(this, 0.2f);
        _icon = icon;
        _color = color;
        _background = background;
        _activeColor = activeColor;
        Size = new Size(Theme.ScaleInt(26), Theme.ScaleInt(26));
        Cursor = Cursors.Hand;
        TooltipHelper.SetTooltip(this, label);
    }
    
    protected override void OnMouseEnter(EventArgs e)
    {
        base.OnMouseEnter(e);
        _animator.SetTarget(1.0f);
    }
    
    protected override void OnMouseLeave(EventArgs e)
    {
        base.OnMouseLeave(e);
        _animator.SetTarget(0.0f);
    }
    
    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        Theme.ApplyQualitySettings(g);
        var hoverAmount = _animator.CurrentValue;
        if (hoverAmount > 0.0f)
        {
            // The fill alpha is the active color's own alpha scaled by hover: an alpha of 80 at
            // hover 0.5 gives 40. Nothing is filled at zero hover.
            using var hoverBrush = new SolidBrush(Color.FromArgb((int)(_activeColor.A * hoverAmount), _activeColor));
            g.FillRectangle(hoverBrush, 1, 1, Width - 2, Height - 2);
        }
        var iconPixels = Theme.ScaleInt(12);
        // The icon color moves from _color toward _background as hover rises.
        g.DrawImage(
            IconRenderer.RenderColoredIcon(_icon, iconPixels, Theme.Blend(_color, _background, hoverAmount), null),
            (Width - iconPixels) / 2, (Height - iconPixels) / 2, iconPixels, iconPixels
        );
    }
}

internal sealed class SegmentedTabBar : Control
{
    /// <summary>
    /// _index is the selected tab; _visualIndex is a float that trails it during the slide and
    /// positions the underline.
    /// </summary>
    private float _visualIndex;
    private int _index;
    private readonly List<(string Label, IconKind? Icon)> _tabs = [];
    /// <summary>
    /// Ticks about every 15 ms drive the slide. The timer runs only while _visualIndex has not
    /// reached _index.
    /// </summary>
    private readonly Timer _timer = new() { Interval = 15 };
    private int _hoveredIndex = -1;
    
    public SegmentedTabBar()
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint |
            ControlStyles.OptimizedDoubleBuffer, true);
        Height = Theme.ScaleInt(38);
        Font = Theme.GetEmphasisFont(9);
        Cursor = Cursors.Hand;
        _timer.Tick += (_, _) =>
        {
            var distance = _index - _visualIndex;
            // Each tick closes 28% of the remaining gap and snaps once within 0.02. Going from 0
            // to 2 gives 0.56, then about 0.96, then about 1.25, and so on until the snap.
            _visualIndex = Math.Abs(distance) < 0.02f ? _index : _visualIndex + distance * 0.28f;
            if (Math.Abs(_index - _visualIndex) < 0.001f) { _timer.Stop(); }
            Invalidate();
        };
        // The timer is not owned by a container, so it is disposed together with the control here.
        Disposed += (_, _) => _timer.Dispose();
    }
    
    public event Action<int> SelectionChanged;
    
    public int SelectedIndex
    {
        get => _index;
        set
        {
            // A value that equals the current index, is negative or is out of range is ignored.
            // SelectionChanged fires right away, before the slide finishes. With no tabs every
            // value is rejected and the index stays 0.
            if (value == _index || value < 0 || value >= _tabs.Count) { return; }
            _index = value;
            _timer.Start();
            SelectionChanged?.Invoke(value);
        }
    }
    
    public void AddSegment(string label, IconKind? icon = null)
    {
        _tabs.Add((label, icon));
        Invalidate();
    }
    
    /// <summary>
    /// Takes a float so the underline can sit between segments. Math.Max avoids division by zero
    /// when there are no tabs. At 306 pixels wide with three tabs and 3-pixel padding, each segment
    /// is 100 wide, and index 1.5 starts at x 153.
    /// </summary>
    private RectangleF SegmentBounds(float index)
    {
        var padding = Theme.ScaleFloat(3.0f);
        var width = (Width - padding * 2) / Math.Max(1, _tabs.Count);
        return new RectangleF(padding + width * index, padding, width, Height - padding * 2);
    }
    
    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        // Inverts the SegmentBounds arithmetic. A pointer past the last segment yields an index
        // equal to the tab count, which mouse down and painting both reject through their range
        // checks.
        var tabIndex = _tabs.Count == 0 ? -1 : (int)((e.X - Theme.ScaleFloat(3.0f)) / ((Width - Theme.ScaleFloat(6.0f)) / _tabs.Count));
        if (tabIndex == _hoveredIndex) { return; }
        _hoveredIndex = tabIndex;
        Invalidate();
    }
    
    protected override void OnMouseLeave(EventArgs e)
    {
        base.OnMouseLeave(e);
        _hoveredIndex = -1;
        Invalidate();
    }
    
    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        if (_hoveredIndex >= 0 && _hoveredIndex < _tabs.Count) { SelectedIndex = _hoveredIndex; }
    }
    
    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        Theme.ApplyQualitySettings(g);
        g.Clear(BackColor);
        using var line = new Pen(Theme.BorderGray, Theme.ScaleFloat(1.0f));
        g.DrawLine(line, 0f, Height - Theme.ScaleFloat(1.0f), Width, Height - Theme.ScaleFloat(1.0f));
        // Hover shading is skipped on the selected tab and stops one pixel short of the bottom
        // line.
        if (_hoveredIndex >= 0 && _hoveredIndex != _index && _hoveredIndex < _tabs.Count)
        {
            using var hoverBrush = new SolidBrush(Theme.NeutralLight);
            var hoverBounds = SegmentBounds(_hoveredIndex);
            g.FillRectangle(hoverBrush, hoverBounds.X, hoverBounds.Y, hoverBounds.Width, hoverBounds.Height - Theme.ScaleFloat(1.0f));
        }
        // The underline follows _visualIndex, so it slides while the timer runs. It is 3 pixels
        // tall and inset 4 pixels on each side.
        var accentBounds = SegmentBounds(_visualIndex);
        using (var accentBrush = new SolidBrush(Theme.BrandGreen))
        {
            g.FillRectangle(accentBrush, accentBounds.X + Theme.ScaleFloat(4.0f), Height - Theme.ScaleFloat(3.0f), accentBounds.Width - Theme.ScaleFloat(8.0f), Theme.ScaleFloat(3.0f));
        }
        // All or nothing: if any iconed tab's label plus icon width and spacing does not fit in
        // one segment, no tab draws its icon.
        var useIcons = _tabs.All(tab => !tab.Icon.HasValue || SegmentBounds(0f).Width > Theme.MeasureTextWithGraphics(g, tab.Label, Font).Width + Theme.ScaleInt(14) + Theme.ScaleInt(19
        ));
        for (var index = 0; index < _tabs.Count; index++)
        {
            var bounds = SegmentBounds(index);
            // The tab nearest the sliding underline takes the selected color, so the highlight
            // switches once the underline passes halfway.
            var isSelected = Math.Abs(_visualIndex - index) < 0.5f;
            var tabColor = isSelected ? Theme.BrandGreenDark : Theme.InkMid;
            var (label, icon) = _tabs[index];
            var textSize = Theme.MeasureTextWithGraphics(g, label, Font);
            var iconSize = Theme.ScaleInt(14);
            var drawIcon = icon.HasValue && useIcons;
            // Icon and label are centered as one block, with a 5-pixel gap after the icon.
            var contentWidth = textSize.Width + (drawIcon ? iconSize + Theme.ScaleInt(5) : 0);
            var x = (int)(bounds.X + (bounds.Width - contentWidth) / 2);
            if (drawIcon)
            {
                g.DrawImage(IconRenderer.RenderColoredIcon(icon.Value, iconSize, tabColor, BackColor),
                    x, (int)(bounds.Y + (bounds.Height - iconSize) / 2), iconSize, iconSize
                );
                x += iconSize + Theme.ScaleInt(5);
            }
            Theme.DrawText(g, label, Font, new Rectangle(x, (int)bounds.Y, textSize.Width + Theme.ScaleInt(2), (int)bounds.Height), tabColor,
                TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter
            );
        }
    }
}
