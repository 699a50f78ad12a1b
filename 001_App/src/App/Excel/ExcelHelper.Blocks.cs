/*
 * The other half of ExcelHelper: the room blocks of a sheet and the quick entry over columns. A
 * room block is a sheet name with the room prefix that refers to the room's rows, its header row
 * first; the blocks are read afresh on every call, top-down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using App.Widgets;
using Microsoft.Office.Interop.Excel;

namespace App.Excel
{
    internal static partial class ExcelHelper
    {
        /// <summary>
        /// Writes the white fill, the merged header and the sums of every room block over the
        /// columns first to last.
        /// </summary>
        public static void CreateEntry(Worksheet sheet, int first, int last, string title)
        {
            FillWhite(sheet, first, last);
            WriteMergedHeader(sheet, first, last, title);
            WriteBlockFormulas(sheet, first, last);
        }

        /// <summary>
        /// The rooms of the active sheet; the group's note is the key of the room that holds the
        /// sheet's toggle-room name. Anything but a worksheet gives an empty group.
        /// </summary>
        public static RoomGroup ReadRooms(Application application)
        {
            if (!(application.ActiveSheet is Worksheet sheet))
            {
                return new RoomGroup(Array.Empty<Room>(), null);
            }

            List<ColumnSpan> blocks = ReadBlocks(sheet);
            int? markedRow = null;
            try
            {
                markedRow = sheet.Range[StringPool.GetString228()].Row;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
            }

            return new RoomGroup(blocks.Select(block => new Room(block)).ToList(),
                blocks.FirstOrDefault(block => block.StartColumn() <= markedRow && markedRow <= block.EndColumn())?.GetKey());
        }

        private static IEnumerable<(int first, int last)> EnumerateBlocks(Worksheet sheet)
        {
            return ReadBlocks(sheet).Select(block => (block.StartColumn(), block.EndColumn()));
        }

        private static List<ColumnSpan> ReadBlocks(Worksheet sheet)
        {
            List<ColumnSpan> blocks = new List<ColumnSpan>();
            foreach (Name name in sheet.Names)
            {
                // Sheet names read as "Sheet!name", so the part after '!' is compared.
                string key = name.Name.Substring(name.Name.IndexOf('!') + asp);
                Range rows = TryGetRefersToRange(name);
                if (rows == null || !key.StartsWith(SheetHelpers.RoomNamePrefix, StringComparison.Ordinal))
                {
                    continue;
                }

                blocks.Add(new ColumnSpan(key.Substring(SheetHelpers.RoomNamePrefix.Length), rows.Row, rows.Row + rows.Rows.Count - asp));
            }

            return blocks.OrderBy(block => block.StartColumn()).ToList();
        }
    }

    /// <summary>
    /// The rows of one room block, both ends inclusive, and the key of its name. The accessor
    /// names are the ones RoomNavigator calls.
    /// </summary>
    internal sealed class ColumnSpan
    {
        private readonly string key;
        private readonly int start;
        private readonly int end;

        public ColumnSpan(string key, int start, int end)
        {
            this.key = key;
            this.start = start;
            this.end = end;
        }

        public string GetKey() => key;

        public int StartColumn() => start;

        public int EndColumn() => end;
    }

    internal sealed class Room
    {
        private readonly ColumnSpan entry;

        public Room(ColumnSpan entry)
        {
            this.entry = entry;
        }

        public ColumnSpan GetEntry() => entry;
    }

    /// <summary>
    /// The rooms of one sheet in sheet order, and the key of its marked room (null for none).
    /// </summary>
    internal sealed class RoomGroup
    {
        private readonly IReadOnlyList<Room> rooms;
        private readonly string note;

        public RoomGroup(IReadOnlyList<Room> rooms, string note)
        {
            this.rooms = rooms;
            this.note = note;
        }

        public IReadOnlyList<Room> GetRooms() => rooms;

        public string GetNote() => note;
    }
}
