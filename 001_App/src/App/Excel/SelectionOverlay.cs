/*
 * Turns the visible parts of the current selection into screen-pixel rectangles and keeps one
 * translucent, click-through form over each. GetVisibleRectangles only reads Excel state.
 * SyncOverlays then matches the forms list to its result by index, moving, creating or disposing
 * forms. That list is the only state kept between calls, and ClearOverlays empties it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using App.Widgets;

namespace App.Excel;

internal sealed class SelectionOverlay
{
  /// <summary>
  /// Limits how many selection areas are examined; each area can still yield one rectangle per
  /// pane.
  /// </summary>
  private const int MaxFormCount = 20;
  private const uint SwpNoSize = 0x0001;
  private const uint SwpNoMove = 0x0002;
  private const uint SwpNoActivate = 0x0010;
  private readonly List<Form> forms = [];

  private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

  [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
  private static extern bool SetWindowPos(IntPtr hWnd, IntPtr insertAfter, int x, int y, int width, int height, uint flags);

  [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr")]
  private static extern IntPtr SetWindowLongPtr(IntPtr hWnd, int index, IntPtr value);

  [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
  private static extern int SetWindowLong(IntPtr hWnd, int index, int value);

  public static IReadOnlyList<Rectangle> GetVisibleRectangles(global::Microsoft.Office.Interop.Excel.Application application)
  {
    var rectangles = new List<Rectangle>();
    // A selection that is not a range, or no active window, gives an empty list.
    if (application.Selection is not global::Microsoft.Office.Interop.Excel.Range selection || application.ActiveWindow is not { } window)
    {
      return rectangles;
    }

    var areaCount = 0;
    foreach (global::Microsoft.Office.Interop.Excel.Range area in selection.Areas)
    {
      if (++areaCount > MaxFormCount)
      {
        break;
      }

      var panes = window.Panes;
      for (var paneIndex = 1; paneIndex <= panes.Count; paneIndex++)
      {
        var pane = panes[paneIndex];
        // Split or frozen windows have several 1-based panes, and Intersect gives null where the
        // area is outside a pane's visible range.
        if (application.Intersect(area, pane.VisibleRange) is not global::Microsoft.Office.Interop.Excel.Range visible)
        {
          continue;
        }

        var visibleLeft = Convert.ToDouble(visible.Left);
        var visibleTop = Convert.ToDouble(visible.Top);
        var left = pane.PointsToScreenPixelsX((int)Math.Floor(visibleLeft));
        var top = pane.PointsToScreenPixelsY((int)Math.Floor(visibleTop));
        var right = pane.PointsToScreenPixelsX((int)Math.Floor(visibleLeft + Convert.ToDouble(visible.Width)));
        var bottom = pane.PointsToScreenPixelsY((int)Math.Floor(visibleTop + Convert.ToDouble(visible.Height)));
        if (right > left && bottom > top)
        {
          // Right and bottom are exclusive in FromLTRB, so the +1 keeps the last pixel: left 100
          // and right 150 give a width of 51.
          rectangles.Add(Rectangle.FromLTRB(left, top, right + 1, bottom + 1));
        }
      }
    }

    return rectangles;
  }

  public void SyncOverlays(IReadOnlyList<Rectangle> rectangles, IntPtr owner, IntPtr insertAfter)
  {
    // Extra forms are disposed from the end so the remaining indexes still match the rectangles.
    while (this.forms.Count > rectangles.Count)
    {
      this.forms[this.forms.Count - 1].Dispose();
      this.forms.RemoveAt(this.forms.Count - 1);
    }

    for (var index = 0; index < rectangles.Count; index++)
    {
      if (index < this.forms.Count)
      {
        if (this.forms[index].Bounds != rectangles[index])
        {
          this.forms[index].Bounds = rectangles[index];
        }

        continue;
      }

      var form = new OverlayForm { Bounds = rectangles[index] };
      form.SetOwnerHandle(owner);
      form.Show();
      // With no move, size or activation, this call only places the new form after insertAfter in
      // z-order. user32 exists only on Windows; elsewhere (Mono) the form keeps its own place.
      if (IsWindows)
      {
        _ = SetWindowPos(form.Handle, insertAfter, 0, 0, 0, 0, SwpNoActivate | SwpNoMove | SwpNoSize);
      }
      this.forms.Add(form);
    }
  }

  /// <summary>
  /// An empty list disposes every form, so the zero handles are never used.
  /// </summary>
  public void ClearOverlays() => this.SyncOverlays(Array.Empty<Rectangle>(), IntPtr.Zero, IntPtr.Zero);

  private sealed class OverlayForm : Form
  {
    private const int GwlpHwndParent = -8;
    private const int WsExTransparent = 0x00000020;
    private const int WsExToolWindow = 0x00000080;
    private const int WsExLayered = 0x00080000;
    private const int WsExNoActivate = 0x08000000;

    public OverlayForm()
    {
      FormBorderStyle = FormBorderStyle.None;
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.Manual;
      AutoScaleMode = AutoScaleMode.None;
      BackColor = Theme.TintGreenMuted;
      Opacity = 0.42;
    }

    public void SetOwnerHandle(IntPtr owner)
    {
      // GWLP_HWNDPARENT sets the owner of a top-level window; SetWindowLongPtr is exported only by
      // 64-bit user32, so 32-bit processes use SetWindowLong. Off Windows the form stays unowned.
      if (!IsWindows)
      {
        return;
      }

      if (IntPtr.Size == 8)
      {
        _ = SetWindowLongPtr(this.Handle, GwlpHwndParent, owner);
      }
      else
      {
        _ = SetWindowLong(this.Handle, GwlpHwndParent, owner.ToInt32());
      }
    }

    protected override bool ShowWithoutActivation => true;

    protected override CreateParams CreateParams
    {
      get
      {
        var parameters = base.CreateParams;
        // Layered plus transparent lets mouse clicks pass through, while tool-window and
        // no-activate keep the form out of Alt+Tab and from taking focus.
        parameters.ExStyle |= WsExTransparent | WsExToolWindow | WsExLayered | WsExNoActivate;
        return parameters;
      }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      // Draws a 2-unit border inset by one scaled pixel so it stays inside the form.
      using var pen = new Pen(Theme.BrandGreenDark, Theme.ScaleFloat(2f));
      e.Graphics.DrawRectangle(
        pen,
        Theme.ScaleInt(1),
        Theme.ScaleInt(1),
        this.Width - Theme.ScaleInt(2),
        this.Height - Theme.ScaleInt(2));
    }
  }
}
