/*
 * The key half of the licence-key dialog: after each edit the activate button (the accept button)
 * closes the dialog with OK only while the trimmed key is not empty.
 */
using System.Windows.Forms;
using App.Widgets;

namespace App.Dialogs
{
    internal sealed partial class InputDialog
    {
        private void RefreshKeyState()
        {
            ((AnimatedButton)this.AcceptButton).DialogResult = this.IsSizable().Length > 0 ? DialogResult.OK : DialogResult.None;
        }
    }
}
