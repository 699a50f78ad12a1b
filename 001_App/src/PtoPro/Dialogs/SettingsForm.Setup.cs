/*
 * The other half of SettingsForm: it builds the window (a header card with a hint, the colour
 * legend, the status badge and the refresh and open buttons, the preview below it, OK and Cancel),
 * and keeps the template settings being edited. Those settings are a Citations.Worksheet, the
 * per-key overrides: a key's value, the title of the cell it was picked from, a width percent. The
 * preview is the template filled as the export fills it, from the settings and the last act entry.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using App.Dialogs;
using App.Excel;
using App.Text;
using App.Widgets;
using Citations;

namespace PtoPro.Dialogs
{
    internal sealed partial class SettingsForm
    {
        private readonly Worksheet overrides;

        /// <summary>The act entries the preview is filled from; one blank entry when there are none.</summary>
        private readonly Report[] entries;

        public SettingsForm(Worksheet settings, IReadOnlyList<Report> entries, string templatePath, Func<string, ValueItem> valuePicker)
            : base(StringPool.GetString855(), 860)
        {
            overrides = settings;
            this.entries = entries.Count > 0 ? entries.ToArray() : new[] { new Report() };
            entryIndex = this.entries.Length - 1;
            documentPath = templatePath;
            this.valuePicker = valuePicker;
            defaultStatus = StringPool.GetString856();
            statusBadge = new ToneBadge();
            var legend = new WrapPanel(
                CreateLegendItem(ValueState.Entry, StringPool.GetString858()), CreateLegendItem(ValueState.Typed, StringPool.GetString859()),
                CreateLegendItem(ValueState.Picked, StringPool.GetString860()), CreateLegendItem(ValueState.Empty, StringPool.GetString861()),
                CreateLegendItem(ValueState.Invalid, StringPool.GetString865()));
            AnimatedButton refresh = new AnimatedButton(StringPool.GetString866(), ButtonVariant.Secondary, IconKind.Reload);
            refresh.Click += OnRefreshClick;
            AnimatedButton open = new AnimatedButton(StringPool.GetString867(), ButtonVariant.Secondary, IconKind.Open);
            open.Click += OnOpenClick;
            header = new SectionPanel(Path.GetFileName(templatePath), IconKind.Document)
            {
                Location = new Point(GetBodyPanel().Padding.Left, GetBodyPanel().Padding.Top)
            };
            header.AddControl(new StyledLabel(StringPool.GetString857(), true));
            header.AddControl(legend);
            header.AddControl(statusBadge);
            header.AddControl(new WrapPanel(refresh, open));
            preview = new PreviewView(IsSettingKey) { Height = Theme.ScaleInt(420), Left = header.Left, Margin = Padding.Empty };
            preview.ValueCommitted += ChangeValue;
            preview.PickRequested += PickValueLater;
            preview.KeyPointed += ShowValueInfo;
            preview.EditRefused += ShowValueError;
            GetBodyPanel().Controls.Add(header);
            GetBodyPanel().Controls.Add(preview);
            header.SizeChanged += OnHeaderSizeChanged;
            AddButton(StringPool.GetString844(), ButtonVariant.Primary, DialogResult.OK, IconKind.Check);
            CancelButton = AddButton(StringPool.GetString83(), ButtonVariant.Secondary, DialogResult.Cancel);
            wheelFilter = new WheelMessageFilter();
            reloadTimer = new Timer { Interval = 500 };
            reloadTimer.Tick += OnReloadTimerTick;
            watcher = new FileSystemWatcher(Path.GetDirectoryName(Path.GetFullPath(templatePath)), Path.GetFileName(templatePath));
            watcher.Changed += OnFileChanged;
            watcher.Created += OnFileChanged;
            watcher.Renamed += OnFileRenamed;
            watcher.EnableRaisingEvents = true;
            Shown += OnFormShown;
            FormClosed += OnFormClosedHandler;
            try
            {
                document = OfficePackageTools.LoadDocumentPart(templatePath);
                statusBadge.Configure(defaultStatus, Tone.Neutral);
            }
            catch (Exception ex)
            {
                // A template that cannot be read shows why; the file watcher reloads it once changed.
                document = new XDocument();
                statusBadge.Configure(ex.Message, Tone.Danger);
            }
            OnContentResized();
            UpdatePreview();
            SetSizable(true);
            MinimumSize = new Size(Theme.ScaleInt(560), Theme.ScaleInt(480));
        }

        /// <summary>Size in unscaled pixels, as GetSavedSize gives it.</summary>
        public void SetSavedSize(Size size)
        {
            Size = new Size(Theme.ScaleInt(size.Width), Theme.ScaleInt(size.Height));
        }

        public Size GetSavedSize()
        {
            return new Size((int)Math.Round(Width / Theme.DpiScale), (int)Math.Round(Height / Theme.DpiScale));
        }

        public Worksheet GetSettings()
        {
            return overrides;
        }

        /// <summary>A numbered key ("key:2") sets that line of its key's lines; any other key its own value.</summary>
        private void ApplyValue(string key, string value)
        {
            int line = Worksheet.GetRowIndex(key);
            if (line > 0)
                overrides.SetLine(Worksheet.GetBaseKey(key), line, value, GetHighestNumber(Worksheet.GetBaseKey(key)));
            else
                overrides.SetCell(key, value);
        }

        private void UpdatePreview()
        {
            Dictionary<string, string> values = CitationFormatter.BuildFieldMap(overrides, entries, entryIndex);
            preview.SetDocument(OfficePackageTools.FillTemplateDocument(document, values, new List<string>()), values, GetValueState);
        }

        private void RefreshView()
        {
            ReloadDocument();
        }

        private static string FormatKey(string key)
        {
            return Worksheet.ResolveReference(key);
        }

        /// <summary>
        /// The keys the settings fill: the signers and recipients, and the numbered lines. The
        /// others come from the act entry and are overwritten by it.
        /// </summary>
        private static bool IsSettingKey(string key)
        {
            return Worksheet.AllNames.Contains(key) || Worksheet.GetRowIndex(key) > 0;
        }

        /// <summary>
        /// Invalid: the export has no value for the key at all. Empty: its value is blank (the
        /// field map puts its blank text in). Typed or Picked: the settings give it. Entry: the
        /// act entry or a default gives it.
        /// </summary>
        private ValueState EvaluateState(string key, Report entry)
        {
            if (!CitationFormatter.BuildFieldMap(overrides, entries, Array.IndexOf(entries, entry)).TryGetValue(key, out string value))
                return IsSettingKey(key) ? ValueState.Empty : ValueState.Invalid;
            if (value.Trim().Length == 0 || value == Localization.StringTable.GetString197())
                return ValueState.Empty;
            return GetSourceKind(key, overrides);
        }

        /// <summary>Where the settings leave a key's value: to the act entry, typed in them, or picked from a cell.</summary>
        internal static ValueState GetSourceKind(string key, Worksheet settings)
        {
            if (!IsSettingKey(key) || settings.GetCell(key).Trim().Length == 0)
                return ValueState.Entry;
            return settings.Metadata.ContainsKey(key) ? ValueState.Picked : ValueState.Typed;
        }
    }

    /// <summary>The settings read as the dialog's overrides: picked cells' titles and width percents by key.</summary>
    internal static class OverrideReader
    {
        public static Dictionary<string, string> GetTitles(this Worksheet overrides) => overrides.Metadata;

        public static int? GetCount(this Worksheet overrides, string key) => overrides.GetRowHeight(key);
    }
}
