/*
 * Intercepts paste and the Delete, Backspace and Ctrl+V keys on worksheets that have marked
 * regions while a guard flag is on. The flag is kept in user settings: ApplyGuard stores and
 * applies it, and RefreshGuard re-applies it at startup. A paste is redirected only when the
 * selection is a range, the clipboard holds a copy and not a cut, and the sheet has regions;
 * otherwise the caller falls back to Excel's own paste. Sheet and workbook activation queue a
 * key-binding refresh, which calls OnKey only when the wanted state differs from the bound one.
 */
using System;
using System.Runtime.InteropServices;
using App.Widgets;
using ExcelDna.Integration;
using Microsoft.Office.Interop.Excel;
using Excel = Microsoft.Office.Interop.Excel;

namespace fennoVan.AddIn.Commands;

public static partial class FormatGuard
{
    public const string PasteCommandName = "ptoPRO_Paste";
    /// <summary>
    /// Settings value name for the saved flag; UpdateKeyBindings also passes it to OnKey as the
    /// procedure for each guarded key.
    /// </summary>
    private const string RegistryGuardValue = "formatGuard";

    private static bool _sheetHandlersAttached = false;
    /// <summary>
    /// Whether GuardedKeys are currently rebound; compared with the wanted state so OnKey runs only
    /// on a change.
    /// </summary>
    private static bool _keysBound = false;
    private static bool _guardEnabled = false;

    private static Excel.Application CurrentApp => (Excel.Application)ExcelDnaUtil.Application;

    public static bool IsGuardEnabled
    {
        get => _guardEnabled;
        private set => _guardEnabled = value;
    }

    /// <summary>Восстанавливает состояние после перезапуска Excel, если защита была включена.</summary>
    internal static void RefreshGuard(Excel.Application app)
    {
        // A missing value reads as false, so the guard stays off on a first run.
        if (UserSettings.ReadBool(RegistryGuardValue, false))
        {
            SetGuardEnabled(app, true);
        }
    }

    /// <summary>Сохраняет состояние между сеансами Excel и применяет его.</summary>
    internal static void ApplyGuard(Excel.Application app, bool enabled)
    {
        // Written before applying, so the stored flag holds the requested state even if applying
        // throws.
        UserSettings.WriteBool(RegistryGuardValue, enabled);
        SetGuardEnabled(app, enabled);
    }

    /// <summary>
    /// Sets the flag, attaches the activation handlers once, and binds or frees the guarded keys
    /// for the active sheet at once.
    /// </summary>
    internal static void SetGuardEnabled(Excel.Application app, bool enabled)
    {
        IsGuardEnabled = enabled;
        if (!_sheetHandlersAttached)
        {
            app.SheetActivate += OnSheetActivate;
            app.WorkbookActivate += OnWorkbookActivate;
            _sheetHandlersAttached = true;
        }
        UpdateKeyBindings(app);
    }

    /// <summary>
    /// The procedure the guarded keys are bound to. OnKey names no key, and only Ctrl+V comes with
    /// Ctrl held: it pastes through the guard. Delete and Backspace clear the selected cells'
    /// contents and leave their formats.
    /// </summary>
    [ExcelCommand(Name = RegistryGuardValue)]
    public static void RunGuardedKey()
    {
        if ((System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Control) != 0)
        {
            PasteWithGuard();
            return;
        }
        try
        {
            if (CurrentApp.Selection is Excel.Range cells)
            {
                cells.ClearContents();
            }
        }
        catch (COMException)
        {
        }
    }

    /// <summary>Вставка с учётом защиты; если защита не сработала, выполняется обычная вставка Excel.</summary>
    [ExcelCommand(Name = PasteCommandName)]
    public static void PasteWithGuard()
    {
        var app = CurrentApp;
        try
        {
            // False means the guard did not take this paste, because it is off, the sheet has no
            // regions, cut mode is active or no paste command is enabled, so Excel's native Paste
            // runs instead.
            if (!TryPasteCore(app))
            {
                app.CommandBars.ExecuteMso("Paste");
            }
        }
        catch (Exception error) when (error is COMException or InvalidCastException)
        {
        }
    }

