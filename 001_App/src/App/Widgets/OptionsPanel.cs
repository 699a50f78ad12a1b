/*
 * Builds a four-page tabbed panel (quick entry, rooms, questions, document entries) whose
 * pages all fill the same area below a tab strip, with ShowTab making only the selected one
 * visible. Button clicks, double-clicks, drags and key presses are turned into internal events
 * that carry only indices, ids, keys, text or selections; the panel itself never changes workbook
 * data. The host pushes data and status back through the internal setter and notice methods. The
 * cached lists _rooms, _questions and _entryRows are index-aligned with their owner-drawn list
 * boxes, so a selected or dragged list index maps straight back to an item. Drag reorders update
 * the cached copy first and then report the moved item together with the item it now sits before.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using App.Dialogs;
using App.Excel;
using App.Text;

namespace App.Widgets
{
    [ComVisible(true)]
    public partial class OptionsPanel : UserControl
    {
        private readonly SegmentedTabBar _tabs;
        private readonly ScrollPanel _quickPage;
        private readonly ScrollPanel _roomsPage;
        private readonly ScrollPanel _questionsPage;
        private readonly SectionPanel _quickHeader;
        private readonly ToneBadge _quickStatusBadge;
        private readonly InputField _quickInput;
        private readonly SegmentedTabBar _quickModeTabs;
        private readonly ToneBadge _quickNoticeBadge;
        private readonly ToneBadge _roomsStatusBadge;
        private readonly NumberSpinner _roomCountSpinner;
        private readonly InputField _roomNameInput;
        private readonly StyledLabel _roomPreviewLabel;
        private readonly AnimatedButton _addRoomsButton;
        private readonly ToneBadge _roomsNoticeBadge;
        private readonly SectionPanel _roomListSection;
        private readonly OwnerDrawListBox _roomList;
        private readonly ToneBadge _groupStatusBadge;
        private readonly AnimatedButton _groupButton;
        /// <summary>
        /// Rooms in display order, aligned index-for-index with _roomList; OnRoomMoved replaces it
        /// with a reordered copy after a drag.
        /// </summary>
        private IReadOnlyList<Room> _rooms;
        /// <summary>
        /// Compared by OnRoomTagClicked against each room key through GetNote; when it is null, the
        /// null-conditional makes that comparison be against null.
        /// </summary>
        private RoomGroup _roomGroup;
        private readonly ToneBadge _questionsStatusBadge;
        private readonly InputField _questionInput;
        private readonly ToneBadge _questionsNoticeBadge;
        private readonly SectionPanel _questionListSection;
        private readonly OwnerDrawListBox _questionList;
        /// <summary>
        /// Questions in display order, aligned with _questionList rows; SetQuestions replaces
        /// it and the selection and delete handlers index into it.
        /// </summary>
        private IReadOnlyList<MergeRequest> _questions;
        private readonly ScrollPanel _documentPage;
        private readonly ToneBadge _documentStatusBadge;
        private readonly SectionPanel _entryListSection;
        private readonly OwnerDrawListBox _entryList;
        private readonly ToneBadge _selectionSummaryBadge;
        /// <summary>
        /// Rows of _entryList in display order: a string row is a group header and a
        /// ReadOnlyStringList row is an entry, so list indices read from the list box index
        /// directly into this list.
        /// </summary>
        private List<object> _entryRows;
        /// <summary>
        /// Group names whose entries are hidden; OnEntryGroupClicked toggles membership, and the
        /// comparer makes "Group" and "group" the same key.
        /// </summary>
        private readonly HashSet<string> _collapsedGroups;
        /// <summary>
        /// Last document rendered; OnEntryGroupClicked re-renders it after toggling a group and
        /// does nothing while it is null.
        /// </summary>
        private DocumentModel _document;
        private readonly SegmentedTabBar _exportModeTabs;
        private readonly ToneBadge _exportNoticeBadge;
        /// <summary>
        /// Full entry list, including entries not present as rows; OnEntryMoved searches it when
        /// the drop position has no following entry in its group.
        /// </summary>
        private IReadOnlyList<ReadOnlyStringList> _entries;
        /// <summary>
        /// Starts true and is changed only by the export toggle; it is passed as the last argument
        /// of ExportRequested.
        /// </summary>
        private bool _padding;
        private string _statusText;
        private readonly Dictionary<string, LabeledToggle> _toggles;

        /// <summary>
        /// Raised after the page switch with the new tab index: 0 quick, 1 rooms, 2 questions, 3
        /// document.
        /// </summary>
        internal event Action<int> TabChanged;
        internal event Action CreateRequested;
        internal event Action<int, string> RoomsAddRequested;
        internal event Action RoomsEditRequested;
        internal event Action<string, string> RoomMoved;
        internal event Action GroupActionRequested;
        internal event Action<string> QuestionAddRequested;
        internal event Action<MergeRequest> QuestionOpened;
        internal event Action<IReadOnlyList<MergeRequest>> QuestionsDeleteRequested;
        internal event Action QuestionsRefreshRequested;
        internal event Action QuestionSheetRequested;
        internal event Action DocumentReloadRequested;
        internal event Action EntryAddRequested;
        internal event Action<int> EntryOpened;
        internal event Action<IReadOnlyList<int>> EntriesDeleteRequested;
        internal event Action<IReadOnlyList<int>> EntriesEditRequested;
        /// <summary>
        /// Arguments are the moved entry id, the id of the entry it should now precede (null for
        /// the end of the list), and the target group name.
        /// </summary>
        internal event Action<int, int?, string> EntryMoved;
        internal event Action EntriesCheckRequested;
        internal event Action<IReadOnlyList<int>, ExportMode, bool> ExportRequested;
        internal event Action FoldersRequested;
        internal event Action ActSheetRequested;
        internal event Action TemplateSetupRequested;

        /// <summary>
        /// Every control is created once here and every page is built before the first ShowTab, so
        /// later calls only toggle visibility and never rebuild pages.
        /// </summary>
        public OptionsPanel()
        {
            _tabs = new SegmentedTabBar();
            _quickPage = new ScrollPanel();
            _roomsPage = new ScrollPanel();
            _questionsPage = new ScrollPanel();
            _quickHeader = new SectionPanel(StringPool.GetString358(), IconKind.Home);
            _quickStatusBadge = new ToneBadge(Tone.Danger);
            _quickInput = new InputField(StringPool.GetString359(), false, 0);
            _quickModeTabs = new SegmentedTabBar { Height = Theme.ScaleInt(32) };
            _quickNoticeBadge = new ToneBadge(Tone.Neutral) { Visible = false };
            _roomsStatusBadge = new ToneBadge(Tone.Danger);
            // Room count is limited to the range 1 to 200; OnAddRoomsClicked passes its current
            // value unchanged.
            _roomCountSpinner = new NumberSpinner(1, 200);
            _roomNameInput = new InputField(StringPool.GetString18(), false, 0) { Width = Theme.ScaleInt(76), Tag = StringPool.GetString28() };
            _roomPreviewLabel = new StyledLabel(StringPool.GetString18(), true);
            _addRoomsButton = new AnimatedButton(StringPool.GetString360(), ButtonVariant.Primary, IconKind.Add);
            _roomsNoticeBadge = new ToneBadge(Tone.Neutral) { Visible = false };
            _roomListSection = new SectionPanel(StringPool.GetString361(), IconKind.List);
            // Drag handles let rows be dragged, and the list reports each drop through the
            // item-moved callback wired in BuildRoomsPage.
            OwnerDrawListBox roomList = new OwnerDrawListBox { Height = Theme.ScaleInt(230) };
            roomList.SetDragHandleEnabled(true);
            _roomList = roomList;
            _groupStatusBadge = new ToneBadge(Tone.Danger);
            _groupButton = new AnimatedButton(StringPool.GetString362(), ButtonVariant.Secondary, IconKind.Group);
            _rooms = Array.Empty<Room>();
            _questionsStatusBadge = new ToneBadge(Tone.Danger);
            _questionInput = new InputField(StringPool.GetString18(), true, Theme.ScaleInt(76));
            _questionsNoticeBadge = new ToneBadge(Tone.Neutral) { Visible = false };
            _questionListSection = new SectionPanel(StringPool.GetString363(), IconKind.Merge);
            _questionList = new OwnerDrawListBox { Height = Theme.ScaleInt(230) };
            _questions = Array.Empty<MergeRequest>();
            _documentPage = new ScrollPanel();
            _documentStatusBadge = new ToneBadge(Tone.Danger);
            _entryListSection = new SectionPanel(StringPool.GetString364(), IconKind.Document);
            OwnerDrawListBox entryList = new OwnerDrawListBox { Height = Theme.ScaleInt(300) };
            entryList.SetDragHandleEnabled(true);
            _entryList = entryList;
            _selectionSummaryBadge = new ToneBadge(Tone.Info) { Visible = false };
            _entryRows = new List<object>();
            _collapsedGroups = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            _exportModeTabs = new SegmentedTabBar { Height = Theme.ScaleInt(32) };
            _exportNoticeBadge = new ToneBadge(Tone.Neutral) { Visible = false };
            _entries = Array.Empty<ReadOnlyStringList>();
            _padding = true;
            _statusText = StringPool.GetString18();
            _toggles = new Dictionary<string, LabeledToggle>();
            AutoScaleMode = AutoScaleMode.None;
            Font = Theme.GetFont(9.0F, FontStyle.Regular);
            BackColor = Theme.NeutralLight;
            _tabs.AddSegment(StringPool.GetString365(), IconKind.Home);
            _tabs.AddSegment(StringPool.GetString37(), IconKind.Grid);
            _tabs.AddSegment(StringPool.GetString287(), IconKind.Merge);
            _tabs.AddSegment(StringPool.GetString366(), IconKind.Document);
            // Switching tabs goes through OnTabChanged, so pages are swapped before TabChanged
            // reaches the host.
            _tabs.SelectionChanged += OnTabChanged;
            Panel header = new Panel { Dock = DockStyle.Top, Height = _tabs.Height + Theme.ScaleInt(16), Padding = new Padding(Theme.ScaleInt(12), Theme.ScaleInt(10), Theme.ScaleInt(12), Theme.ScaleInt(6)), BackColor = Theme.NeutralLight };
            _tabs.Dock = DockStyle.Fill;
            header.Controls.Add(_tabs);
            BuildQuickPage();
            BuildRoomsPage();
            BuildQuestionsPage();
            BuildDocumentPage();
            // All four pages dock Fill in the same space; only the visibility set by ShowTab
            // decides which one is seen.
            foreach (ScrollPanel page in new[] { _quickPage, _roomsPage, _questionsPage, _documentPage })
            {
                page.Dock = DockStyle.Fill;
                Controls.Add(page);
            }
            // The header is added after the pages because WinForms lays out docked controls from
            // the end of the collection, so the Top header claims its strip first and the Fill
            // pages take what remains.
            Controls.Add(header);
            // Sets the initial visibility directly, because assigning the tab selection here is
            // not relied on to reach OnTabChanged before the panel is shown.
            ShowTab(0);
        }

        /// <summary>
        /// Sets tab index 1, the rooms page; the selection change then goes through OnTabChanged
        /// and raises TabChanged.
        /// </summary>
        internal void SelectRoomsPage()
        {
            _tabs.SelectedIndex = 1;
        }

        internal void SelectQuestionsPage()
        {
            _tabs.SelectedIndex = 2;
        }

        internal void SelectDocumentPage()
        {
            _tabs.SelectedIndex = 3;
        }

        /// <summary>
        /// Each page's visibility is computed from the index, so an index outside 0 to 3 hides all
        /// four pages.
        /// </summary>
        private void ShowTab(int index)
        {
            Action apply = () =>
            {
                _quickPage.Visible = index == 0;
                _roomsPage.Visible = index == 1;
                _questionsPage.Visible = index == 2;
                _documentPage.Visible = index == 3;
            };
            // Before the panel has a parent form there is nothing to suspend, so the visibilities
            // are then set directly without WindowNative.RunWithRedrawSuspended.
            Form form = FindForm();
            if (form != null)
            {
                WindowNative.RunWithRedrawSuspended(form, apply);
                return;
            }
            apply();
        }

        private void BuildQuickPage()
        {
            _quickPage.Controls.Add(_quickHeader);
            SectionPanel section = new SectionPanel(StringPool.GetString367(), IconKind.Add);
            section.AddControl(_quickStatusBadge);
            section.AddControl(new StyledLabel(StringPool.GetString368(), true));
            section.AddControl(_quickInput);
            section.AddControl(new StyledLabel(StringPool.GetString369(), true));
            _quickModeTabs.AddSegment(StringPool.GetString370(), null);
            _quickModeTabs.AddSegment(StringPool.GetString371(), null);
            _quickModeTabs.AddSegment(StringPool.GetString372(), null);
            _quickModeTabs.Margin = new Padding(0, 0, 0, Theme.ScaleInt(10));
            section.AddControl(_quickModeTabs);
            section.AddControl(CreateButton(StringPool.GetString373(), ButtonVariant.Primary, IconKind.Add, SubmitQuickCreate));
            section.AddControl(_quickNoticeBadge);
            _quickPage.Controls.Add(section);
            // Lets Enter in the quick input submit the same way as clicking the create button.
            _quickInput.InnerTextBox().KeyDown += (sender, e) =>
            {
                if (e.KeyCode != Keys.Return)
                {
                    return;
                }
                // Suppressing the key press keeps the Enter character out of the text box.
                e.SuppressKeyPress = true;
                // The create button is the only AnimatedButton added to this section, so the first
                // one found is the button that runs SubmitQuickCreate.
                section.Controls.OfType<AnimatedButton>().First().PerformClick();
            };
        }

        internal void ShowQuickStatus(string text)
        {
            // The badge tone is chosen from the text itself: Danger when the text begins with the
            // pooled prefix, otherwise Success.
            _quickStatusBadge.Configure(text, text.StartsWith(StringPool.GetString374(), StringComparison.Ordinal) ? Tone.Danger : Tone.Success);
        }

        internal void ShowQuickNotice(string text, Tone tone = Tone.Neutral)
        {
            _quickNoticeBadge.Configure(text, tone);
        }

        internal void ClearQuickInput()
        {
            _quickInput.Text = StringPool.GetString18();
        }

        private void BuildRoomsPage()
        {
            SectionPanel createSection = new SectionPanel(StringPool.GetString360(), IconKind.Grid);
            createSection.AddControl(_roomsStatusBadge);
            StyledLabel countLabel = new StyledLabel(StringPool.GetString379(), true) { Margin = new Padding(0, Theme.ScaleInt(8), Theme.ScaleInt(6), 0) };
            StyledLabel nameLabel = new StyledLabel(StringPool.GetString380(), true) { Margin = new Padding(0, Theme.ScaleInt(8), Theme.ScaleInt(6), 0) };
            _roomNameInput.Margin = new Padding(0, 0, 0, Theme.ScaleInt(4));
            createSection.AddControl(new WrapPanel(new Control[] { countLabel, _roomCountSpinner, nameLabel, _roomNameInput }));
            createSection.AddControl(_roomPreviewLabel);
            Array.ForEach(RoomGroup.Options, label => createSection.AddControl(CreateLabelToggle(label)));
            _addRoomsButton.Click += OnAddRoomsClicked;
            _addRoomsButton.Margin = new Padding(0, Theme.ScaleInt(4), 0, Theme.ScaleInt(8));
            createSection.AddControl(_addRoomsButton);
            createSection.AddControl(_roomsNoticeBadge);
            _roomsPage.Controls.Add(createSection);
            _roomList.DoubleClick += OnRoomListDoubleClick;
            // Room rows are reordered by dragging; the (from, to) callback updates _rooms and
            // raises RoomMoved.
            _roomList.AddItemMoved(new Action<int, int>(OnRoomMoved));
            _roomList.AddTagClicked(new Action<int>(OnRoomTagClicked));
            _roomListSection.AddControl(_roomList);
            _roomListSection.AddControl(new WrapPanel(new Control[]
            {
                CreateButton(StringPool.GetString381(), ButtonVariant.Secondary, IconKind.Edit, () => RoomsEditRequested?.Invoke()),
                CreateButton(StringPool.GetString382(), ButtonVariant.Secondary, IconKind.Link, OnRoomsGroupClicked),
                CreateButton(StringPool.GetString383(), ButtonVariant.Danger, IconKind.Delete, OnRoomsDeleteClicked)
            }) { Margin = new Padding(0, Theme.ScaleInt(8), 0, 0) });
            _roomListSection.AddControl(new StyledLabel(StringPool.GetString384(), true));
            _roomsPage.Controls.Add(_roomListSection);
            SectionPanel groupSection = new SectionPanel(StringPool.GetString385(), IconKind.Folder);
            groupSection.AddControl(_groupStatusBadge);
            _groupButton.Click += (sender, e) => GroupActionRequested?.Invoke();
            _groupButton.Margin = new Padding(0, 0, 0, Theme.ScaleInt(8));
            groupSection.AddControl(_groupButton);
            groupSection.AddControl(new StyledLabel(StringPool.GetString386(), true));
            _roomsPage.Controls.Add(groupSection);
            // The spinner value and the name text both refresh the room preview through
            // UpdateRoomPreview.
            _roomCountSpinner.AddValueChanged(UpdateRoomPreview);
            _roomNameInput.InnerTextBox().TextChanged += (sender, e) => UpdateRoomPreview();
        }

        internal void ShowRoomNotice(string text, Tone tone = Tone.Neutral)
        {
            _roomsNoticeBadge.Configure(text, tone);
        }

        private void BuildQuestionsPage()
        {
            SectionPanel section = new SectionPanel(StringPool.GetString396(), IconKind.Add);
            // The header's trailing button opens the questions sheet itself.
            section.SetTrailingControl(CreateButton(StringPool.GetString287(), ButtonVariant.Ghost, IconKind.Open, () => QuestionSheetRequested?.Invoke()));
            section.AddControl(_questionsStatusBadge);
            section.AddControl(_questionInput);
            // The question input is trimmed before it is raised, and an empty or whitespace input is
            // still raised as an empty string.
            section.AddControl(CreateButton(StringPool.GetString397(), ButtonVariant.Primary, IconKind.Add, () => QuestionAddRequested?.Invoke(_questionInput.Text.Trim())));
            section.AddControl(_questionsNoticeBadge);
            _questionsPage.Controls.Add(section);
            _questionList.DoubleClick += (sender, e) => OpenSelectedQuestion();
            _questionListSection.AddControl(_questionList);
            _questionListSection.AddControl(new WrapPanel(new Control[]
            {
                CreateButton(StringPool.GetString398(), ButtonVariant.Secondary, IconKind.Open, OpenSelectedQuestion),
                CreateButton(StringPool.GetString399(), ButtonVariant.Secondary, IconKind.List, () => QuestionsRefreshRequested?.Invoke()),
                CreateButton(StringPool.GetString383(), ButtonVariant.Danger, IconKind.Delete, OnDeleteQuestionsClicked)
            }) { Margin = new Padding(0, Theme.ScaleInt(8), 0, 0) });
            _questionListSection.AddControl(new StyledLabel(StringPool.GetString400(), true));
            _questionsPage.Controls.Add(_questionListSection);
        }

        internal void SetQuestions(IReadOnlyList<MergeRequest> questions)
        {
            // Records the selection by each question's Row() rather than by list position, so a
            // refresh that reorders or inserts questions keeps the same questions selected; indices
            // beyond the old list are dropped.
            HashSet<int> selected = new HashSet<int>(_questionList.SelectedIndices.Cast<int>().Where(index => index < _questions.Count).Select(index => _questions[index].Row()));
            _questions = questions;
            // Rows are rebuilt from the new list, and a row is preselected when its question's
            // Row() was selected before the refresh.
            _questionList.SetItems(questions.Select(CreateQuestionItem), index => selected.Contains(questions[index].Row()));
            // The section subtitle shows the number of questions as a plain number.
            _questionListSection.UpdateSubtitle(questions.Count.ToString());
        }

        internal void ShowQuestionStatus(string text)
        {
            // Same rule as ShowQuickStatus but with a different pooled prefix: a matching start
            // gives Danger, anything else gives Success.
            _questionsStatusBadge.Configure(text, text.StartsWith(StringPool.GetString401(), StringComparison.Ordinal) ? Tone.Danger : Tone.Success);
        }

        internal void ShowQuestionNotice(string text, Tone tone = Tone.Neutral)
        {
            _questionsNoticeBadge.Configure(text, tone);
        }

        internal void ClearQuestionInput()
        {
            _questionInput.Text = StringPool.GetString18();
        }

        private void BuildDocumentPage()
        {
            SectionPanel reloadSection = new SectionPanel(StringPool.GetString402(), IconKind.Reload);
            reloadSection.AddControl(new StyledLabel(StringPool.GetString403(), true));
            reloadSection.AddControl(_documentStatusBadge);
            reloadSection.AddControl(CreateButton(StringPool.GetString404(), ButtonVariant.Secondary, IconKind.Reload, () => DocumentReloadRequested?.Invoke()));
            _documentPage.Controls.Add(reloadSection);
            _entryListSection.AddControl(new StyledLabel(StringPool.GetString405(), true));
            _entryList.DoubleClick += OnEntryListDoubleClick;
            // A single-index click callback handles group header rows, and the two-index callback
            // below handles drag reorders.
            _entryList.AddItemClicked(new Action<int>(OnEntryGroupClicked));
            _entryList.AddItemMoved(new Action<int, int>(OnEntryMoved));
            // Every selection change rebuilds the summary badge text.
            _entryList.SelectedIndexChanged += (sender, e) => UpdateSelectionSummary();
            _entryListSection.AddControl(_entryList);
            _selectionSummaryBadge.Margin = new Padding(0, Theme.ScaleInt(6), 0, Theme.ScaleInt(2));
            _entryListSection.AddControl(_selectionSummaryBadge);
            _entryListSection.AddControl(new WrapPanel(new Control[]
            {
                CreateButton(StringPool.GetString406(), ButtonVariant.Primary, IconKind.Add, () => EntryAddRequested?.Invoke()),
                CreateButton(StringPool.GetString407(), ButtonVariant.Secondary, IconKind.Rename, () => EntriesEditRequested?.Invoke(GetSelectedEntryIds())),
                CreateButton(StringPool.GetString383(), ButtonVariant.Danger, IconKind.Delete, OnDeleteEntriesClicked)
            }) { Margin = new Padding(0, Theme.ScaleInt(8), 0, 0) });
            _entryListSection.AddControl(new StyledLabel(StringPool.GetString408(), true));
            _documentPage.Controls.Add(_entryListSection);
            SectionPanel exportSection = new SectionPanel(StringPool.GetString409(), IconKind.Export);
            exportSection.AddControl(new StyledLabel(StringPool.GetString410(), false) { Margin = new Padding(0, 0, 0, Theme.ScaleInt(4)) });
            _exportModeTabs.AddSegment(StringPool.GetString411(), null);
            _exportModeTabs.AddSegment(StringPool.GetString412(), null);
            _exportModeTabs.AddSegment(StringPool.GetString413(), null);
            _exportModeTabs.Margin = new Padding(0, 0, 0, Theme.ScaleInt(8));
            exportSection.AddControl(_exportModeTabs);
            LabeledToggle exportToggle = new LabeledToggle(StringPool.GetString414(), _padding, true, false);
            // The toggle only records its state here; the value is read when export is clicked.
            exportToggle.AddToggled(value => _padding = value);
            exportSection.AddControl(exportToggle);
            exportSection.AddControl(CreateButton(StringPool.GetString415(), ButtonVariant.Primary, IconKind.Export, OnExportClicked));
            exportSection.AddControl(_exportNoticeBadge);
            exportSection.AddControl(new StyledLabel(StringPool.GetString416(), true));
            _documentPage.Controls.Add(exportSection);
            SectionPanel toolsSection = new SectionPanel(StringPool.GetString417(), IconKind.Tools);
            toolsSection.AddControl(new WrapPanel(new Control[]
            {
                CreateButton(StringPool.GetString418(), ButtonVariant.Ghost, IconKind.List, () => ActSheetRequested?.Invoke()),
                CreateButton(StringPool.GetString419(), ButtonVariant.Ghost, IconKind.Clean, () => FoldersRequested?.Invoke()),
                CreateButton(StringPool.GetString420(), ButtonVariant.Ghost, IconKind.Check, () => EntriesCheckRequested?.Invoke()),
                CreateButton(StringPool.GetString421(), ButtonVariant.Ghost, IconKind.Reset, () => TemplateSetupRequested?.Invoke())
            }));
            toolsSection.AddControl(new StyledLabel(StringPool.GetString422(), true));
            _documentPage.Controls.Add(toolsSection);
        }

        /// <summary>
        /// Picks one of three pooled words from the last one or two digits of the count. A count
        /// ending in 1, except one ending in 11, gets the first word (1, 21, 101). A count ending
        /// in 2 to 4, except one ending in 12 to 14, gets the second (2, 23, 104). Everything else,
        /// including 0, 11 to 14 and 25, gets the third.
        /// </summary>
        private static string GetCountWord(int count)
        {
            if (count % 10 == 1 && count % 100 != 11)
            {
                return StringPool.GetString434();
            }
            int lastDigit = count % 10;
            int lastTwoDigits = count % 100;
            bool few = lastDigit >= 2 && lastDigit <= 4 && (lastTwoDigits < 12 || lastTwoDigits > 14);
            return few ? StringPool.GetString436() : StringPool.GetString435();
        }

        /// <summary>
        /// Returns null for an out-of-range index or a group header row, so callers can pass any
        /// selected index and filter out nulls.
        /// </summary>
        private ReadOnlyStringList GetListEntry(int index)
        {
            if (index < 0 || index >= _entryRows.Count)
            {
                return null;
            }
            return _entryRows[index] as ReadOnlyStringList;
        }

        private void UpdateSelectionSummary()
        {
            // Keeps at most the first three selected entries that have at least one name; header
            // rows and entries without names are skipped.
            List<ReadOnlyStringList> selected = _entryList.SelectedIndices.Cast<int>().Select(GetListEntry).Where(entry => entry != null && entry.GetIssues().Count > 0).Take(3).ToList();
            // The badge is made as wide as the list but never narrower than 200 scaled pixels.
            _selectionSummaryBadge.SetPreferredWidth(Math.Max(Theme.ScaleInt(200), _entryList.Width));
            // With nothing selected, the text is the empty join followed by the pooled empty
            // string, so no suffix is added.
            _selectionSummaryBadge.Configure(string.Join(StringPool.GetString218(), selected.Select(DescribeEntry)) + (selected.Count > 0 ? StringPool.GetString437() : StringPool.GetString18()), Tone.Info);
        }

        /// <summary>
        /// Works on a copy of the rows, so the cached list is replaced only after the dropped row
        /// is confirmed to be an entry; dragging a header row or an out-of-range index does
        /// nothing.
        /// </summary>
        private void OnEntryMoved(int fromIndex, int toIndex)
        {
            List<object> rows = _entryRows.ToList();
            if (fromIndex < 0 || fromIndex >= rows.Count || !(rows[fromIndex] is ReadOnlyStringList moved))
            {
                return;
            }
            rows.RemoveAt(fromIndex);
            rows.Insert(toIndex, moved);
            _entryRows = rows;
            // Target group is the nearest header above the drop position; failing that, the first
            // header below it; failing both, the entry's own trimmed name. Example: rows ["A", e1,
            // e2, "B", e3] with e3 dropped at 2 give ["A", e1, e3, e2, "B"], so the group is "A".
            string group = rows.Take(toIndex).OfType<string>().LastOrDefault()
                ?? rows.Skip(toIndex + 1).OfType<string>().FirstOrDefault()
                ?? moved.GetEntry().GetName().Trim();
            int? beforeId = null;
            bool found = false;
            // With a header above, the search starts right after the drop position. With none, it
            // starts just past the first header below. If there is no header below, FindIndex
            // returns -1, start becomes 0, and the loop is skipped because it requires i > 0.
            int start = rows.Take(toIndex).OfType<string>().Any() ? toIndex + 1 : rows.FindIndex(toIndex + 1, row => row is string) + 1;
            // Walks forward until the next header, taking the first entry found as the one the
            // moved entry now precedes; in the example above that is e2.
            for (int i = start; i > 0 && i < rows.Count && !(rows[i] is string); i++)
            {
                if (rows[i] is ReadOnlyStringList next)
                {
                    beforeId = next.GetEntry().GetId();
                    found = true;
                    break;
                }
            }
            // No entry follows within the group, for example when e1 is dropped last in "A": ["A",
            // e2, e1, "B", e3] stops at header "B".
            if (!found)
            {
                // The full entry list, minus the moved entry, is searched for the last entry whose
                // trimmed name matches the group case-insensitively.
                List<ReadOnlyStringList> others = _entries.Where(entry => entry.GetEntry().GetId() != moved.GetEntry().GetId()).ToList();
                int lastInGroup = others.FindLastIndex(entry => string.Equals(entry.GetEntry().GetName().Trim(), group, StringComparison.OrdinalIgnoreCase));
                if (lastInGroup >= 0)
                {
                    // The moved entry goes before the entry that follows that group's last member,
                    // or to the end (null) when that member is last overall.
                    beforeId = lastInGroup + 1 >= others.Count ? (int?)null : others[lastInGroup + 1].GetEntry().GetId();
                }
                else
                {
                    beforeId = moved.GetEntry().GetId();
                }
            }
            // Raised only on the first-drop path; the rows are now in the new order, but nothing
            // re-renders them here.
            EntryMoved?.Invoke(moved.GetEntry().GetId(), beforeId, group);
        }

        internal void ShowExportNotice(string text, Tone tone = Tone.Neutral)
        {
            _exportNoticeBadge.Configure(text, tone);
        }

        /// <summary>
        /// Header rows are dropped, so the result holds only entry ids, in selected-index order,
        /// and may be empty.
        /// </summary>
        private IReadOnlyList<int> GetSelectedEntryIds()
        {
            return _entryList.SelectedIndices.Cast<int>().Select(GetListEntry).Where(entry => entry != null).Select(entry => entry.GetEntry().GetId()).ToList();
        }

        private static AnimatedButton CreateButton(string text, ButtonVariant variant, IconKind? icon, Action onClick)
        {
            // Primary buttons keep a null Tag; every other variant gets the same pooled tag
            // string, the same one the room name input uses.
            AnimatedButton button = new AnimatedButton(text, variant, icon) { Tag = variant == ButtonVariant.Primary ? null : StringPool.GetString28() };
            button.Click += (sender, e) => onClick();
            return button;
        }

        private static BadgedItem CreateQuestionItem(MergeRequest question)
        {
            // Two pooled substrings in the label are each replaced by a third before display. A
            // question for which IsHidden() is true gets a single red badge; otherwise the row has
            // no badges.
            string label = question.Text().Replace(StringPool.GetString818(), StringPool.GetString236()).Replace(StringPool.GetString218(), StringPool.GetString236());
            (string, Color)[] badges = question.IsHidden() ? new[] { (StringPool.GetString819(), Theme.DangerRed) } : Array.Empty<(string, Color)>();
            // The main line formats Number, Sheet and Address in that order; the second line is the
            // date, a pooled separator and the cleaned label.
            return new BadgedItem(string.Format(StringPool.GetString820(), question.Number(), question.Sheet(), question.Address()), question.Date() + StringPool.GetString471() + label, badges);
        }

        /// <summary>
        /// Pooled text surrounds the entry key, followed by each name prefixed with a pooled marker
        /// and joined by the same separator the summary badge uses.
        /// </summary>
        private static string DescribeEntry(ReadOnlyStringList entry)
        {
            return StringPool.GetString304() + entry.GetEntry().GetKey() + StringPool.GetString625() + string.Join(StringPool.GetString218(), entry.GetIssues().Select(name => StringPool.GetString822() + name));
        }

        private void OnTabChanged(int index)
        {
            ShowTab(index);
            TabChanged?.Invoke(index);
        }

        /// <summary>
        /// The room count comes from the spinner and the name is trimmed; an empty name is still
        /// raised.
        /// </summary>
        private void OnAddRoomsClicked(object sender, EventArgs e)
        {
            RoomsAddRequested?.Invoke(_roomCountSpinner.GetValue(), _roomNameInput.Text.Trim());
        }

        private void OnRoomListDoubleClick(object sender, EventArgs e)
        {
            if (_roomList.SelectedIndex >= 0)
            {
                RoomOpened?.Invoke(_rooms[_roomList.SelectedIndex].GetEntry());
            }
        }

        /// <summary>
        /// The dragged room is moved in a copy, the copy becomes _rooms, and the host receives the
        /// moved key plus the key of the room now after it. Example: [r1, r2, r3] with r1 dropped
        /// at 1 gives [r2, r1, r3], raising (r1, r3); a drop at 2 raises (r1, null).
        /// </summary>
        private void OnRoomMoved(int fromIndex, int toIndex)
        {
            List<Room> rooms = _rooms.ToList();
            Room moved = rooms[fromIndex];
            rooms.RemoveAt(fromIndex);
            rooms.Insert(toIndex, moved);
            _rooms = rooms;
            RoomMoved?.Invoke(moved.GetEntry().GetKey(), toIndex + 1 < rooms.Count ? rooms[toIndex + 1].GetEntry().GetKey() : null);
        }

        private void OnRoomTagClicked(int index)
        {
            // Raises only for an index inside _rooms and a room whose key differs from the group's
            // note.
            if (index < _rooms.Count && _rooms[index].GetEntry().GetKey() != _roomGroup?.GetNote())
            {
                RoomActivated?.Invoke(_rooms[index].GetEntry());
            }
        }

        /// <summary>
        /// With no rooms selected, a Danger notice is shown instead of raising the event.
        /// </summary>
        private void OnRoomsGroupClicked()
        {
            if (GetSelectedRooms().Count > 0)
            {
                RoomsGroupRequested?.Invoke(GetSelectedRooms());
                return;
            }
            ShowRoomNotice(StringPool.GetString438(), Tone.Danger);
        }

        /// <summary>
        /// With nothing selected, no event and no notice are raised.
        /// </summary>
        private void OnRoomsDeleteClicked()
        {
            if (GetSelectedRooms().Count > 0)
            {
                RoomsDeleteRequested?.Invoke(GetSelectedRooms());
            }
        }

        private void OpenSelectedQuestion()
        {
            if (_questionList.SelectedIndex >= 0)
            {
                QuestionOpened?.Invoke(_questions[_questionList.SelectedIndex]);
            }
        }

        private void OnDeleteQuestionsClicked()
        {
            // Selected indices at or beyond the cached count are skipped; the selection is raised
            // only when at least one request remains.
            List<MergeRequest> selected = _questionList.SelectedIndices.Cast<int>().Where(index => index < _questions.Count).Select(index => _questions[index]).ToList();
            if (selected.Count > 0)
            {
                QuestionsDeleteRequested?.Invoke(selected);
            }
        }

        private void OnEntryListDoubleClick(object sender, EventArgs e)
        {
            // GetListEntry returns null for no selection (-1) and for a header row, so
            // double-clicking a header opens nothing.
            ReadOnlyStringList entry = GetListEntry(_entryList.SelectedIndex);
            if (entry != null)
            {
                EntryOpened?.Invoke(entry.GetEntry().GetId());
            }
        }

        /// <summary>
        /// Only header rows toggle; clicks on entry rows are ignored here.
        /// </summary>
        private void OnEntryGroupClicked(int index)
        {
            if (index < 0 || index >= _entryRows.Count || !(_entryRows[index] is string group))
            {
                return;
            }
            // Remove returns false when the group was not collapsed, so one click collapses an
            // expanded group and the next click expands it again.
            if (!_collapsedGroups.Remove(group))
            {
                _collapsedGroups.Add(group);
            }
            // Redraws from the stored document so the collapsed set takes effect; before any
            // document is stored the toggle is only recorded.
            if (_document != null)
            {
                RenderDocument(_document);
            }
        }

        /// <summary>
        /// Delete is raised only when at least one entry row is selected; the ids are collected
        /// again for the event.
        /// </summary>
        private void OnDeleteEntriesClicked()
        {
            if (GetSelectedEntryIds().Count > 0)
            {
                EntriesDeleteRequested?.Invoke(GetSelectedEntryIds());
            }
        }

        private void OnExportClicked()
        {
            ExportMode mode;
            // Tab 1 maps to PerSheet and tab 2 to Zip; tab 0 and any other index, including -1 for
            // no selection, fall back to Single.
            switch (_exportModeTabs.SelectedIndex)
            {
                case 1:
                    mode = ExportMode.PerSheet;
                    break;
                case 2:
                    mode = ExportMode.Zip;
                    break;
                default:
                    mode = ExportMode.Single;
                    break;
            }
            // Raised even when no entries are selected, with an empty id list.
            ExportRequested?.Invoke(GetSelectedEntryIds(), mode, _padding);
        }
    }
}
