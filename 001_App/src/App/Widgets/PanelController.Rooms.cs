/*
 * The rooms page's half of PanelController. Each request of the page is queued through RunForPage,
 * so it runs on Excel's thread behind the page's licence check and only on the sheet the page
 * showed. The actions read the active sheet's rooms afresh, find them by key, change them through
 * SheetHelpers and end by refreshing the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Excel;
using App.Text;
using Citations;
using Worksheet = Microsoft.Office.Interop.Excel.Worksheet;
using Microsoft.Office.Interop.Excel;

namespace App.Widgets
{
    internal static partial class PanelController
    {
        private static void ConnectRooms(OptionsPanel panel)
        {
            panel.RoomsAddRequested += (count, name) => RunForPage(PageRoomsIndex, () => AddRooms(count, name));
            panel.RoomOpened += span => RunForPage(PageRoomsIndex, () => OpenRoom(span.Label));
            panel.RoomMoved += (key, nextKey) => RunForPage(PageRoomsIndex, () => MoveRoom(key, nextKey));
            // The selection and the typed name are read here, on the panel's thread.
            panel.RoomsEditRequested += () =>
            {
                var keys = panel.GetSelectedRooms().Select(room => room.GetEntry().Label).ToList();
                var name = panel.GetRoomName();
                RunForPage(PageRoomsIndex, () => RenameRooms(keys, name));
            };
            panel.RoomsGroupRequested += rooms => RunForPage(PageRoomsIndex, () => MarkRooms(rooms.Select(room => room.GetEntry().Label).ToList()));
            panel.RoomActivated += span => RunForPage(PageRoomsIndex, () => MarkRooms(new[] { span.Label }));
            panel.GroupActionRequested += () => RunForPage(PageRoomsIndex, UnmarkRooms);
            panel.RoomsDeleteRequested += rooms => RunForPage(PageRoomsIndex, () => DeleteRooms(rooms.Select(room => room.GetEntry().Label).ToList()));
            panel.LabelOptionChanged += (label, value) => RunForPage(PageRoomsIndex, () => RunLabelsOptionsAction(label, value));
        }

        /// <summary>
        /// The active sheet's rooms with these keys, in sheet order; keys no longer on the sheet
        /// are left out.
        /// </summary>
        private static List<RowBlock> FindRooms(IEnumerable<string> keys) =>
            ExcelHelper.ReadRooms(GetExcelInstance()).GetRooms().Select(room => room.GetEntry())
                .Where(span => keys.Contains(span.Label)).ToList();

        /// <summary>
        /// Adds count rooms with the titles the page's preview shows, copied from the marked room,
        /// else from the first one. Each title goes in natural order among the sheet's titles:
        /// after the room with the greatest smaller title, else in front of the first room, but
        /// never above the row over the first room, where the sheet's header ends. A title the
        /// sheet already has refuses the whole request; a sheet without rooms has nothing to copy.
        /// </summary>
        internal static void AddRooms(int count, string name)
        {
            var worksheet = GetExcelInstance().ActiveSheet as Worksheet;
            var group = ExcelHelper.ReadRooms(GetExcelInstance());
            var rooms = group.GetRooms();
            var template = rooms.FirstOrDefault(room => room.GetEntry().Label == group.GetNote()) ?? rooms.FirstOrDefault();

            if (worksheet == null || template == null)
            {
                return;
            }

            var titles = group.NewTitles(count, name);
            var taken = Numbering.TakenNames(rooms.Select(room => room.GetTitle()), titles);

            if (taken.Count > 0)
            {
                RunOnPanelWindow(p => p.ShowRoomNotice(string.Join(StringPool.GetString313(), taken), Tone.Danger));
                return;
            }

            var sections = rooms.Select(room => new Section(room.GetTitle(), room.GetEntry().Start, room.GetEntry().End)).ToList();
            var top = (SectionBoundary.FromSections(sections)?.Row() ?? 0) + 1;
            var height = template.GetEntry().Length;
            var clearNumbers = group.GetLabel(SheetHelpers.TemplateClearNumbersName) != null;

            // The ranges come furthest down the sheet first, so each insert leaves the rows of the
            // ranges still to come where they were.
            foreach (var range in Numbering.BuildRanges(titles, sections, SheetOperations.LastUsedRow(worksheet) + 1))
            {
                var row = Math.Max(range.Start(), top);

                for (var i = 0; i < range.Numbers.Count; i++)
                {
                    SheetHelpers.AddRoom(worksheet, template.GetEntry().Label, row + i * height,
                        NameEscaper.Escape(range.Numbers[i]), range.Numbers[i], clearNumbers);
                }
            }

            // A template still in the default colours is painted in the sheet's own.
            ThemeManager.ApplyStoredTheme(GetExcelInstance(), worksheet);

            RefreshPage();

            RunOnPanelWindow(p => p.ShowRoomNotice(string.Join(StringPool.GetString313(), titles), Tone.Success));
        }

        internal static void OpenRoom(string key)
        {
            var worksheet = GetExcelInstance().ActiveSheet as Worksheet;
            var room = ExcelHelper.ReadRooms(GetExcelInstance()).GetRooms().FirstOrDefault(p => p.GetEntry().Label == key);

            if (worksheet == null || room == null)
            {
                return;
            }

            RoomNavigator.NavigateToRoom(GetExcelInstance(), worksheet, room.GetEntry());

            RefreshPage();
        }

        internal static void MoveRoom(string key, string nextKey)
        {
            var worksheet = GetExcelInstance().ActiveSheet as Worksheet;

            // Both rooms must still be on the sheet; a null nextKey is the end of the list.
            if (worksheet == null || FindRooms(new[] { key, nextKey }).Count < (nextKey == null ? 1 : 2))
            {
                return;
            }

            SheetHelpers.MoveRoom(worksheet, key, nextKey);

            RefreshPage();
        }

        /// <summary>
        /// Gives the chosen rooms, in sheet order, the titles that adding as many rooms called
        /// name would give. A title that another room already has refuses the request.
        /// </summary>
        internal static void RenameRooms(IReadOnlyList<string> keys, string name)
        {
            var worksheet = GetExcelInstance().ActiveSheet as Worksheet;
            var group = ExcelHelper.ReadRooms(GetExcelInstance());
            var chosen = group.GetRooms().Where(room => keys.Contains(room.GetEntry().Label)).ToList();

            if (worksheet == null || chosen.Count == 0)
            {
                return;
            }

            var titles = group.NewTitles(chosen.Count, name);
            var taken = Numbering.TakenNames(group.GetRooms().Except(chosen).Select(room => room.GetTitle()), titles);

            if (taken.Count > 0)
            {
                RunOnPanelWindow(p => p.ShowRoomNotice(string.Join(StringPool.GetString313(), taken), Tone.Danger));
                return;
            }

            SheetHelpers.RenameRooms(worksheet, chosen.Select((room, i) => (room.GetEntry().Label, NameEscaper.Escape(titles[i]), titles[i])).ToList());

            RefreshPage();
        }

        /// <summary>
        /// Marks the chosen rooms together, as a marker click marks one: their rows below the
        /// header are hidden or shown as one, and the first becomes the room new ones are copied
        /// from.
        /// </summary>
        internal static void MarkRooms(IReadOnlyList<string> keys)
        {
            var worksheet = GetExcelInstance().ActiveSheet as Worksheet;

            if (worksheet != null && SheetHelpers.MarkRooms(worksheet, FindRooms(keys)) != null)
            {
                RefreshPage();
            }
        }

        internal static void UnmarkRooms()
        {
            var worksheet = GetExcelInstance().ActiveSheet as Worksheet;

            if (worksheet != null && SheetHelpers.UnmarkRooms(worksheet))
            {
                RefreshPage();
            }
        }

        internal static void DeleteRooms(IReadOnlyList<string> keys)
        {
            var worksheet = GetExcelInstance().ActiveSheet as Worksheet;

            if (worksheet == null)
            {
                return;
            }

            foreach (var room in FindRooms(keys))
            {
                SheetHelpers.DeleteRoom(worksheet, room.Label);
            }

            RefreshPage();
        }
    }
}
