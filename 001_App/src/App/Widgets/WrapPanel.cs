/*
 * A wrapping flow panel that does not auto-size, so its owner sets its width and height, as
 * ArrangeStack does.
 */
namespace App.Widgets;

using System.Windows.Forms;

internal sealed class WrapPanel : FlowLayoutPanel
{
    public WrapPanel(params Control[] items)
    {
        WrapContents = true;
        AutoSize = false;
        BackColor = Theme.SurfaceWhite;
        Margin = new Padding(0, 0, 0, Theme.ScaleInt(4));
        Padding = Padding.Empty;
        Controls.AddRange(items);
    }
}
