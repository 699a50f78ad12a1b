/*
 * The floating window beside Excel that holds the OptionsPanel. PanelController creates it on a
 * thread of its own and reaches it only through BeginInvoke. The owner relation to an Excel
 * window is kept by the window itself as a handle, so it can be read and moved from Excel's
 * thread; closing by the user only hides the window and tells PanelController.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace App.Widgets
{
    internal sealed class PopupWindow : Form
    {
        /// <summary>
        /// The smallest size a stored panel size is raised to, in unscaled pixels.
        /// </summary>
        public static Size CompactSize => new Size(300, 400);

        /// <summary>
        /// The size used while the active workbook stores none.
        /// </summary>
        public static Size StandardSize => new Size(360, 640);

        private readonly OptionsPanel _content;

        /// <summary>
        /// Both handles are plain fields, so Excel's thread can read and move the owner without
        /// touching the window.
        /// </summary>
        private volatile IntPtr _handle;

        private IntPtr _owner;

        public PopupWindow()
        {
            AutoScaleMode = AutoScaleMode.None;
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            MinimumSize = ScaleToDevice(CompactSize);
            _content = new OptionsPanel { Dock = DockStyle.Fill };
            Controls.Add(_content);
        }

        public Size ScaleToDevice(Size size)
        {
            return new Size(Theme.ScaleInt(size.Width), Theme.ScaleInt(size.Height));
        }

        public OptionsPanel GetContentPanel()
        {
            return _content;
        }

        public void SetTitle(string text)
        {
            Text = text;
        }

        /// <summary>
        /// Gives the handle of the owned window, or zero while the window has no owner.
        /// </summary>
        public IntPtr GetHandleWhenOwned()
        {
            return _owner == IntPtr.Zero ? IntPtr.Zero : _handle;
        }

        /// <summary>
        /// Gives the owner of the window with this handle, or zero for any other window.
        /// </summary>
        internal static IntPtr GetOwnerWindow(IntPtr window)
        {
            return FromHandle(window) is PopupWindow popup ? popup._owner : IntPtr.Zero;
        }

        public static void SetOwnerWindow(IntPtr window, IntPtr newOwner)
        {
            if (FromHandle(window) is PopupWindow popup)
            {
                popup._owner = newOwner;
            }
        }

        /// <summary>
        /// Places the window at the right edge of the owner (or of the screen when the owner is
        /// not a window of this process) the first time, then keeps where the user moved it.
        /// </summary>
        public void ShowNearHandle(IntPtr owner, bool forceUpdate)
        {
            _owner = owner;

            if (forceUpdate)
            {
                var bounds = FromHandle(owner)?.FindForm()?.Bounds ?? Screen.PrimaryScreen.WorkingArea;
                var margin = Theme.ScaleInt(16);
                Location = new Point(Math.Max(bounds.Left, bounds.Right - Width - margin), bounds.Top + margin);
            }

            Show();
        }

        public void ShowForOwner(IntPtr owner)
        {
            _owner = owner;
            Show();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            _handle = Handle;
        }

        /// <summary>
        /// Closing by the user keeps the window and its thread, and only hides it.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);

            if (e.CloseReason != CloseReason.UserClosing)
            {
                return;
            }

            e.Cancel = true;
            Hide();
            PanelController.OnPanelClosed();
        }
    }
}
