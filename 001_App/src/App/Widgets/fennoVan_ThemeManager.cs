/*
 * Recolours room-header and detail fills by swapping one interior colour for another across the
 * sheet. The chosen colours are kept as hidden sheet names and in the user settings. ApplyTheme
 * reads the stored colours, recolours from them to the targets, stores the targets and queues an
 * undo that reverses both steps. RefreshTheme and ApplyStoredTheme assume the sheet still carries
 * the default colours and paint over them. RoomNavigator unhides a room's rows and brings them
 * into view.
 */
using System;
using System.Collections.Generic;
using App.Excel;
using App.Text;

namespace App.Widgets
{
    using Excel = Microsoft.Office.Interop.Excel;

    /// <summary>
    /// Room perspective dye: recolors the room-header and detail fills of a
    /// sheet by swapping interior colors. The wanted colors are kept as sheet
    /// names and in the user settings.
    /// </summary>
    internal static partial class ThemeManager
    {
        private const string ThemeRoomName = "fennoVan_ThemeRoom";
        private const string ThemeDetailName = "fennoVan_ThemeDetail";
        private const string RoomSettingKey = "themeRoom";
        private const string DetailSettingKey = "themeDetail";
        /// <summary>
        /// These defaults are the colours a sheet is assumed to carry when none are stored.
        /// GetThemeColors falls back to them, and both refresh paths recolour from them.
        /// </summary>
        public static int DefaultRoomColor() => SheetStyler.MintTint;
        public static int DefaultDetailColor() => SheetStyler.WhiteColor;

        public static (int room, int detail) GetThemeColors(Excel.Worksheet ws)
        {
            return (ReadColor(ws, StringPool.GetString246(), DefaultRoomColor()), ReadColor(ws, StringPool.GetString247(), DefaultDetailColor()));
        }

        public static void ApplyTheme(Excel.Application app, Excel.Worksheet sheet, int targetRoom, int targetDetail)
        {
            // The old colours must be read before StoreColors overwrites the names, because the
            // recolour finds cells by their current fill and the undo needs them as well.
            var (oldRoom, oldDetail) = GetThemeColors(sheet);
            RecolorSheet(app, sheet, oldRoom, oldDetail, targetRoom, targetDetail);
            StoreColors(sheet, targetRoom, targetDetail);  // persist wanted colors on the sheet
            UserSettings.WriteInt(StringPool.GetString248(), targetRoom);
            UserSettings.WriteInt(StringPool.GetString249(), targetDetail);
            // The undo swaps the fills back and restores the sheet names, but the user settings
            // keep the new values.
            fennoVan.AddIn.Commands.UndoCommand.QueueUndo(app, StringPool.GetString250(), () =>
            {
                RecolorSheet(app, sheet, targetRoom, targetDetail, oldRoom, oldDetail);
                StoreColors(sheet, oldRoom, oldDetail);
            });
        }

        /// <summary>
        /// Paints the colors from the user settings over the default theme and
        /// stores them on the sheet. Default colors leave the sheet untouched.
        /// </summary>
        public static void RefreshTheme(Excel.Application app, Excel.Worksheet sheet)
        {
            int currentRoom = UserSettings.ReadInt(StringPool.GetString248(), DefaultRoomColor());
            int currentDetail = UserSettings.ReadInt(StringPool.GetString249(), DefaultDetailColor());
            // When both settings are at their defaults there is nothing to paint, and the sheet
            // names stay as they are.
            if (currentRoom == DefaultRoomColor() && currentDetail == DefaultDetailColor())
                return;
            RecolorSheet(app, sheet, DefaultRoomColor(), DefaultDetailColor(), currentRoom, currentDetail);
            StoreColors(sheet, currentRoom, currentDetail);
        }

        /// <summary>
        /// Paints the colors stored on the sheet over the default theme.
        /// </summary>
        public static void ApplyStoredTheme(Excel.Application app, Excel.Worksheet sheet)
        {
            var (wantedRoom, wantedDetail) = GetThemeColors(sheet);
            // Stored colours equal to the defaults skip the recolour, and the names are never
            // rewritten here.
            if (wantedRoom != DefaultRoomColor() || wantedDetail != DefaultDetailColor())
                RecolorSheet(app, sheet, DefaultRoomColor(), DefaultDetailColor(), wantedRoom, wantedDetail);
        }

        /// <summary>
        /// Swaps the room-header fill and then the detail fill across the used range. The two
        /// swatch lists share no colour, so the second swap never catches cells of the first.
        /// </summary>
        private static void RecolorSheet(Excel.Application app, Excel.Worksheet sheet, int oldRoom, int oldDetail, int newRoom, int newDetail)
        {
            Excel.Range used = sheet.UsedRange;
            ReplaceFillColor(app, used, oldRoom, newRoom);
            ReplaceFillColor(app, used, oldDetail, newDetail);
        }

