/*
 * Upgrades a workbook in two passes and counts every change. The first pass renames defined names
 * that carry a pooled old prefix. The second pass repoints shape macros whose action ends in a
 * pooled suffix, and it runs only when something was renamed or a particular pooled sheet exists.
 * A wrapper runs the repair and, when the count is positive, shows a status-bar message with the
 * workbook's name; any exception there is swallowed.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using App.Text;

namespace App.Excel {
    using Excel = Microsoft.Office.Interop.Excel;

    internal static class WorkbookRepairer {
        internal const string LegacyPrefix = "ProPTO_";
        internal const string CurrentPrefix = "ptoPRO_";

        /// <summary>
        /// Repairs every open workbook, each on its own, once Excel takes macros (AddInStartup).
        /// </summary>
        public static void Run(Excel.Application app) {
            foreach (Excel.Workbook workbook in app.Workbooks) {
                RepairAndNotify(app, workbook);
            }
        }

        public static int RepairWorkbook(Excel.Workbook workbook) {
            int changed = 0;
            foreach (Excel.Name definedName in workbook.Names) {
                string fullName = definedName.Name;
                // Sheet-scoped names read as Sheet!Name, so only the part after the bang is
                // tested; a workbook-level name has no bang and is tested whole.
                int bangIndex = fullName.IndexOf('!');
                string namePart = bangIndex >= 0 ? fullName.Substring(bangIndex + 1) : fullName; // namePart
                if (namePart.StartsWith(StringPool.GetString534(), StringComparison.Ordinal)) {
                    try {
                        // A rename that throws a COMException is skipped and not counted, so the
                        // loop goes on to the next name.
                        definedName.Name = StringPool.GetString535() + namePart.Substring(StringPool.GetString534().Length);
                        changed++;
                    } catch (COMException) { }
                }
            }
            if (changed == 0 && !HasWorksheet(workbook, StringPool.GetString267())) {
                return 0;
            }
            foreach (object sheet in workbook.Worksheets) {
                Excel.Worksheet ws = (Excel.Worksheet)sheet;
                foreach (Excel.Shape shape in ws.Shapes) {
                    string onAction;
                    try {
                        // Shapes whose OnAction cannot be read are skipped; a null action becomes
                        // a pooled default before the suffix test.
                        onAction = shape.OnAction ?? StringPool.GetString18();
                    } catch (COMException) { continue; }
                    if (onAction.EndsWith(StringPool.GetString536(), StringComparison.Ordinal)) {
                        // Every matching shape gets the same pooled action, whatever its old macro
                        // was, and each one adds to the count.
                        shape.OnAction = StringPool.GetString241();
                        changed++;
                    }
                }
            }
            return changed;
        }

        private static void RepairAndNotify(Excel.Application app, Excel.Workbook workbook) {
            try {
                if (RepairWorkbook(workbook) > 0) {
                    StatusBarMessenger.ShowStatus(app, StringPool.GetString538() + workbook.Name + StringPool.GetString539(), 6);
                }
            } catch (Exception) { }
        }

        private static bool HasWorksheet(Excel.Workbook workbook, string sheetName) {
            foreach (object sheet in workbook.Worksheets) {
                if (string.Equals(((Excel.Worksheet)sheet).Name, sheetName, StringComparison.OrdinalIgnoreCase)) {
                    return true;
                }
            }
            return false;
        }
    }
}
