/*
 * Text labels for the dialogs and the panel. WrappingLabel sizes itself to its text and, once a
 * MaximumSize width is set (ArrangeStack sets it to the row width), wraps at that width and grows
 * in height. StyledLabel is one in the add-in's look: a caption above a field, or a smaller hint.
 */
namespace App.Widgets;

using System;
using System.Drawing;
using System.Windows.Forms;

internal class WrappingLabel : Label
{
    public WrappingLabel()
    {
        AutoSize = true;
        UseMnemonic = false;
    }

    /// <summary>
    /// With a maximum width the text is measured wrapped at it, whatever the platform's own label
    /// does with MaximumSize.
    /// </summary>
    public override Size GetPreferredSize(Size proposedSize)
    {
        if (MaximumSize.Width <= 0) { return base.GetPreferredSize(proposedSize); }
        var textSize = TextRenderer.MeasureText(Text, Font, new Size(Math.Max(1, MaximumSize.Width - Padding.Horizontal), int.MaxValue),
            TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix);
        return new Size(Math.Min(MaximumSize.Width, textSize.Width + Padding.Horizontal), textSize.Height + Padding.Vertical);
    }
}

internal sealed class StyledLabel : WrappingLabel
{
    /// <summary>
    /// A hint is set in the smaller regular face, a caption in the emphasis face; both in the
    /// mid ink on white.
    /// </summary>
    public StyledLabel(string text, bool hint)
    {
        Text = text;
        Font = hint ? Theme.GetFont(8.5f, FontStyle.Regular) : Theme.GetEmphasisFont(9f);
        ForeColor = Theme.InkMid;
        BackColor = Theme.SurfaceWhite;
        Margin = new Padding(0, 0, 0, Theme.ScaleInt(6));
    }
}
