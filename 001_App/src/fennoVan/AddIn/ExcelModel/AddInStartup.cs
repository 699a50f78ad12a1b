/*
 * On load, queues a callback that runs once Excel can take macro calls, then repairs workbooks,
 * starts license syncing and refreshes the paste-format guard in that order; any exception
 * silently skips the remaining steps.
 */
using fennoVan.AddIn.Commands;

namespace fennoVan.AddIn.ExcelModel {
    using System;
    using App.Excel;
    using ExcelDna.Integration;
    using Excel = Microsoft.Office.Interop.Excel;

    public sealed class AddInStartup : IExcelAddIn {
        public void AutoOpen() {
            ExcelAsyncUtil.QueueAsMacro(delegate () {
                try {
                    WorkbookRepairer.Run((Excel.Application)ExcelDnaUtil.Application);
                    LicenseState.StartBackgroundSync();
                    FormatGuard.RefreshGuard((Excel.Application)ExcelDnaUtil.Application);
                } catch (Exception) { }
            });
        }

        public void AutoClose() { }
    }
}
