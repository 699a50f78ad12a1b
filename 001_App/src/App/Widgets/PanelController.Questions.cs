/*
 * The questions page's part of the panel wiring that the other half left out: opening the
 * questions sheet, and the selection overlays again whenever the panel is shown on that page.
 */
namespace App.Widgets
{
    internal static partial class PanelController
    {
        /// <summary>
        /// Runs on the panel thread while ConnectPanel subscribes the panel's events.
        /// </summary>
        private static void ConnectQuestions(OptionsPanel panel)
        {
            panel.QuestionSheetRequested += () => RunForPage(PageQuestionsIndex, OpenQuestionSheet);
            // RefreshOverlays stops the timer while the panel is hidden, so a panel shown again
            // on the questions page starts it anew.
            var window = panel.ParentForm;
            window.VisibleChanged += (sender, e) =>
            {
                if (window.Visible && _currentPage == PageQuestionsIndex)
                {
                    QueueMacro(StartOverlayTimer);
                }
            };
        }

        /// <summary>
        /// Creates the questions sheet when the workbook has none, activates it and refreshes the
        /// page for it.
        /// </summary>
        private static void OpenQuestionSheet()
        {
            QuestionSheet.ActivateSheet(GetExcelInstance().ActiveWorkbook);

            RefreshPage();
        }
    }
}
