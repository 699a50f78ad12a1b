/*
 * Wraps Excel's main window handle as an IWin32Window so that Windows Forms dialogs can use Excel
 * as their owner.
 */
using System;
using System.Windows.Forms;

namespace App.Excel;

using Excel = Microsoft.Office.Interop.Excel;

internal sealed class WindowHandleAdapter : IWin32Window
{
    private readonly IntPtr _handle;

    public WindowHandleAdapter(Excel.Application app)
    {
        _handle = new IntPtr(app.Hwnd);
    }

    public IntPtr Handle => _handle;
}
