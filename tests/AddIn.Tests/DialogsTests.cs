/*
 * Drives the prompt and licence-key dialogs through a WinForms timer that acts on the newest
 * visible form. The timer ticks inside the modal loop each call starts, so the test can answer
 * while the call is still blocked. The tests count how often the validator and the extra message
 * boxes run.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using App.Dialogs;
using App.Widgets;
using PtoPro.Dialogs;
using Xunit;

public class DialogsTests
{
    /// <summary>
    /// Runs show while a timer hands the newest open form to act, as a person would; act runs
    /// after the tick, so a box it opens does not stop the timer.
    /// </summary>
    private static T Drive<T>(Func<T> show, Action<Form> act)
    {
        // The timer keeps firing until it is disposed, so act can be handed the same form again on
        // a later tick and must stay harmless if repeated.
        using (var timer = new Timer { Interval = 150 })
        {
            timer.Tick += (s, e) =>
            {
                Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
                if (top != null) top.BeginInvoke(new Action(() => act(top)));
            };
            timer.Start();
            return show();
        }
    }

    /// <summary>
    /// Depth-first search for the first TextBox under root, root included.
    /// </summary>
    private static TextBox Box(Control root) =>
        root as TextBox ?? root.Controls.Cast<Control>().Select(Box).FirstOrDefault(b => b != null);

    [Fact]
    public void PromptTextStaysOpenWhileTheValueIsRejected()
    {
        int messages = 0, asked = 0;
        // Traced: the initial "bad" is rejected, a message box appears and is closed, and the
        // prompt stays open; "BAD " is then entered and reaches the validator trimmed, which
        // accepts it by returning null. Two validator calls in all.
        string result = Drive(
            () => MessageBoxes.PromptText(null, "t", "p", "bad", v => { asked++; return v == "BAD" ? null : v == "bad" ? "rejected" : "?"; }),
            form =>
            {
                if (!(form is PromptDialog dialog)) { messages++; form.Close(); return; }
                if (messages > 0) Box(dialog).Text = "BAD ";
                dialog.DialogResult = DialogResult.OK;
            });
        Assert.Equal("BAD", result);
        Assert.Equal((1, 2), (messages, asked));
    }

    [Fact]
    public void PromptTextReturnsNullOnCancel()
    {
        int asked = 0;
        // Cancel returns null without calling the validator.
        string result = Drive(
            () => MessageBoxes.PromptText(null, "t", "p", "x", v => { asked++; return "rejected"; }),
            form => ((PromptDialog)form).CancelButton.PerformClick());
        Assert.Null(result);
        Assert.Equal(0, asked);
    }

    [Fact]
    public void LicenceKeyDialogKeepsAnEmptyKeyOut()
    {
        int clicks = 0;
        // Each accept click gets the next value: the empty key and the spaces must both leave the
        // dialog open, and only "AB-1" closes it with OK after three clicks; IsSizable() must then
        // return the entered key.
        using (var dialog = new InputDialog(0, 14, "status", "code"))
        {
            DialogResult result = Drive(() => dialog.ShowCentered(null), form =>
            {
                // First the untouched empty key, then only spaces, then a key.
                Box(form).Text = new[] { "", "  ", "AB-1" }[Math.Min(clicks, 2)];
                clicks++;
                form.AcceptButton.PerformClick();
            });
            Assert.Equal((DialogResult.OK, 3, "AB-1"), (result, clicks, dialog.IsSizable()));
        }
    }
}
