/*
 * Shows text in Excel's status bar and clears it after a delay in seconds; a new message stops the
 * previous timer, so only the latest message's timer clears the bar.
 */
using System.Runtime.InteropServices;

namespace App.Excel;

using Excel = Microsoft.Office.Interop.Excel;

internal static class StatusBarMessenger
{
    private static System.Windows.Forms.Timer? _clearTimer;

    public static void ShowStatus(Excel.Application app, string text, int seconds = 6)
    {
        app.StatusBar = text;
        _clearTimer?.Stop();
        _clearTimer = new System.Windows.Forms.Timer { Interval = seconds * 1000 };
        _clearTimer.Tick += (_, _) =>
        {
            _clearTimer?.Stop();
            try
            {
                // False returns control of the status bar to Excel.
                app.StatusBar = false;
            }
            catch (COMException)
            {
            }
        };
        _clearTimer.Start();
    }
}
