/*
 * Draws a vertical grip that reports a drag as a proposed left edge in parent coordinates. It
 * never moves itself, so the DragMoved handler has to reposition it. Hover and drag turn the line
 * and dots green, and the line thickens while dragging.
 */
namespace App.Widgets;

using System;
using System.Drawing;
using System.Windows.Forms;
using App.Text;

internal sealed class SplitterHandle : Control
{
    private int? _dragStartX;
    private bool _hovered;
    
    public SplitterHandle()
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint |
            ControlStyles.OptimizedDoubleBuffer, true);
        Cursor = Cursors.VSplit;
        Width = Theme.ScaleInt(10);
        BackColor = Theme.NeutralLight;
        TooltipHelper.SetTooltip(this, App.Text.StringPool.GetString29());
    }
    
    public event Action<int> DragMoved;
    
    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        if (e.Button != MouseButtons.Left) { return; }
        _dragStartX = e.X;
        // Capture keeps mouse moves arriving after the pointer leaves the narrow handle.
        Capture = true;
        Invalidate();
    }
    
    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        // With Left 200, a press at x 4 and the pointer at x 30, the reported value is 226. Once
        // the handler sets Left to 226, the same pointer reads x 4 again, so the value holds
        // steady.
        if (_dragStartX is { } dragStartX) { DragMoved?.Invoke(Left + e.X - dragStartX); }
    }
    
    protected override void OnMouseUp(MouseEventArgs e)
    {
        base.OnMouseUp(e);
        _dragStartX = null;
        Capture = false;
        Invalidate();
    }
    
    protected override void OnMouseCaptureChanged(EventArgs e)
    {
        base.OnMouseCaptureChanged(e);
        // Capture lost during a drag, for example to another window, brings no mouse-up, so the
        // drag ends here.
        if (!Capture) { _dragStartX = null; Invalidate(); }
    }
    
    protected override void OnMouseEnter(EventArgs e)
    {
        base.OnMouseEnter(e);
        _hovered = true;
        Invalidate();
    }
    
    protected override void OnMouseLeave(EventArgs e)
    {
        base.OnMouseLeave(e);
        _hovered = false;
        Invalidate();
    }
    
    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        g.Clear(BackColor);
        var centerX = Width / 2;
        using (var line = new Pen(_dragStartX.HasValue || _hovered ? Theme.BrandGreen : Theme.NeutralMid, Theme.ScaleFloat(_dragStartX.HasValue ? 2.0f : 1.0f)))
        {
            g.DrawLine(line, centerX, 0, centerX, Height);
        }
        using (var dotBrush = new SolidBrush(_dragStartX.HasValue || _hovered ? Theme.BrandGreen : Theme.InkMuted))
        {
            for (var index = -1; index <= 1; index++)
            {
                // Three 4-pixel dots spaced 7 pixels apart, centered vertically on the line.
                g.FillRectangle(dotBrush, centerX - Theme.ScaleInt(2), Height / 2 + index * Theme.ScaleInt(7) - Theme.ScaleInt(2), Theme.ScaleInt(4), Theme.ScaleInt(4));
            }
        }
    }
}
