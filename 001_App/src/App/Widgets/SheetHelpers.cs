/*
 * Wraps worksheet access for the room sheets: named ranges, marker shapes and sheet-level names.
 * The private helpers GetNamedRange, GetShapeText and GetTopLeftCell turn COM failures into null
 * or a fallback string, so the public helpers test for null instead of catching. A marker shape is
 * one whose trimmed text starts with one shared pool string, whether it is found by row band or by
 * a name suffix. The class holds no state, and every call reads the sheet afresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using App.Excel;
using App.Text;

namespace App.Widgets
{
    using Excel = Microsoft.Office.Interop.Excel;

    internal static class SheetHelpers
    {
        public const string ToggleRoomName = "fennoVan_ToggleRoom";
        public const string TemplateName = "fennoVan_Template";
        public const string TemplateClearNumbersName = "fennoVan_TemplateClearNumbers";
        public const string RoomNamePrefix = "fennoVan_Room_";

        /// <summary>
        /// True when the pool name resolves to a range on this sheet, because a missing name yields
        /// null from GetNamedRange.
        /// </summary>
        public static bool HasToggleRoom(Excel.Worksheet ws) => (GetNamedRange(ws, StringPool.GetString228()) is object);
        public static void DeleteToggleNames(Excel.Worksheet ws)
        {
            // Each name is deleted on its own, so a missing first name does not stop the second
            // from being removed.
            foreach (var name in new string[] { StringPool.GetString228(), StringPool.GetString229() })
                try { ws.Names.Item(name).Delete(); } catch (COMException) { }
        }

        public static bool ToggleRowHidden(Excel.Worksheet ws, string name)
        {
            Excel.Range range = GetNamedRange(ws, name);
            if (range is null)
                return false;
            Excel.Range entireRow = range.EntireRow;
            // Hidden is a boolean only when all rows agree. Any other value, such as a mixed
            // state, counts as shown, so the toggle then hides every row.
            object hidden = range.EntireRow.Hidden;
            entireRow.Hidden = !(hidden is bool && (bool)hidden);
            return true;
        }

        /// <summary>
        /// The sheet's marked regions: the rows of each room block ExcelHelper reads, one per room,
        /// its header row first, top-down.
        /// </summary>
        public static IReadOnlyList<Excel.Range> GetRegions(Excel.Worksheet ws) =>
            ExcelHelper.ReadBlocks(ws).Select(block => RowsOf(ws, block.Start, block.End)).ToList();

        /// <summary>
        /// Marks the room whose marker shape is named shapeName: the sheet's toggle-room name is
        /// pointed at the room's rows below its header, and those rows are hidden or shown. Returns
        /// that name, or null when the shape or its room is not found or the room has no such rows.
        /// </summary>
        public static string TogglePicked(Excel.Worksheet ws, string shapeName)
        {
            Excel.Shape shape = FindShape(ws, shapeName);
            Excel.Range cell = shape is null ? null : GetTopLeftCell(shape);
            if (cell is null)
                return null;
            foreach (Excel.Range room in GetRegions(ws))
            {
                int first = room.Row, last = room.Row + room.Rows.Count - 1;
                if (cell.Row < first || cell.Row > last)
                    continue;
                return MarkRooms(ws, new[] { new RowBlock(first, last, null) });
            }
            return null;
        }

        /// <summary>
        /// Marks several rooms at once: the toggle-room name is pointed at the rows below each
        /// header, and those rows are hidden or shown together. Returns that name, or null when no
        /// room has rows below its header.
        /// </summary>
        public static string MarkRooms(Excel.Worksheet ws, IEnumerable<RowBlock> rooms)
        {
            // The header row keeps the marker shape, so it stays visible and can be clicked again.
            string rows = string.Join(",", rooms.Where(room => room.End > room.Start).Select(room => RowsReference(ws, room.Start + 1, room.End)));
            if (rows.Length == 0)
                return null;
            SetName(ws, StringPool.GetString228(), StringPool.GetString22() + rows);
            ToggleRowHidden(ws, StringPool.GetString228());
            return StringPool.GetString228();
        }

        /// <summary>
        /// Drops the mark: the marked rows are shown and the toggle names removed. False when the
        /// sheet has no marked room.
        /// </summary>
        public static bool UnmarkRooms(Excel.Worksheet ws)
        {
            Excel.Range marked = GetNamedRange(ws, StringPool.GetString228());
            if (marked is null)
                return false;
            marked.EntireRow.Hidden = false;
            DeleteToggleNames(ws);
            return true;
        }

        /// <summary>
        /// Copies the template room's rows in above row, shows them, writes the title into the
        /// header cell under the room's marker and names the rows as the room key. The copy's
        /// numbers are set to 0 when clearNumbers is set, and its marker shape takes the key.
        /// </summary>
        public static void AddRoom(Excel.Worksheet ws, string templateKey, int row, string key, string title, bool clearNumbers)
        {
            int height = GetNamedRange(ws, RoomNamePrefix + templateKey).Rows.Count;
            Excel.Range rows = RowsOf(ws, row, row + height - 1);
            rows.Insert();
            // Read again after the insert, which moves a template that lay below the new rows.
            Excel.Range template = GetNamedRange(ws, RoomNamePrefix + templateKey);
            template.EntireRow.Copy(rows);
            rows.EntireRow.Hidden = false;
            // Before the title, which a numeric title would otherwise lose to the clearing.
            if (clearNumbers)
                ClearNumbers(rows);
            ((Excel.Range)ws.Cells[row, GetShapeColumn(ws, template.Row, template.Row + height - 1)]).Value2 = title;
            Excel.Shape marker = FindShapeInRows(ws, row, row + height - 1);
            if (marker is object)
                PrefixShapeName(marker, key);
            SetName(ws, RoomNamePrefix + key, StringPool.GetString22() + RowsReference(ws, row, row + height - 1));
        }

        /// <summary>
        /// Moves a room's rows in front of the room nextKey, or below the last room when nextKey is
        /// null. A marked room loses its mark, its rows shown.
        /// </summary>
        public static void MoveRoom(Excel.Worksheet ws, string key, string nextKey)
        {
            Excel.Range room = GetNamedRange(ws, RoomNamePrefix + key);
            int height = room.Rows.Count;
            int target = nextKey is null
                ? GetRegions(ws).Max(region => region.Row + region.Rows.Count)
                : GetNamedRange(ws, RoomNamePrefix + nextKey).Row;
            if (target == room.Row || target == room.Row + height)
                return;
            DropMarkIn(ws, room.Row, room.Row + height - 1);
            Excel.Range rows = RowsOf(ws, target, target + height - 1);
            rows.Insert();
            room = GetNamedRange(ws, RoomNamePrefix + key);
            room.EntireRow.Copy(rows);
            int old = room.Row;
            SetName(ws, RoomNamePrefix + key, StringPool.GetString22() + RowsReference(ws, target, target + height - 1));
            RowsOf(ws, old, old + height - 1).Delete();
        }

        /// <summary>
        /// Deletes a room's rows and its name; a marked room loses its mark first.
        /// </summary>
        public static void DeleteRoom(Excel.Worksheet ws, string key)
        {
            Excel.Range room = GetNamedRange(ws, RoomNamePrefix + key);
            if (room is null)
                return;
            int first = room.Row, last = room.Row + room.Rows.Count - 1;
            DropMarkIn(ws, first, last);
            ws.Names.Item(RoomNamePrefix + key).Delete();
            FindShapeInRows(ws, first, last)?.Delete();
            RowsOf(ws, first, last).Delete();
        }

        /// <summary>
        /// Gives rooms new keys and writes their new titles into the header cells under their
        /// markers. All old names go before the new ones are made, so rooms can trade keys.
        /// </summary>
        public static void RenameRooms(Excel.Worksheet ws, IReadOnlyList<(string key, string newKey, string title)> rooms)
        {
            List<Excel.Range> rows = rooms.Select(room => GetNamedRange(ws, RoomNamePrefix + room.key)).ToList();
            foreach (var room in rooms)
                ws.Names.Item(RoomNamePrefix + room.key).Delete();
            for (int i = 0; i < rooms.Count; i++)
            {
                int first = rows[i].Row, last = rows[i].Row + rows[i].Rows.Count - 1;
                SetName(ws, RoomNamePrefix + rooms[i].newKey, StringPool.GetString22() + RowsReference(ws, first, last));
                ((Excel.Range)ws.Cells[first, GetShapeColumn(ws, first, last)]).Value2 = rooms[i].title;
            }
        }

        /// <summary>
        /// The text of a hidden sheet label, or null when the sheet has no such name.
        /// </summary>
        public static string GetLabel(Excel.Worksheet ws, string labelName)
        {
            try
            {
                string value = (ws.Names.Item(labelName).RefersTo as string ?? StringPool.GetString18()).TrimStart('=');
                // A text constant reads back as ="text" with its quotes doubled.
                return value.Length > 1 && value[0] == '"' && value[value.Length - 1] == '"'
                    ? value.Substring(1, value.Length - 2).Replace("\"\"", "\"")
                    : value;
            }
            catch (COMException)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes a hidden sheet label as a text constant; null removes it.
        /// </summary>
        public static void SetLabel(Excel.Application app, Excel.Worksheet ws, string labelName, string value)
        {
            if (value is null)
            {
                try { ws.Names.Item(labelName).Delete(); } catch (COMException) { }
                return;
            }
            SetName(ws, labelName, StringPool.GetString22() + "\"" + value.Replace("\"", "\"\"") + "\"");
        }

        private static Excel.Shape FindShape(Excel.Worksheet ws, string name)
        {
            try { return ws.Shapes.Item(name); }
            catch (Exception e) when (e is COMException || e is ArgumentException) { }
            // Without an exact name match, a regex pulls a part out of the name. The loop then
            // wants a shape whose longer name ends with a separator plus that part and whose text
            // carries the marker.
            var match = System.Text.RegularExpressions.Regex.Match(name, StringPool.GetString235());
            if (!match.Success)
                return null;
            foreach (Excel.Shape shape in ws.Shapes)
            {
                string shapeName = shape.Name;
                if (shapeName.Length > match.Value.Length + 1
                    && shapeName.EndsWith(StringPool.GetString236() + match.Value, StringComparison.Ordinal)
                    && GetShapeText(shape).Trim().StartsWith(StringPool.GetString237(), StringComparison.Ordinal))
                    return shape;
            }
            return null;
        }
        /// <summary>
        /// Every marker shape on the sheet, in Shapes order; empty when the sheet has none.
        /// </summary>
        public static System.Collections.Generic.IReadOnlyCollection<Excel.Shape> GetToggleShapes(Excel.Worksheet ws)
        {
            var shapes = new System.Collections.Generic.List<Excel.Shape>();
            foreach (Excel.Shape shape in ws.Shapes)
                if (GetShapeText(shape).Trim().StartsWith(StringPool.GetString237(), StringComparison.Ordinal))
                    shapes.Add(shape);
            return shapes;
        }
        public static int GetShapeColumn(Excel.Worksheet ws, int first, int last)
        {
            Excel.Shape marker = FindShapeInRows(ws, first, last);
            if (marker is null)
                return 1;
            // A missing shape and an unreadable top-left cell both give column 1.
            return GetTopLeftCell(marker)?.Column ?? 1;
        }
        private static readonly System.Text.RegularExpressions.Regex ShapeNamePattern = new System.Text.RegularExpressions.Regex(StringPool.GetString245(), System.Text.RegularExpressions.RegexOptions.Compiled);

        internal static void PrefixShapeName(Excel.Shape shape, string key)
        {
            // Any failure to rename is ignored, and the shape keeps its current name.
            try { shape.Name = StringPool.GetString234() + key; }
            catch (Exception) { }
        }

        internal static Excel.Shape FindShapeInRows(Excel.Worksheet ws, int first, int last)
        {
            foreach (Excel.Shape shape in ws.Shapes)
            {
                Excel.Range topLeft = GetTopLeftCell(shape);
                // Rows first and last are inclusive. Shapes whose top-left cell cannot be read are
                // skipped, and the first match in Shapes order wins.
                if (topLeft is object
                    && topLeft.Row >= first && topLeft.Row <= last
                    && GetShapeText(shape).Trim().StartsWith(StringPool.GetString237(), StringComparison.Ordinal))
                    return shape;
            }
            return null;
        }

        private static void ClearNumbers(Excel.Range rows)
        {
            try
            {
                Excel.Range room = ExcelHelper.IntersectWithUsedRange(rows);
                if (room is object)
                    room.SpecialCells(Excel.XlCellType.xlCellTypeConstants, Excel.XlSpecialCellsValue.xlNumbers).Value2 = 0;
            }
            catch (COMException) { }
        }

        private static bool TemplateNameDiffers(Excel.Worksheet ws)
        {
            try
            {
                string refersTo = ws.Names.Item(StringPool.GetString229()).RefersTo as string;
                // A missing name, a RefersTo that is not a string, or a trimmed value that differs
                // all count as differing.
                return refersTo is null || refersTo.Trim() != StringPool.GetString231();
            }
            catch (COMException)
            {
                return true;
            }
        }

        private static void SetName(Excel.Worksheet ws, string name, string literalValue)
        {
            try { ws.Names.Item(name).Delete(); } catch (COMException) { }
            // The earlier delete clears any existing entry, and Add then creates a sheet-level
            // name with Visible false.
            ws.Names.Add(name, literalValue, false);
        }

        private static string EscapeQuotes(string text) => text.Replace(StringPool.GetString19(), StringPool.GetString20());

        /// <summary>
        /// The whole rows first to last of this sheet as a name refers to them: 'Sheet'!$5:$9.
        /// </summary>
        private static string RowsReference(Excel.Worksheet ws, int first, int last) =>
            StringPool.GetString19() + EscapeQuotes(ws.Name) + StringPool.GetString21() + "$" + first + StringPool.GetString225() + "$" + last;

        private static Excel.Range RowsOf(Excel.Worksheet ws, int first, int last) => ws.Rows[string.Format(StringPool.GetString233(), first, last)];

        /// <summary>
        /// Unmarks the sheet when its marked rows meet rows first to last, which are about to go.
        /// </summary>
        private static void DropMarkIn(Excel.Worksheet ws, int first, int last)
        {
            Excel.Range marked = GetNamedRange(ws, StringPool.GetString228());
            if (marked is null)
                return;
            foreach (Excel.Range area in marked.Areas)
            {
                if (Citations.SheetNames.Overlaps(area.Row, area.Row + area.Rows.Count - 1, first, last))
                {
                    UnmarkRooms(ws);
                    return;
                }
            }
        }

        internal static string GetShapeText(Excel.Shape shape)
        {
            // Shapes without a text frame throw COMException. Both that case and null text fall
            // back to the same pool string.
            try { return shape.TextFrame.Characters().Text ?? StringPool.GetString18(); }
            catch (COMException) { return StringPool.GetString18(); }
        }

        internal static Excel.Range GetTopLeftCell(Excel.Shape shape)
        {
            try { return shape.TopLeftCell; }
            catch (COMException) { return null; }
        }

        private static Excel.Range GetNamedRange(Excel.Worksheet ws, string name)
        {
            // A name that does not resolve on this sheet throws COMException, which becomes null
            // here.
            try { return ws.Range[name]; }
            catch (COMException) { return null; }
        }
    }
}
