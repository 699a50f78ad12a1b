/*
 * Display texts of the licence prompt and the formula-notes command, in the namespaces that LicenseGate.cs
 * and FormulaNoteHelper.cs import. Like StringPool, each member returns its own name.
 */
namespace PtoProAddIn
{
    internal static class UiIcons
    {
        public static string ActivateSemanticOption => nameof(ActivateSemanticOption);
        public static string LaterSemanticOption => nameof(LaterSemanticOption);
    }
}

namespace PtoProAddIn.Generation
{
    internal static class GenerateStrings
    {
        public static string OpenBrowserFailedText() => nameof(OpenBrowserFailedText);
    }
}

namespace PtoProAddIn.Analysis
{
    internal static class CellNotesRules
    {
        public static string NoSelectionText() => nameof(NoSelectionText);
        public static string NoFormulaCellText() => nameof(NoFormulaCellText);
        public static string OverwriteUserNotesPromptFormat() => nameof(OverwriteUserNotesPromptFormat);
        public static string WarningProceedSuffix() => nameof(WarningProceedSuffix);
        public static string OverwriteUserNotesTitle() => nameof(OverwriteUserNotesTitle);
        public static string UndoTitle() => nameof(UndoTitle);
        public static string StatusShownSummary(int replaced, int kept) => nameof(StatusShownSummary) + " " + replaced + " " + kept;
    }
}
