/*
 * Keeps one floating panel window in step with the Excel session. Ribbon toggles and Excel
 * application events (sheet, window and workbook activation, workbook close, selection change)
 * arrive here; each path reads workbook state on Excel's thread and then pushes only the results
 * to the panel through RunOnPanelWindow, which posts to the panel's own thread with BeginInvoke.
 * Work started from the panel goes the other way through QueueMacro, so object model edits run as
 * queued Excel-DNA macros wrapped in HandleError. Static fields hold the shared state: the
 * volatile visibility, readiness and page fields are read from both threads, and _pageContexts
 * records which sheet each page last showed so that stale actions can be refused.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using App.Excel;
using App.Text;
using ExcelDna.Integration;
using ExcelDna.Integration.CustomUI;
using Microsoft.Office.Interop.Excel;
using fennoVan.AddIn.Commands;
using Action = System.Action;
using Application = Microsoft.Office.Interop.Excel.Application;

namespace App.Widgets
{
    internal static partial class PanelController
    {
        public const string TaskPaneName = "ptoPanel";

        private const string PanelSizeName = "fennoVan_PanelSize";

        private static Application _application;

        private static PopupWindow _panelPage;

        /// <summary>
        /// While false, RunOnPanelWindow drops every update and SetPanelVisible will not hide an
        /// existing panel.
        /// </summary>
        private static volatile bool _paneIsReady;

        private static volatile bool _taskPaneIsVisible;

        private static bool _taskPaneIsOpened;

        /// <summary>
        /// Stays false until the first show, so only that first SetPanelVisible(true) passes true
        /// as forceUpdate to ShowNearHandle.
        /// </summary>
        private static bool _userHasOpenedPanelWindow;

        /// <summary>
        /// Holds one of the Page*Index constants; RefreshPage, UpdateSelectionStatus and
        /// RefreshOverlays switch on it, and any value other than 0, 1 or 3 takes the requests
        /// branch.
        /// </summary>
        private static volatile int _currentPage;

        private const int PageMainIndex = 0;
        private const int PageRoomsIndex = 1;
        private const int PageQuestionsIndex = 2;
        private const int PageExportIndex = 3;

        private static volatile bool _excelIsActive;

        /// <summary>
        /// Windows Forms timers tick on the thread that created them, so Tick handlers run as
        /// ordinary message-loop calls.
        /// </summary>
        private static Timer _overlayTimer;

        private static Timer _selectionTimer;

        /// <summary>
        /// The GetWindow command that returns a window's owner handle.
        /// </summary>
        private const uint GwOwner = 4;

        private static SelectionOverlay _overlay = new SelectionOverlay();

        /// <summary>
        /// Holds one GetSheetContext string per page index, written when that page is last filled;
        /// RunForPage compares against it.
        /// </summary>
        private static readonly string[] _pageContexts = new string[4];

        public static IRibbonUI RibbonUi { get; set; }

        public static bool IsPanelVisible()
        {
            return _taskPaneIsVisible;
        }

        public static void SetPanelVisible(bool value)
        {
            WaitForCreationIfNecessary();

            // A panel that is not ready ignores RunOnPanelWindow, so a hide would do nothing; the
            // request becomes a show and the ribbon control is invalidated so its toggle state is
            // read again.
            if (!value && _panelPage != null && !_paneIsReady)
            {
                value = true;
                RibbonUi?.InvalidateControl(StringPool.GetString5());
            }

            SaveWindowSizeToSettings();

            _taskPaneIsVisible = value;

            if (value)
            {
                // Size and handle are read here on Excel's thread because the lambda below runs
                // later on the panel thread.
                var size = GetPanelSizeFromSettings(GetExcelInstance().ActiveWorkbook);
                var handle = new IntPtr(GetExcelInstance().Hwnd);
                // Read before the flag is set, so the value is true only on the first show.
                var forceUpdate = !_userHasOpenedPanelWindow;

                _userHasOpenedPanelWindow = true;

                RunOnPanelWindow(p =>
                {
                    _panelPage.Size = _panelPage.ScaleToDevice(size);

                    _panelPage.ShowNearHandle(handle, forceUpdate);
                });

                RefreshPage();

                return;
            }

            RunOnPanelWindow(p => _panelPage.Hide());
        }

        public static void RefreshIfVisible()
        {
            if (!_taskPaneIsVisible)
            {
                return;
            }

            RefreshPage();
        }

        private static Application GetExcelInstance() =>
            _application ?? (_application = (Application)ExcelDnaUtil.Application);

        internal static Application ExcelApplication => GetExcelInstance();

        internal static void ShowStatus(string message, Tone tone = Tone.Neutral)
        {
            RefreshPage();
            RunOnPanelWindow(p => p.ShowExportNotice(message, tone));
        }

        private static void ReturnFocusToExcel()
        {
            ActivateWindow(new IntPtr(GetExcelInstance().Hwnd));
        }

        /// <summary>
        /// The context is captured when the action is chosen and checked only when the queued macro
        /// runs, so an action picked on one sheet is not applied after the user switches sheets.
        /// The licence check then runs with a different feature string for the export page, and the
        /// action runs only if both checks pass.
        /// </summary>
        private static void RunForPage(int page, Action action)
        {
            var context = _pageContexts[page];

            QueueMacro(() =>
            {
                if (IsSameContext(context, page))
                {
                    if (LicenseGate.EnsureLicensed(GetExcelInstance(),
                            page == PageExportIndex ? StringPool.GetString829() : StringPool.GetString573()))
                    {
                        action();
                    }
                }
            });
        }

        /// <summary>
        /// Uses the workbook's full path, so two open files with the same name in different folders
        /// give different keys. A chart sheet or a COM failure yields the same fallback string, so
        /// those cases compare equal to each other.
        /// </summary>
        private static string GetSheetContext()
        {
            try
            {
                var worksheet = GetExcelInstance().ActiveSheet as Worksheet;

                return worksheet == null
                    ? StringPool.GetString18()
                    : ((Workbook)worksheet.Parent).FullName + StringPool.GetString375() + worksheet.Name;
            }
            catch (COMException)
            {
                return StringPool.GetString18();
            }
        }

        /// <summary>
        /// Builds the short form from the workbook name rather than the full path, for display
        /// only.
        /// </summary>
        private static string GetSheetDisplayName()
        {
            try
            {
                var worksheet = GetExcelInstance().ActiveSheet as Worksheet;

                return worksheet == null
                    ? StringPool.GetString18()
                    : ((Workbook)worksheet.Parent).Name + StringPool.GetString440() + worksheet.Name;
            }
            catch (COMException)
            {
                return StringPool.GetString18();
            }
        }

        /// <summary>
        /// On a mismatch, refreshes the panel and shows the notice in the slot of the requesting
        /// page; the questions page and any other index use ShowQuestionNotice. Returning false makes
        /// RunForPage skip the action.
        /// </summary>
        private static bool IsSameContext(string context, int page)
        {
            if (context == GetSheetContext())
            {
                return true;
            }

            RefreshPage();

            var text = string.Concat(StringPool.GetString441(), GetSheetDisplayName(), StringPool.GetString442());

            RunOnPanelWindow(p =>
            {
                if (page == PageMainIndex)
                {
                    p.ShowQuickNotice(text, Tone.Warning);
                    return;
                }

                if (page == PageRoomsIndex)
                {
                    p.ShowRoomNotice(text, Tone.Warning);
                    return;
                }

                if (page == PageExportIndex)
                {
                    p.ShowExportNotice(text, Tone.Warning);
                    return;
                }

                p.ShowQuestionNotice(text, Tone.Warning);
            });

            return false;
        }

        /// <summary>
        /// QueueAsMacro runs the delegate later on Excel's main thread in a macro context, where
        /// the object model may be edited; HandleError stops an exception from escaping into
        /// Excel-DNA.
        /// </summary>
        private static void QueueMacro(Action action)
        {
            ExcelAsyncUtil.QueueAsMacro(() => HandleError(action));
        }

        /// <summary>
        /// Reads _panelPage once into a local so that every check and the posted call use the same
        /// window. BeginInvoke returns at once, so callbacks run later; the handle and disposal
        /// checks repeat inside because the window can close in between. An
        /// InvalidOperationException from a handle destroyed before posting is swallowed, and the
        /// update is dropped.
        /// </summary>
        private static void RunOnPanelWindow(Action<OptionsPanel> update)
        {
            var panel = _panelPage;

            if (panel == null || _paneIsReady == false || !panel.IsHandleCreated)
            {
                return;
            }

            try
            {
                panel.BeginInvoke(new Action(() =>
                {
                    if (!panel.IsDisposed && panel.IsHandleCreated)
                    {
                        update(panel.GetContentPanel());
                    }
                }));
            }
            catch (InvalidOperationException)
            {
            }
        }

        private static Size GetPanelSizeFromSettings(Workbook workbook)
        {
            try
            {
                // Groups 1 and 2 of the match are parsed as width and height. A missing name makes
                // Names.Item throw a COMException, which falls through to StandardSize.
                var match = Regex.Match(workbook?.Names.Item(StringPool.GetString443()).RefersTo as string ?? StringPool.GetString18(),
                    StringPool.GetString444());

                if (match.Success)
                {
                    var size = PopupWindow.CompactSize;

                    // Each dimension is raised to at least CompactSize; with a compact size of 300
                    // by 400, a stored 100 by 900 returns 300 by 900.
                    return new Size(Math.Max(size.Width, int.Parse(match.Groups[1].Value)),
                        Math.Max(size.Height, int.Parse(match.Groups[2].Value)));
                }
            }
            catch (COMException)
            {
            }

            return PopupWindow.StandardSize;
        }

        private static void SetWindowSizeSettings(Workbook workbook, Size size)
        {
            if (workbook == null)
            {
                return;
            }

            // Compares against the clamped read-back value, so a size smaller than CompactSize
            // never compares equal and is written again on every call.
            if (GetPanelSizeFromSettings(workbook) == size)
            {
                return;
            }

            try
            {
                // The name is deleted before it is added again; a COMException when no name exists
                // yet is ignored.
                workbook.Names.Item(StringPool.GetString443()).Delete();
            }
            catch (COMException)
            {
            }

            // The false argument adds the name as hidden, so it does not show in the workbook's
            // name list.
            workbook.Names.Add(StringPool.GetString443(), string.Format(StringPool.GetString445(), size.Width, size.Height), false);
        }

        /// <summary>
        /// The checks run in order: no range selected, empty name, then a selection on the sheet
        /// named by GetString287. Each failure shows a message and leaves the workbook unchanged.
        /// </summary>
        private static void AddQuestion(string name)
        {
            var selection = GetExcelInstance().Selection as Range;

            if (selection == null)
            {
                FormulaNoteHelper.ShowMessage(GetExcelInstance(), StringPool.GetString460(), MessageBoxIcon.Asterisk);

                return;
            }

            if (name.Length == 0)
            {
                FormulaNoteHelper.ShowMessage(GetExcelInstance(), StringPool.GetString461(), MessageBoxIcon.Asterisk);

                return;
            }

            if (selection.Worksheet.Name == StringPool.GetString287())
            {
                FormulaNoteHelper.ShowMessage(GetExcelInstance(), StringPool.GetString462(), MessageBoxIcon.Asterisk);

                return;
            }

            var workbook = GetExcelInstance().ActiveWorkbook;

            QuestionSheet.AddQuestionRow(workbook, selection, name);

            // Takes the question with the highest Number as the one just added.
            var added = QuestionSheet.ReadQuestions(workbook).OrderByDescending(p => p.Number()).FirstOrDefault();

            RefreshPage();

            if (added != null)
            {
                UndoCommand.QueueUndo(GetExcelInstance(), string.Format(StringPool.GetString463(), added.Number()),
                    () =>
                    {
                        // Looks the question up again by Number when the undo runs, because the
                        // list may have changed since; if it is gone, the undo does nothing.
                        var current = QuestionSheet.ReadQuestions(workbook).FirstOrDefault(p => p.Number() == added.Number());

                        if (current != null)
                        {
                            QuestionSheet.DeleteQuestions(workbook, new[] { current });
                        }
                    });
            }

            RunOnPanelWindow(p =>
            {
                p.ClearQuestionInput();
                p.ShowQuestionNotice(StringPool.GetString825(), Tone.Neutral);
            });
        }

        private static void DeleteQuestions(IReadOnlyList<MergeRequest> questions)
        {
            // The prompt lists at most ten numbers and adds a suffix beyond that, so 12 questions
            // show ten entries plus the suffix. Button2 is the default, so pressing Enter
            // declines, and only Yes goes on to renumber.
            if (MessageBoxes.ShowMessage(
                    new WindowHandleAdapter(GetExcelInstance()),
                    string.Concat(string.Format(StringPool.GetString464(), questions.Count, string.Join(StringPool.GetString313(), questions.Take(10).Select(p => StringPool.GetString237() + p.Number().ToString())), questions.Count > 10 ? StringPool.GetString328() : StringPool.GetString18()), StringPool.GetString465()),
                    StringPool.GetString466(), MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question, MessageBoxDefaultButton.Button2, Array.Empty<string>()) != DialogResult.Yes)
                return;

            QuestionSheet.DeleteQuestions(GetExcelInstance().ActiveWorkbook, questions);

            RefreshPage();

            RunOnPanelWindow(p => p.ShowQuestionNotice(string.Format(StringPool.GetString831(), questions.Count), Tone.Neutral));
        }

        private static void RunLabelsOptionsAction(string labelName, string value)
        {
            var worksheet = GetExcelInstance().ActiveSheet as Worksheet;

            if (worksheet == null)
            {
                return;
            }

            // The value read here is what the undo entry restores; value is the value written.
            var current = SheetHelpers.GetLabel(worksheet, labelName);

            // Leaving early when the value is unchanged means no undo entry is queued for a
            // non-change.
            if (current == value)
            {
                return;
            }

            SheetHelpers.SetLabel(GetExcelInstance(), worksheet, labelName, value);
            UndoCommand.QueueUndo(GetExcelInstance(), StringPool.GetString484() + labelName, () =>
            {
                SheetHelpers.SetLabel(GetExcelInstance(), worksheet, labelName, current);
            });

            // A null value selects the second message form, which leaves the value out.
            var message = value == null
                ? string.Concat(StringPool.GetString237(), labelName, StringPool.GetString486())
                : string.Concat(StringPool.GetString237(), labelName, StringPool.GetString485(), value, StringPool.GetString389());

            RunOnPanelWindow(p => p.ShowRoomNotice(message, Tone.Neutral));
        }

        private static void RefreshPage()
        {
            if (_panelPage == null)
            {
                return;
            }

            // The page index is copied once, so the data read below and the context stored in
            // _pageContexts belong to the same page even if _currentPage changes before the
            // callback runs.
            var page = _currentPage;
            var context = GetSheetContext();
            var title = GetSheetDisplayName();
            Action<OptionsPanel> showPage;

            switch (page)
            {
                case PageMainIndex:
                    // All Excel reads happen here on the calling thread; the panel callbacks only
                    // receive the finished results.
                    var report = SheetReader.Read(GetExcelInstance());
                    showPage = p => p.ShowReport(report);
                    break;
                case PageRoomsIndex:
                    var rooms = ExcelHelper.ReadRooms(GetExcelInstance());
                    showPage = p => p.ShowRooms(rooms);
                    break;
                case PageExportIndex:
                    var document = FileLookup.Load(GetExcelInstance());
                    showPage = p => p.ShowDocument(document);
                    break;
                default:
                    var workbook = GetExcelInstance().ActiveWorkbook;
                    // With no active workbook, the requests page gets an empty list instead of
                    // reading questions.
                    var items = workbook != null ? QuestionSheet.ReadQuestions(workbook) : new List<MergeRequest>();
                    showPage = p => p.SetQuestions(items);
                    break;
            }

            RunOnPanelWindow(p =>
            {
                // The context is stored inside the callback, so it is recorded only when the panel
                // actually showed the data that RunForPage later checks against.
                _pageContexts[page] = context;
                _panelPage.SetTitle(title);
                showPage(p);
            });

            UpdateSelectionStatus();
        }

        private static void UpdateSelectionStatus()
        {
            // The rooms and export pages have no selection status; only the main and
            // requests pages update it.
            switch (_currentPage)
            {
                case PageMainIndex:
                    var span = ExcelHelper.GetSelectionSpan(GetExcelInstance());
                    var spanText = span == null
                        ? StringPool.GetString449()
                        : string.Format(StringPool.GetString492(), span.Label, span.Length);
                    RunOnPanelWindow(p => p.ShowQuickStatus(spanText));
                    return;
                case PageRoomsIndex:
                    break;
                case PageExportIndex:
                    break;
                default:
                    var selection = GetExcelInstance().Selection as Range;
                    string selectionText;

                    if (selection != null && selection.Worksheet.Name != StringPool.GetString287())
                    {
                        // Address[false, false] gives relative A1 references such as B2:C4 rather
                        // than $B$2:$C$4, and each area of a multi-area selection is joined into
                        // one string.
                        var addresses = string.Join(StringPool.GetString286(), selection.Areas.Cast<Range>()
                            .Select(area => area.Address[false, false, XlReferenceStyle.xlA1] ?? StringPool.GetString18()));
                        selectionText = string.Concat(StringPool.GetString493(), selection.Worksheet.Name, StringPool.GetString494(), addresses);
                    }
                    else
                    {
                        selectionText = StringPool.GetString460();
                    }

                    // For the requests page this replaces the sheet title that RefreshPage set
                    // just before.
                    RunOnPanelWindow(p => p.ShowQuestionStatus(selectionText));
                    break;
            }
        }

        /// <summary>
        /// Each call restarts a 200 ms timer, so a burst of selection changes gives one refresh 200
        /// ms after the last one. Tick stops the timer first, so it fires once per burst.
        /// </summary>
        private static void ScheduleSelectionRefresh()
        {
            if (_selectionTimer == null)
            {
                _selectionTimer = new Timer { Interval = 200 };
                _selectionTimer.Tick += (sender, args) =>
                {
                    _selectionTimer.Stop();

                    // A panel that exists but is still not ready is shown again instead of
                    // updated.
                    if (_taskPaneIsVisible && _panelPage != null && !_paneIsReady)
                    {
                        QueueMacro(() => SetPanelVisible(true));
                        return;
                    }

                    if (_taskPaneIsVisible)
                    {
                        QueueMacro(UpdateSelectionStatus);
                    }
                };
            }

            _selectionTimer.Stop();
            _selectionTimer.Start();
        }

        /// <summary>
        /// Refreshes once at once, then every 60 ms until RefreshOverlays stops the timer; after a
        /// stop, only another call here restarts it.
        /// </summary>
        private static void StartOverlayTimer()
        {
            if (_overlayTimer == null)
            {
                _overlayTimer = new Timer { Interval = 60 };
                _overlayTimer.Tick += (sender, args) => RefreshOverlays();
            }

            RefreshOverlays();
            _overlayTimer.Start();
        }

        private static void RefreshOverlays()
        {
            // When overlays are not needed, the timer stops and existing overlays are cleared on
            // the panel thread.
            if (!_excelIsActive || !_taskPaneIsVisible || _currentPage != PageQuestionsIndex)
            {
                _overlayTimer?.Stop();
                RunOnPanelWindow(p => _overlay.ClearOverlays());
                return;
            }

            IReadOnlyList<System.Drawing.Rectangle> rectangles;
            IntPtr handle;

            try
            {
                rectangles = SelectionOverlay.GetVisibleRectangles(GetExcelInstance());
                handle = new IntPtr(GetExcelInstance().Hwnd);
            }
            catch (Exception)
            {
                // A failed read skips only this tick; the timer keeps running and tries again.
                return;
            }

            RunOnPanelWindow(p =>
            {
                // The conditions are checked again on the panel thread, and the panel must also be
                // the active form, because state can change between posting and running.
                if (_excelIsActive && _currentPage == PageQuestionsIndex && ReferenceEquals(Form.ActiveForm, _panelPage))
                {
                    _overlay.SyncOverlays(rectangles, handle, _panelPage.Handle);
                    return;
                }

                _overlay.ClearOverlays();
            });
        }

        /// <summary>
        /// If the panel is owned by a window of the closing workbook, ownership moves to the first
        /// visible Excel window outside it, because Windows destroys owned windows along with their
        /// owner. If there is none, FirstOrDefault yields IntPtr.Zero.
        /// </summary>
        private static void SyncOwnerWindow(Workbook workbook)
        {
            var handle = _panelPage?.GetHandleWhenOwned() ?? IntPtr.Zero;

            if (handle == IntPtr.Zero)
            {
                return;
            }

            var workbookHandles = workbook.Windows.Cast<Window>().Select(p => new IntPtr(p.Hwnd)).ToList();

            if (!workbookHandles.Contains(GetWindow(handle, GwOwner)))
            {
                return;
            }

            var nextOwner = GetExcelInstance().Windows.Cast<Window>()
                .Where(p => p.Visible)
                .Select(p => new IntPtr(p.Hwnd))
                .FirstOrDefault(p => !workbookHandles.Contains(p));

            PopupWindow.SetOwnerWindow(handle, nextOwner);
        }

        private static void HandleError(Action worker)
        {
            try
            {
                worker();
            }
            catch (Exception e)
            {
                try
                {
                    // Turns screen updating and events back on, so an action that switched them
                    // off and then threw does not leave Excel in that state.
                    GetExcelInstance().ScreenUpdating = true;
                    GetExcelInstance().EnableEvents = true;
                }
                catch (COMException)
                {
                }

                FormulaNoteHelper.ShowMessage(GetExcelInstance(), StringPool.GetString500() + e.Message, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// The flag is cleared at once, but the ribbon invalidation is queued as a macro so it runs
        /// on Excel's thread.
        /// </summary>
        internal static void OnPanelClosed()
        {
            _taskPaneIsVisible = false;
            QueueMacro(() => RibbonUi?.InvalidateControl(StringPool.GetString5()));
        }

        internal static void OnRefreshRequested()
        {
            QueueMacro(() =>
            {
                if (LicenseGate.EnsureLicensed(GetExcelInstance()))
                {
                    RefreshPage();
                }
            });
        }

        /// <summary>
        /// Each event handler runs inside an Excel event callback and is wrapped in HandleError, so
        /// a failure shows a message instead of propagating into Excel.
        /// </summary>
        private static void OnApplicationSheetActivate(object sheet)
        {
            HandleError(RefreshIfVisible);
        }

        private static void OnApplicationWindowActivate(Workbook workbook, Window window)
        {
            HandleError(() =>
            {
                if (!_taskPaneIsVisible)
                {
                    return;
                }

                if (!_paneIsReady)
                {
                    SetPanelVisible(true);
                    return;
                }

                // Passes Excel's main window handle to ShowForOwner on the panel thread.
                var handle = new IntPtr(GetExcelInstance().Hwnd);
                RunOnPanelWindow(p => _panelPage.ShowForOwner(handle));
                RefreshPage();
            });
        }

        private static void OnApplicationWorkbookActivate(Workbook workbook)
        {
            HandleError(() =>
            {
                if (!_taskPaneIsVisible)
                {
                    return;
                }

                if (!_paneIsReady)
                {
                    SetPanelVisible(true);
                    return;
                }

                // Applies the newly active workbook's stored size, since each workbook keeps its
                // own size name.
                var size = GetPanelSizeFromSettings(workbook);

                RunOnPanelWindow(p => _panelPage.Size = _panelPage.ScaleToDevice(size));

                RefreshPage();
            });
        }

        private static void OnApplicationWorkbookBeforeClose(Workbook workbook, ref bool cancel)
        {
            HandleError(() =>
            {
                // Runs before the workbook closes, while its windows still exist and can be
                // compared.
                SyncOwnerWindow(workbook);
            });
        }

        /// <summary>
        /// Only schedules a debounced refresh; reading the selection waits for the timer.
        /// </summary>
        private static void OnApplicationSheetSelectionChange(object sheet, Range target)
        {
            HandleError(() =>
            {
                if (_taskPaneIsVisible)
                {
                    ScheduleSelectionRefresh();
                }
            });
        }
    }
}
