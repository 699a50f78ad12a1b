/*
 * The other half of OptionsPanel: the room events, what the host pushes into the pages (the
 * sheet report, the rooms, the document) and the small readers the host and the handlers use.
 * Like the first half, it only shows data and raises events; it never touches the workbook.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using App.Excel;
using App.Text;

namespace App.Widgets
{
    public partial class OptionsPanel
    {
        internal event Action<RowBlock> RoomOpened;
        internal event Action<RowBlock> RoomActivated;
        internal event Action<IReadOnlyList<Room>> RoomsGroupRequested;
        internal event Action<IReadOnlyList<Room>> RoomsDeleteRequested;
        /// <summary>
        /// An option toggle of the rooms page: the sheet label and its new value, null to clear it.
        /// </summary>
        internal event Action<string, string> LabelOptionChanged;

        /// <summary>
        /// The host reads the typed title and the chosen kind through GetQuickName and
        /// GetQuickMode; an empty title is still raised.
        /// </summary>
        private void SubmitQuickCreate()
        {
            CreateRequested?.Invoke();
        }

        internal string GetQuickName()
        {
            return _quickInput.Text.Trim();
        }

        internal int GetQuickMode()
        {
            return Math.Max(0, _quickModeTabs.SelectedIndex);
        }

        internal void ShowReport(ErrorReport report)
        {
            _statusText = report.Message;
            _quickHeader.UpdateSubtitle(_statusText);
        }

        internal void ShowRooms(RoomGroup group)
        {
            // Selected rows are kept by room key, as SetQuestions keeps them by index.
            HashSet<string> selected = new HashSet<string>(GetSelectedRooms().Select(room => room.GetEntry().Label));
            _roomGroup = group;
            _rooms = group.GetRooms();
            _roomList.SetItems(_rooms.Select(CreateRoomItem), index => selected.Contains(_rooms[index].GetEntry().Label));
            _roomListSection.UpdateSubtitle(_rooms.Count.ToString());
            // The marked room, which new rooms are copied from; without one, the first room.
            Room marked = _rooms.FirstOrDefault(room => room.GetEntry().Label == group.GetNote());
            _groupStatusBadge.Configure(marked?.GetTitle() ?? StringPool.GetString18(), Tone.Success);
            _roomsStatusBadge.Configure((marked ?? _rooms.FirstOrDefault())?.GetTitle() ?? StringPool.GetString18(), Tone.Success);
            foreach (KeyValuePair<string, LabeledToggle> toggle in _toggles)
            {
                toggle.Value.SetChecked(group.GetLabel(toggle.Key) != null);
            }
            UpdateRoomPreview();
        }

        /// <summary>
        /// A toggle for one sheet label, shown under its own name; switching it on sets the label,
        /// switching it off clears it.
        /// </summary>
        private LabeledToggle CreateLabelToggle(string label)
        {
            LabeledToggle toggle = new LabeledToggle(label, false, true, false);
            toggle.AddToggled(value => LabelOptionChanged?.Invoke(label, value ? bool.TrueString : null));
            _toggles[label] = toggle;
            return toggle;
        }

        internal void ShowDocument(DocumentModel document)
        {
            _document = document;
            _entries = document.GetSections();
            _documentStatusBadge.Configure(document.Description ?? StringPool.GetString18(), Tone.Danger);
            RenderDocument(document);
        }

        /// <summary>
        /// The room's title over its rows; its tag, the number of rows below its header, is green
        /// for the marked room.
        /// </summary>
        private BadgedItem CreateRoomItem(Room room)
        {
            RowBlock rows = room.GetEntry();
            Color color = rows.Label == _roomGroup?.GetNote() ? Theme.BrandGreen : Theme.InkMuted;
            return new BadgedItem(room.GetTitle(), rows.Start + StringPool.GetString225() + rows.End, ((rows.End - rows.Start).ToString(), color));
        }

        /// <summary>
        /// Shows the count and the first and last of the titles that adding would give.
        /// </summary>
        private void UpdateRoomPreview()
        {
            int count = _roomCountSpinner.GetValue();
            IReadOnlyList<string> titles = (_roomGroup ?? new RoomGroup(_rooms, null)).NewTitles(count, GetRoomName());
            _roomPreviewLabel.Text = string.Concat(count, " ", GetCountWord(count), " ", titles[0], count > 1 ? StringPool.GetString225() + titles[count - 1] : StringPool.GetString18());
        }

        internal string GetRoomName()
        {
            return _roomNameInput.Text.Trim();
        }

        internal IReadOnlyList<Room> GetSelectedRooms()
        {
            return _roomList.SelectedIndices.Cast<int>().Where(index => index < _rooms.Count).Select(index => _rooms[index]).ToList();
        }

        /// <summary>
        /// Lists the entries under one header row per group, in the order the groups first
        /// appear; a collapsed group shows only its header.
        /// </summary>
        private void RenderDocument(DocumentModel document)
        {
            List<object> rows = new List<object>();
            foreach (IGrouping<string, ReadOnlyStringList> group in document.GetSections().GroupBy(entry => entry.GetEntry().GetName().Trim(), StringComparer.OrdinalIgnoreCase))
            {
                rows.Add(group.Key);
                if (!_collapsedGroups.Contains(group.Key))
                {
                    rows.AddRange(group);
                }
            }

            _entryRows = rows;
            _entryList.SetItems(rows.Select(row => row is ReadOnlyStringList entry
                ? new BadgedItem(entry.GetEntry().GetKey(), string.Join(StringPool.GetString218(), entry.GetIssues()), Array.Empty<(string, Color)>())
                : new BadgedItem((string)row, StringPool.GetString18(), Array.Empty<(string, Color)>())), index => false);
            _entryListSection.UpdateSubtitle(document.GetSections().Count.ToString());
            UpdateSelectionSummary();
        }
    }

    /// <summary>
    /// How the export page writes the chosen entries: one file, one file per sheet, or a zip.
    /// </summary>
    internal enum ExportMode
    {
        Single,
        PerSheet,
        Zip,
    }
}
