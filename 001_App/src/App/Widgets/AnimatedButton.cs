/*
 * Defines a custom-painted push button that can act as a form's accept or cancel button through
 * IButtonControl. Two animated values track hover and press. The mouse handlers set their targets,
 * and OnPaint reads their current values to blend the fill, border and text colors for each style
 * variant. The width follows the measured label, and an optional icon is centered together with
 * the label as one block. A click on an enabled button passes a set DialogResult to the owning
 * form, then raises Click.
 */
namespace App.Widgets;

using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

internal class AnimatedButton : Control, IButtonControl
{
    /// <summary>
    /// Hover and press progress are driven toward 0 or 1 by the mouse handlers and read in OnPaint
    /// as blend weights. Only the second constructor argument differs: 0.16 for hover and 0.25 for
    /// press.
    /// </summary>
    private readonly AnimatedValue _hoverAnimator, _pressAnimator;
    private IconKind? _icon;
    private ButtonVariant _style;
    private DialogResult _dialogResult = DialogResult.None;
    
    public AnimatedButton(string text, ButtonVariant style = ButtonVariant.Secondary,
                          IconKind? icon = null)
    {
        // UserPaint, AllPaintingInWmPaint and OptimizedDoubleBuffer let OnPaint draw everything
        // into a buffer. ResizeRedraw repaints on resize, and Selectable lets the button take
        // focus so keyboard clicks work.
        SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable |
            ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint |
            ControlStyles.OptimizedDoubleBuffer, true);
        _hoverAnimator = new AnimatedValue(this, 0.16f);
        _pressAnimator = new AnimatedValue(this, 0.25f);
        
