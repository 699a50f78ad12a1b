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
        /// sheet's toggle-room name, and its options are the sheet's labels that the rooms page
        /// offers. Anything but a worksheet gives an empty group.
        /// </summary>
        public static RoomGroup ReadRooms(Application application)
        {
            if (!(application.ActiveSheet is Worksheet sheet))
            {
                return new RoomGroup(Array.Empty<Room>(), null);
            }

            List<RowBlock> blocks = ReadBlocks(sheet);
            int? markedRow = null;
            try
            {
                markedRow = sheet.Range[StringPool.GetString228()].Row;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
            }

            return new RoomGroup(blocks.Select(block => new Room(block)).ToList(),
                blocks.FirstOrDefault(block => block.Start <= markedRow && markedRow <= block.End)?.Label,
                RoomGroup.Options.ToDictionary(label => label, label => SheetHelpers.GetLabel(sheet, label)));
        }

        private static IEnumerable<(int first, int last)> EnumerateBlocks(Worksheet sheet)
        {
            return ReadBlocks(sheet).Select(block => (block.Start, block.End));
        }

        internal static List<RowBlock> ReadBlocks(Worksheet sheet)
        {
            List<RowBlock> blocks = new List<RowBlock>();
            foreach (Name name in sheet.Names)
            {
                // Sheet names read as "Sheet!name", so the part after '!' is compared.
                string key = name.Name.Substring(name.Name.IndexOf('!') + FirstIndex);
                Range rows = TryGetRefersToRange(name);
                if (rows == null || !key.StartsWith(SheetHelpers.RoomNamePrefix, StringComparison.Ordinal))
                {
                    continue;
                }

                blocks.Add(new RowBlock(rows.Row, rows.Row + rows.Rows.Count - FirstIndex, key.Substring(SheetHelpers.RoomNamePrefix.Length)));
            }

            return blocks.OrderBy(block => block.Start).ToList();
        }
    }

    internal sealed class Room
    {
        private readonly RowBlock entry;

        public Room(RowBlock entry)
        {
            this.entry = entry;
        }

        public RowBlock GetEntry() => entry;

        /// <summary>
        /// The room's title: its key unescaped, or the key itself when it was not written escaped.
        /// </summary>
        public string GetTitle() => Citations.NameEscaper.Unescape(entry.Label) ?? entry.Label;
    }

    /// <summary>
    /// The rooms of one sheet in sheet order, the key of its marked room (null for none) and the
    /// values of the sheet's option labels (null for a label that is not set).
    /// </summary>
    internal sealed class RoomGroup
    {
        /// <summary>
        /// The sheet labels that the rooms page shows as options.
        /// </summary>
        public static readonly string[] Options = { SheetHelpers.TemplateClearNumbersName };

        private readonly IReadOnlyList<Room> rooms;
        private readonly string note;
        private readonly IReadOnlyDictionary<string, string> labels;

        public RoomGroup(IReadOnlyList<Room> rooms, string note, IReadOnlyDictionary<string, string> labels = null)
        {
            this.rooms = rooms;
            this.note = note;
            this.labels = labels ?? new Dictionary<string, string>();
        }

        public IReadOnlyList<Room> GetRooms() => rooms;

        public string GetNote() => note;

        public string GetLabel(string name) => labels.TryGetValue(name, out string value) ? value : null;

        /// <summary>
        /// The titles that adding count rooms called name gives: the name numbered on, or without
        /// a name the title after the greatest one on the sheet numbered on ("4" and 3 give "4",
        /// "5", "6").
        /// </summary>
        public IReadOnlyList<string> NewTitles(int count, string name)
        {
            string first = name.Length > 0 ? name : Citations.Numbering.NextName(rooms.Select(room => room.GetTitle()));
            return Enumerable.Range(1, count).Select(step => Citations.Numbering.WithSequence(first, step)).ToList();
        }
    }
}
