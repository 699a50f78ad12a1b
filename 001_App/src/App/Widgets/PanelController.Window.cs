/*
 * The other half of PanelController: creates the panel window on its own UI thread, subscribes
 * Excel's application events and the panel's events to the handlers, and keeps the window-size
 * name of the active workbook. The Win32 window calls are given here in managed form, under the
 * names the handlers use.
 */
using System;
using System.Drawing;
using System.Threading;
using App.Excel;
using App.Text;
using Microsoft.Office.Interop.Excel;
using Action = System.Action;
using Application = Microsoft.Office.Interop.Excel.Application;

namespace App.Widgets
{
    internal static partial class PanelController
    {
        /// <summary>
        /// Creates the window once, on a background thread that then runs its message loop, and
        /// waits until the window has a handle, so RunOnPanelWindow can post to it at once. Excel's
        /// events are subscribed with the first creation.
        /// </summary>
        private static void WaitForCreationIfNecessary()
        {
            if (_panelPage != null)
            {
                return;
            }

            using (var created = new ManualResetEventSlim())
            {
                var thread = new Thread(() =>
                {
                    var window = new PopupWindow();
                    var handle = window.Handle;
                    ConnectPanel(window.GetContentPanel());
                    _panelPage = window;
                    _paneIsReady = true;
                    created.Set();
                    System.Windows.Forms.Application.Run();
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();
                created.Wait();
            }

            ConnectExcel(GetExcelInstance());
        }

        private static void ConnectExcel(Application application)
        {
            application.SheetActivate += OnApplicationSheetActivate;
            application.WindowActivate += OnApplicationWindowActivate;
            application.WorkbookActivate += OnApplicationWorkbookActivate;
            application.WorkbookBeforeClose += OnApplicationWorkbookBeforeClose;
            application.SheetSelectionChange += OnApplicationSheetSelectionChange;
            _excelIsActive = true;
        }

        /// <summary>
        /// Runs on the panel thread: each page's request is queued as a macro, and actions that
        /// change the workbook go through RunForPage, so a sheet switch in between refuses them.
        /// </summary>
        private static void ConnectPanel(OptionsPanel panel)
        {
            panel.TabChanged += OnTabChanged;
            panel.CreateRequested += () =>
            {
                var name = panel.GetQuickName();
                var mode = panel.GetQuickMode();
                RunForPage(PageMainIndex, () => CreateEntry(name, mode));
            };
            panel.QuestionAddRequested += text => RunForPage(PageQuestionsIndex, () => AddQuestion(text));
            panel.QuestionOpened += question => RunForPage(PageQuestionsIndex,
                () => QuestionSheet.SelectQuestion(GetExcelInstance(), GetExcelInstance().ActiveWorkbook, question));
            panel.QuestionsDeleteRequested += questions => RunForPage(PageQuestionsIndex, () => DeleteQuestions(questions));
            panel.QuestionsRefreshRequested += OnRefreshRequested;
            panel.DocumentReloadRequested += OnRefreshRequested;
            panel.ExportRequested += (ids, mode, padding) => RunForPage(PageExportIndex, () => ActExport.Export(ids, mode, padding));
            ConnectRooms(panel);
            ConnectQuestions(panel);
            ConnectDocuments(panel);
        }

        /// <summary>
        /// The page is switched at once; the page's data is read on Excel's thread, where the
        /// overlay timer of the questions page also has to run.
        /// </summary>
        private static void OnTabChanged(int page)
        {
            _currentPage = page;
            QueueMacro(() =>
            {
                RefreshPage();
                StartOverlayTimer();
            });
        }

        /// <summary>
        /// Quick entry: the typed title, prefixed by the chosen kind, becomes the merged header
        /// over the selected columns, and each room block gets its sums there.
        /// </summary>
        internal static void CreateEntry(string name, int mode)
        {
            var worksheet = GetExcelInstance().ActiveSheet as Worksheet;
            var span = ExcelHelper.GetSelectionSpan(GetExcelInstance());

            if (worksheet == null || span == null)
            {
                RunOnPanelWindow(p => p.ShowQuickNotice(StringPool.GetString449(), Tone.Danger));
                return;
            }

            var title = Citations.SheetNames.PrefixByKind((Citations.WorkKind)mode, name);

            ExcelHelper.CreateEntry(worksheet, span.Start, span.End, title);

            RefreshPage();

            RunOnPanelWindow(p =>
            {
                p.ClearQuickInput();
                p.ShowQuickNotice(title, Tone.Neutral);
            });
        }

        /// <summary>
        /// Stores the size the user gave the visible panel in the active workbook, in unscaled
        /// pixels, before SetPanelVisible shows it again with that workbook's size or hides it.
        /// </summary>
        private static void SaveWindowSizeToSettings()
        {
            var panel = _panelPage;

            if (!_taskPaneIsVisible || !_paneIsReady || panel == null)
            {
                return;
            }

            var size = panel.Size;

            SetWindowSizeSettings(GetExcelInstance().ActiveWorkbook,
                new Size((int)Math.Round(size.Width / Theme.DpiScale), (int)Math.Round(size.Height / Theme.DpiScale)));
        }

        /// <summary>
        /// Activates the window with this handle when it is a window of this process.
        /// </summary>
        private static void ActivateWindow(IntPtr hwnd)
        {
            var form = System.Windows.Forms.Control.FromHandle(hwnd)?.FindForm();

            form?.BeginInvoke(new Action(form.Activate));
        }

        /// <summary>
        /// Answers the owner command for the panel window; any other window or command gives zero.
        /// </summary>
        private static IntPtr GetWindow(IntPtr hwnd, uint cmd)
        {
            return cmd == GwOwner ? PopupWindow.GetOwnerWindow(hwnd) : IntPtr.Zero;
        }
    }
}
