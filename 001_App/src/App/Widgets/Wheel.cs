/*
 * The two wheel targets that WheelMessageFilter looks for up the parent chain of the control under
 * the cursor: a vertical scroller such as ScrollPanel, and a handler of the horizontal wheel.
 */
namespace App.Widgets;

/// <summary>
/// Scrolls by one wheel turn; delta is the signed wheel amount, positive toward the top.
/// </summary>
internal interface IWheelScrollable
{
    void ScrollBy(int delta);
}

/// <summary>
/// Takes a horizontal wheel turn; delta is the signed wheel amount.
/// </summary>
internal interface IWheelHandler
{
    void HandleHorizontalWheel(int delta);
}