    /// <summary>Выполняет вставку через защиту, если она включена; иначе возвращает false.</summary>
    internal static bool CanPasteWithGuard(Excel.Application app)
    {
        try
        {
            // When the guard is off this short-circuits before TryPasteCore; true means a deferred
            // paste is already scheduled.
            return IsGuardEnabled && TryPasteCore(app);
        }
        catch (Exception error) when (error is COMException or InvalidCastException)
        {
            return false;
        }
    }

    private static bool TryPasteCore(Excel.Application app)
    {
        // A selection that is not a range, such as a shape, is never intercepted.
        if (!IsGuardEnabled || app.Selection is not Excel.Range)
        {
            return false;
        }
        if (app.ActiveSheet is not Excel.Worksheet sheet)
        {
            return false;
        }
        // Вырезка (cut) не перехватывается — только вставка после копирования.
        if (app.CutCopyMode == Excel.XlCutCopyMode.xlCut)
        {
            return false;
        }
        if (SheetHelpers.GetRegions(sheet).Count == 0)
        {
            return false;
        }

        // PasteValues, which keeps the sheet's formats, is tried before Paste, and only the first
        // command Excel reports as enabled is scheduled.
        foreach (string msoId in PasteMsoIds)
        {
            if (app.CommandBars.GetEnabledMso(msoId))
            {
                // True is returned now, but the paste itself runs on a later tick.
                ExecuteMsoDeferred(app, msoId);
                return true;
            }
        }

        return false;
    }

    private static void ExecuteMsoDeferred(Excel.Application app, string msoId)
    {
        // Ставим вставку на следующий тик цикла сообщений.
        var timer = new System.Windows.Forms.Timer { Interval = 1 };
        // One-shot: the timer stops and disposes itself on its first tick, so each call runs
        // exactly one command.
        timer.Tick += (_, _) =>
        {
            timer.Stop();
            timer.Dispose();
            try
            {
                // A COM failure here is dropped, and because the caller already returned true, no
                // fallback paste follows.
                app.CommandBars.ExecuteMso(msoId);
            }
            catch (COMException)
            {
            }
        };
        timer.Start();
    }

    private static void OnSheetActivate(object sheet) => QueueKeyRefresh();
    private static void OnWorkbookActivate(Excel.Workbook wb) => QueueKeyRefresh();

    private static void QueueKeyRefresh()
    {
        // Queued to run in Excel's macro context; the application object is read again when it
        // runs.
        ExcelAsyncUtil.QueueAsMacro(() => UpdateKeyBindings(CurrentApp));
    }

    private static void UpdateKeyBindings(Excel.Application app)
    {
        try
        {
            // Keys are wanted only when the guard is on, the active sheet is a worksheet and that
            // sheet has at least one region.
            bool want =
                IsGuardEnabled
                && app.ActiveSheet is Excel.Worksheet sheet
                && SheetHelpers.GetRegions(sheet).Count > 0;
            if (want == _keysBound)
            {
                return;
            }

            foreach (string key in GuardedKeys)
            {
                if (want)
                {
                    app.OnKey(key, RegistryGuardValue);
                }
                else
                {
                    // Passing Type.Missing as the procedure gives the key back its normal Excel
                    // meaning.
                    app.OnKey(key, Type.Missing);
                }
            }

            // Set only after every key has been processed; a COM error partway leaves the old
            // value, so the next refresh tries again.
            _keysBound = want;
        }
        catch (COMException)
        {
        }
    }

    // Клавиши, которые переназначаются, пока на активном листе действует защита.
    private static readonly string[] GuardedKeys =
    {
        "{DELETE}", "{BACKSPACE}", "^v",
    };

    private static readonly string[] PasteMsoIds = { "PasteValues", "Paste" };
}
