/*
 * The key half of the licence-key dialog: from the first showing and after each edit the activate
 * button (the accept button) closes the dialog with OK only while the trimmed key is not empty.
 */
using System.Windows.Forms;
using App.Widgets;

namespace App.Dialogs
{
    internal sealed partial class InputDialog
    {
        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);
            RefreshKeyState();
        }

        private void RefreshKeyState()
        {
            ((AnimatedButton)this.AcceptButton).DialogResult = this.IsSizable().Length > 0 ? DialogResult.OK : DialogResult.None;
        }
    }
}
