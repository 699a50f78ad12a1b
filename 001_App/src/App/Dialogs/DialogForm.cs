/*
 * The base of the add-in's modal dialogs: a white body panel, laid out by the subclass, above a
 * button row whose first button sits at the right. A fixed dialog takes its height from the lowest
 * body control; a sizable one keeps the size it has when made sizable, and from then on its
 * content follows the body panel through OnContentResized.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using App.Widgets;

namespace App.Dialogs
{
    internal class DialogForm : Form
    {
        private readonly Panel bodyPanel;
        private readonly FlowLayoutPanel buttonRow;
        private bool sizable;

        /// <summary>width is the outer width in unscaled pixels.</summary>
        public DialogForm(string title, int width)
        {
            Text = title;
            AutoScaleMode = AutoScaleMode.None;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowIcon = false;
            ShowInTaskbar = false;
            Font = Theme.GetFont(9f, FontStyle.Regular);
            BackColor = Theme.SurfaceWhite;
            Size = new Size(Theme.ScaleInt(width), Theme.ScaleInt(240));
            bodyPanel = new Panel
            {
                Dock = DockStyle.Fill,
                BackColor = Theme.SurfaceWhite,
                Padding = new Padding(Theme.ScaleInt(20), Theme.ScaleInt(16), Theme.ScaleInt(20), Theme.ScaleInt(8))
            };
            buttonRow = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                FlowDirection = FlowDirection.RightToLeft,
                WrapContents = false,
                Height = Theme.ScaleInt(52),
                BackColor = Theme.NeutralPale,
                Padding = new Padding(Theme.ScaleInt(14), Theme.ScaleInt(10), Theme.ScaleInt(8), 0)
            };
            // The fill panel is added first, so the button row is docked before it.
            Controls.Add(bodyPanel);
            Controls.Add(buttonRow);
            bodyPanel.SizeChanged += (s, e) => OnContentResized();
        }

        public Panel GetBodyPanel()
        {
            return bodyPanel;
        }

        /// <summary>Buttons line up from the right in the order they are added.</summary>
        public AnimatedButton AddButton(string text, ButtonVariant variant, DialogResult result, IconKind? icon = null)
        {
            AnimatedButton button = new AnimatedButton(text, variant, icon) { DialogResult = result };
            buttonRow.Controls.Add(button);
            return button;
        }

        /// <summary>Shows the dialog modally, centred on the owner, or on the screen without one.</summary>
        public DialogResult ShowCentered(IWin32Window owner)
        {
            if (!IsFillingContent())
            {
                FitHeightToContent();
            }
            StartPosition = owner == null ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent;
            return ShowDialog(owner);
        }

        /// <summary>Called whenever the body panel changes size.</summary>
        protected virtual void OnContentResized()
        {
        }

        /// <summary>True while the content follows the form's size rather than setting it.</summary>
        protected bool IsFillingContent()
        {
            return sizable;
        }

        /// <summary>
        /// Sets the client height to the lowest body control's bottom edge and margin, plus the body
        /// padding and the button row.
        /// </summary>
        protected void FitHeightToContent()
        {
            int contentBottom = bodyPanel.Controls.Cast<Control>().Select(c => c.Bottom + c.Margin.Bottom).DefaultIfEmpty(0).Max();
            ClientSize = new Size(ClientSize.Width, contentBottom + bodyPanel.Padding.Bottom + buttonRow.Height);
        }

        protected void SetSizable(bool value)
        {
            bool becomesSizable = value && !sizable;
            sizable = value;
            FormBorderStyle = value ? FormBorderStyle.Sizable : FormBorderStyle.FixedDialog;
            MaximizeBox = value;
            if (becomesSizable)
            {
                FitHeightToContent();
            }
        }

        protected bool IsSizable()
        {
            return sizable;
        }
    }
}