        private static void ReplaceFillColor(Excel.Application app, Excel.Range usedRange, int oldColor, int newColor)
        {
            // Equal colours return early, so a theme that changes only one fill leaves the other
            // untouched.
            if (oldColor == newColor)
                return;
            // Both criteria are cleared so that settings left from an earlier find do not narrow
            // the match.
            app.FindFormat.Clear();
            app.ReplaceFormat.Clear();
            app.FindFormat.Interior.Color = oldColor;
            app.ReplaceFormat.Interior.Color = newColor;
            // SearchFormat and ReplaceFormat are true, so cells are matched by the FindFormat
            // interior. For example, every cell in usedRange filled with oldColor takes newColor.
            usedRange.Replace(StringPool.GetString18(), StringPool.GetString18(), Excel.XlLookAt.xlPart, Excel.XlSearchOrder.xlByRows, false, false, true, true);
        }

        private static void StoreColors(Excel.Worksheet ws, int room, int detail)
        {
            SetColorName(ws, StringPool.GetString246(), room);
            SetColorName(ws, StringPool.GetString247(), detail);
        }

        private static void SetColorName(Excel.Worksheet ws, string name, int color)
        {
            try { ws.Names.Item(name).Delete(); } catch (System.Runtime.InteropServices.COMException) { }
            // The colour is written in decimal after a pool prefix. ReadColor strips a leading '='
            // before parsing, so a RefersTo of =16777215 reads back as 16777215.
            ws.Names.Add(name, StringPool.GetString22() + color.ToString(), false);
        }

        private static int ReadColor(Excel.Worksheet ws, string name, int fallback)
        {
            try
            {
                // A missing name throws COMException, and text that is not an integer fails
                // TryParse. Both cases give the fallback.
                return int.TryParse((ws.Names.Item(name).RefersTo as string ?? StringPool.GetString18()).TrimStart('='), out int value) ? value : fallback;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                return fallback;
            }
        }

        /// <summary>
        /// Each entry pairs a display name with a fill, and the first entry equals
        /// DefaultRoomColor. The first five room names reappear as detail entries two to six.
        /// </summary>
        public static readonly (string name, int color)[] RoomThemes = new (string, int)[]
        {
            (StringPool.GetString251(), SheetStyler.MintTint),
            (StringPool.GetString252(), SheetStyler.ToRgb(214, 233, 250)),
            (StringPool.GetString253(), SheetStyler.ToRgb(250, 235, 204)),
            (StringPool.GetString254(), SheetStyler.ToRgb(230, 223, 247)),
            (StringPool.GetString255(), SheetStyler.ToRgb(251, 223, 214)),
            (StringPool.GetString256(), SheetStyler.ToRgb(226, 230, 234))
        };

        /// <summary>
        /// The first entry equals DefaultDetailColor.
        /// </summary>
        public static readonly (string name, int color)[] DetailThemes = new (string, int)[]
        {
            (StringPool.GetString257(), SheetStyler.WhiteColor),
            (StringPool.GetString251(), SheetStyler.ToRgb(241, 251, 245)),
            (StringPool.GetString252(), SheetStyler.ToRgb(239, 246, 253)),
            (StringPool.GetString253(), SheetStyler.ToRgb(253, 247, 234)),
            (StringPool.GetString254(), SheetStyler.ToRgb(245, 242, 252)),
            (StringPool.GetString255(), SheetStyler.ToRgb(254, 243, 239))
        };
    }

    internal static class RoomNavigator
    {
        private const int ViewMargin = 12;

        public static void NavigateToRoom(Excel.Application app, Excel.Worksheet sheet, RowBlock span)
        {
            // The pool format receives span.StartColumn() and span.EndColumn(), and the resulting
            // address selects whole rows.
            Excel.Range target = sheet.Rows[string.Format(StringPool.GetString233(), span.StartColumn(), span.EndColumn())];
            // The rows are unhidden before the jump so that a collapsed room becomes visible.
            target.EntireRow.Hidden = false;
            // The sheet is activated first because Select works only on the active sheet.
            sheet.Activate();
            // Goto with scroll true puts row StartColumn(), column 1, at the top-left of the
            // window.
            app.Goto(sheet.Cells[span.StartColumn(), 1], true);
            target.Select();
        }

        private static System.Collections.Generic.IEnumerable<Excel.Range> GetSpecialCells(Excel.Range range, Excel.XlCellType type, object value = null)
        {
            Excel.Range cells = null;
            // The lookup sits in its own try because C# forbids yield return inside a try that has
            // a catch. When nothing matches, SpecialCells throws, cells stays null and the
            // sequence is empty.
            try
            {
                Excel.Range used = ExcelHelper.IntersectWithUsedRange(range);
                if (used is object)
                    cells = used.SpecialCells(type, value ?? Type.Missing);
            }
            catch (System.Runtime.InteropServices.COMException) { }
            if (cells is null) yield break;
            // Non-contiguous results are flattened area by area.
            foreach (Excel.Range area in cells.Areas)
            {
                foreach (Excel.Range cell in area.Cells)
                    yield return cell;
            }
        }
    }
}