        Text = text;
        _style = style;
        _icon = icon;
        Font = Theme.GetEmphasisFont(9.0f);
        Cursor = Cursors.Hand;
        BackColor = Color.Transparent;
        Margin = new Padding(0, 0, Theme.ScaleInt(6), Theme.ScaleInt(6));
        Height = Theme.ScaleInt(32);
        // Set last because it measures Text with Font and depends on _icon, all of which are
        // assigned above.
        Width = GetPreferredWidth();
    }
    
    public DialogResult DialogResult
    {
        get => _dialogResult;
        set => _dialogResult = value;
    }
    
    public ButtonVariant Variant
    {
        get => _style;
        set
        {
            _style = value;
            Invalidate();
        }
    }
    
    /// <summary>
    /// The label width plus fixed padding, which is larger with an icon: a 60-pixel label gives 60
    /// + ScaleInt(44) with an icon and 60 + ScaleInt(28) without.
    /// </summary>
    public int GetPreferredWidth()
    {
        return Theme.MeasureText(Text, Font).Width + Theme.ScaleInt(_icon.HasValue ? 44 : 28);
    }
    
    public void NotifyDefault(bool value)
    { }
    
    public bool DoubleClickSuppressed
    {
        // Inverse of StandardDoubleClick. When true, each of two quick clicks is handled as a
        // single click instead of a double-click.
        get => !GetStyle(ControlStyles.StandardDoubleClick);
        set => SetStyle(ControlStyles.StandardDoubleClick, !value);
    }
    
    /// <summary>
    /// Goes through OnClick, so the Enabled check and the DialogResult hand-off also apply to
    /// keyboard and programmatic clicks.
    /// </summary>
    public void PerformClick()
    {
        OnClick(EventArgs.Empty);
    }
    
    protected override void OnTextChanged(EventArgs e)
    {
        base.OnTextChanged(e);
        // Width is recomputed from the new label, so a width set from outside is replaced on every
        // text change.
        Width = GetPreferredWidth();
        Invalidate();
    }
    
    protected override void OnMouseEnter(EventArgs e)
    {
        base.OnMouseEnter(e);
        _hoverAnimator.SetTarget(1.0f);
    }
    
    protected override void OnMouseLeave(EventArgs e)
    {
        base.OnMouseLeave(e);
        _hoverAnimator.SetTarget(0.0f);
        // Press is also released here, so dragging off the button while holding the mouse down
        // clears the pressed look.
        _pressAnimator.SetTarget(0.0f);
    }
    
    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        if (e.Button == MouseButtons.Left) { _pressAnimator.SetTarget(1.0f); }
        // Focus is taken on any mouse button, which leads to OnGotFocus and a repaint with the
        // focus ring.
        Focus();
    }
    
    protected override void OnMouseUp(MouseEventArgs e)
    {
        base.OnMouseUp(e);
        _pressAnimator.SetTarget(0.0f);
    }
    
    protected override void OnClick(EventArgs e)
    {
        if (!Enabled) { return; }
        // The form's DialogResult is set only for a value other than None, and before Click is
        // raised, so a Click handler can still reset it to keep the form open. When no form is
        // found, Click is still raised.
        if (DialogResult != DialogResult.None)
        {
            var form = FindForm();
            if (form != null) { form.DialogResult = DialogResult; }
        }
        base.OnClick(e);
    }
    
    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Space) { PerformClick(); }
    }
    
    protected override void OnGotFocus(EventArgs e)
    {
        base.OnGotFocus(e);
        Invalidate();
    }
    
    protected override void OnLostFocus(EventArgs e)
    {
        base.OnLostFocus(e);
        Invalidate();
    }
    
    protected override void OnEnabledChanged(EventArgs e)
    {
        base.OnEnabledChanged(e);
        Invalidate();
    }
    
    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        Theme.ApplyQualitySettings(g);
        var hoverEase = _hoverAnimator.CurrentValue;
        var pressEase = _pressAnimator.CurrentValue;
        // Inset by one pixel on the left, top and right and by two at the bottom: a 100x32 button
        // gives (1, 1, 98, 29) at unit scale.
        var rectangle = new RectangleF(Theme.ScaleFloat(1.0f), Theme.ScaleFloat(1.0f),
            Width - Theme.ScaleFloat(2.0f), Height - Theme.ScaleFloat(3.0f));
        var radius = Theme.ScaleFloat(2.0f);
        Color textColor;
        // Disabled overrides every variant: flat neutral fill, gray border and muted text,
        // whatever the hover or press state.
        if (!Enabled)
        {
            using (var path = Theme.CreateRoundedPath(rectangle, radius))
            {
                using (var disabledFill = new SolidBrush(Theme.NeutralLight))
                {
                    g.FillPath(disabledFill, path);
                    using (var disabledBorder = new Pen(Theme.BorderGray))
                    {
                        g.DrawPath(disabledBorder, path);
                    }
                }
            }
            textColor = Theme.InkMuted;
        }
        else if (_style == ButtonVariant.Primary)
        {
            using (var path = Theme.CreateRoundedPath(rectangle, radius))
            {
                // Primary draws no border. Its green is first blended toward the dark green by
                // hover, then that result is blended toward the deep green by press.
                var primaryColor = Theme.Blend(Theme.Blend(Theme.BrandGreen, Theme.BrandGreenDark, hoverEase), Theme.BrandDeepGreen, pressEase);
                using (var primaryFill = new SolidBrush(primaryColor))
                {
                    g.FillPath(primaryFill, path);
                }
            }
            textColor = Color.White;
        }
        else
        {
            Color fillColor, borderColor, hoverFill, hoverBorder;
            switch (_style)
            {
                case ButtonVariant.Danger:
                    (fillColor, borderColor, textColor, hoverFill, hoverBorder) = (Theme.SurfaceWhite, Theme.NeutralMid, Theme.DangerRed, Theme.DangerTint, Theme.DangerRed);
                    break;
                case ButtonVariant.Ghost:
                    (fillColor, borderColor, textColor, hoverFill, hoverBorder) = (Color.FromArgb(0, Theme.SurfaceWhite), Color.FromArgb(0, Theme.BorderGray), Theme.BrandGreenDark, Theme.NeutralLight, Color.FromArgb(0, Theme.BorderGray));
                    break;
                default:
                    (fillColor, borderColor, textColor, hoverFill, hoverBorder) = (Theme.SurfaceWhite, Theme.NeutralMid, Theme.InkDark, Theme.NeutralLight, Theme.SurfaceMid);
                    break;
            }
            using (var path = Theme.CreateRoundedPath(rectangle, radius))
            {
                // The fill moves from the resting fill toward hoverFill by hover, then toward a
                // 40% mix of hoverFill and the border color by press. The border follows hover
                // only.
                using (var stylizedFill = new SolidBrush(Theme.Blend(Theme.Blend(fillColor, hoverFill, hoverEase), Theme.Blend(hoverFill, borderColor, 0.4f), pressEase)))
                {
                    g.FillPath(stylizedFill, path);
                    using (var stylizedBorder = new Pen(Theme.Blend(borderColor, hoverBorder, hoverEase), Theme.ScaleFloat(1.0f)))
                    {
                        g.DrawPath(stylizedBorder, path);
                    }
                }
            }
        }
        if (Focused && Enabled)
        {
            // A dotted ring inset 3 pixels inside the button shape, drawn white on Primary so it
            // shows against the green fill.
            using (var focusRing = new Pen(_style == ButtonVariant.Primary ? Color.White : Theme.BrandGreen,
                Theme.ScaleFloat(1.0f)) { DashStyle = DashStyle.Dot })
            {
                g.DrawRectangle(focusRing, rectangle.X + Theme.ScaleFloat(3.0f),
                    rectangle.Y + Theme.ScaleFloat(3.0f),
                    rectangle.Width - Theme.ScaleFloat(6.0f), rectangle.Height - Theme.ScaleFloat(6.0f));
            }
        }
        // Icon and label are centered together. With a 16-pixel icon, a 6-pixel gap, a 60-pixel
        // label and bounds (1, 1, 98, 29), the block is 82 wide, the icon starts at x 9, and the
        // label box starts at 31 with width 62.
        var bounds = Rectangle.Round(rectangle);
        if (_icon.HasValue)
        {
            var iconSide = Theme.ScaleInt(16);
            var labelWidth = Theme.MeasureTextWithGraphics(g, Text, Font).Width;
            var blockWidth = iconSide + Theme.ScaleInt(6) + labelWidth;
            var blockX = bounds.X + (bounds.Width - blockWidth) / 2;
            // The icon is tinted with the text color and gets the fill color as its last argument.
            // It drops one pixel while pressed, matching the label.
            g.DrawImage(IconRenderer.RenderColoredIcon(_icon.Value, iconSide, textColor, _style == ButtonVariant.Primary ? Theme.BrandGreen : Theme.SurfaceWhite),
                blockX, bounds.Y + (bounds.Height - iconSide) / 2 + (pressEase > 0.5f ? 1 : 0),
                iconSide, iconSide
            );
            bounds = new Rectangle(blockX + iconSide + Theme.ScaleInt(6), bounds.Y,
                labelWidth + Theme.ScaleInt(2), bounds.Height);
        }
        // Past the halfway point of the press animation, the label shifts down one pixel.
        if (pressEase > 0.5f) { bounds.Offset(0, 1); }
        Theme.DrawText(g, Text, Font, bounds, textColor,
            TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix |
            TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter
        );
    }
}
