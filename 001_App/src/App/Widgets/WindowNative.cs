/*
 * Runs a batch of changes to a control without painting each step: its layout is suspended
 * meanwhile and, on Windows, its window stops redrawing (WM_SETREDRAW) and is repainted once at
 * the end. Elsewhere (Mono) only the layout is held back, since user32 is not there.
 */
namespace App.Widgets;

using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal static class WindowNative
{
    private const int WmSetRedraw = 0x000B;

    [DllImport("user32.dll")]
    private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

    public static void RunWithRedrawSuspended(Control control, Action action)
    {
        var redraw = control.IsHandleCreated && Environment.OSVersion.Platform == PlatformID.Win32NT;
        if (redraw) { SendMessage(control.Handle, WmSetRedraw, IntPtr.Zero, IntPtr.Zero); }
        control.SuspendLayout();
        try
        {
            action();
        }
        finally
        {
            control.ResumeLayout(true);
            if (redraw)
            {
                SendMessage(control.Handle, WmSetRedraw, (IntPtr)1, IntPtr.Zero);
                control.Invalidate(true);
            }
        }
    }
}
