/*
 * Gives controls their hover tips through one shared ToolTip, which also shows over the panel
 * while Excel keeps the focus.
 */
namespace App.Widgets;

using System.Windows.Forms;

internal static class TooltipHelper
{
    private static ToolTip _toolTip;

    public static void SetTooltip(Control control, string text)
    {
        _toolTip ??= new ToolTip { InitialDelay = 500, ReshowDelay = 100, AutoPopDelay = 10000, ShowAlways = true };
        _toolTip.SetToolTip(control, text);
    }
}
