/*
 * Places visible child controls top to bottom inside a given width. EnableAutoLayout calls
 * PerformLayout on the host whenever a child added later resizes or changes visibility.
 */
namespace App.Widgets;

using System;
using System.Drawing;
using System.Windows.Forms;
using App.Text;

internal static class LayoutHelper
{
    /// <summary>
    /// Returns the y just below the last control's bottom margin. Starting at y 10, a 32-tall
    /// control with top margin 0 and bottom margin 6 is placed at 10, and the method returns 48.
    /// </summary>
    public static int ArrangeStack(Control.ControlCollection controls, int x, int y, int width)
    {
        var bottom = y;
        foreach (Control control in controls)
        {
            if (!control.Visible) { continue; }
            // Controls tagged with this pooled string are left out of the stack.
            if (control.Tag as string == App.Text.StringPool.GetString27()) { continue; }
            var itemWidth = Math.Max(Theme.ScaleInt(40), width - control.Margin.Horizontal);
            switch (control)
            {
                case WrapPanel wrapPanel:
                    wrapPanel.Width = itemWidth;
                    wrapPanel.Height = wrapPanel.GetPreferredSize(new Size(itemWidth, 0)).Height;
                    break;
                case ToneBadge badge:
                    badge.SetPreferredWidth(itemWidth);
                    badge.AutoSizeToText();
                    break;
                // A zero height in MaximumSize leaves the height unbounded, so the label wraps at
                // the item width.
                case Label label when label.AutoSize:
                    label.MaximumSize = new Size(itemWidth, 0);
                    break;
                default:
                    // Controls with this other tag keep their own width.
                    if (control.Tag as string != App.Text.StringPool.GetString28()) { control.Width = itemWidth; }
                    break;
            }
            control.Location = new Point(x + control.Margin.Left, bottom + control.Margin.Top);
            bottom = bottom + control.Margin.Top + control.Height + control.Margin.Bottom;
        }
        return bottom;
    }
    
    public static void EnableAutoLayout(Control host)
    {
        host.ControlAdded += (_, control) =>
        {
            control.Control.SizeChanged += (_, _) => host.PerformLayout();
            control.Control.VisibleChanged += (_, _) => host.PerformLayout();
        };
    }
}
