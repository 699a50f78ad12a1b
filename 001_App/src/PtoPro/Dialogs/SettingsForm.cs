/*
 * Settings window that shows a preview of an office document part and lets the user fill its
 * placeholder values by typing or by picking from a list. The form also offers opening the file in
 * its default application. It watches the file and reloads it after changes settle. Watcher events
 * go through BeginInvoke to restart a timer, and each tick tries a reload. The preview, the status
 * badge and the per-key overrides are updated together whenever a value changes. Keyboard handling
 * sends Tab, Enter and Escape to the preview while it is editing or interacting.
 */
using App.Dialogs;
using App.Excel;
using App.Text;
using App.Widgets;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;

namespace PtoPro.Dialogs
{
    internal sealed partial class SettingsForm : DialogForm
    {
        private readonly string documentPath;

        /// <summary>
        /// This is replaced on every successful reload. placeholderCounts is derived from it and is
        /// reset at the same time.
        /// </summary>
        private XDocument document;

        /// <summary>
        /// Index into entries that selects which entry EvaluateState checks values against.
        /// </summary>
        private readonly int entryIndex;

        private readonly PreviewView preview;

        private readonly SectionPanel header;

        private readonly ToneBadge statusBadge;

        private readonly WheelMessageFilter wheelFilter;

        private readonly FileSystemWatcher watcher;

        private readonly Timer reloadTimer;

        private readonly string defaultStatus;

        private readonly Func<string, ValueItem> valuePicker;

        /// <summary>
        /// A null value means the counts must be read again from the current document on next use.
        /// </summary>
        private Dictionary<string, int> placeholderCounts;

        protected override void OnContentResized()
        {
            // A width of zero or less, as during early layout, is ignored so the controls are
            // never given a non-positive size.
            int width = base.GetBodyPanel().ClientSize.Width - base.GetBodyPanel().Padding.Horizontal;
            if (width <= 0)
            {
                return;
            }
            header.Width = width;
            preview.Top = header.Bottom + Theme.ScaleInt(6);
            preview.Width = width;
            if (base.IsFillingContent())
            {
                // In fill mode the preview takes the remaining body height below the header, but
                // never less than 200 scaled pixels.
                preview.Height = Math.Max(Theme.ScaleInt(200), base.GetBodyPanel().ClientSize.Height - preview.Top - base.GetBodyPanel().Padding.Bottom - preview.Margin.Bottom);
            }
        }

        private void PickValue(string key)
        {
            if (valuePicker == null)
            {
                return;
            }
            preview.EndInteraction();
            double opacity = Opacity;
            // The form is hidden by setting opacity to zero while the picker is open. The finally
            // block restores the opacity and reactivates the form even if the picker throws.
            Opacity = 0.0;
            ValueItem item;
            try
            {
                item = valuePicker(StringPool.GetString847() + FormatKey(key) + StringPool.GetString848());
            }
            finally
            {
                Opacity = opacity;
                Activate();
            }
            // A null item means nothing was picked and nothing changes. Otherwise the value is
            // applied and its title is stored as the key's override title, which ShowValueInfo
            // later shows.
            if (item != null)
            {
                ApplyValue(key, item.GetValue());
                overrides.GetTitles()[key] = item.GetTitle();
                UpdatePreview();
                statusBadge.Configure(StringPool.GetString740() + FormatKey(key) + StringPool.GetString849() + item.GetTitle().Replace(StringPool.GetString285(), StringPool.GetString18()) + StringPool.GetString850(), Tone.Primary);
            }
        }

        private int GetPlaceholderCount(string key)
        {
            // The counts are read from the document once and cached until ReloadDocument clears
            // them.
            Dictionary<string, int> counts = placeholderCounts ?? (placeholderCounts = OfficePackageTools.ReadPlaceholderCounts(document));
            if (!counts.TryGetValue(key, out var value))
            {
                // A key with no recorded count falls back to 100.
                return 100;
            }
            return value;
        }

        private int GetHighestNumber(string key)
        {
            int highest = 0;
            // The text of each matched element is built from the text of its matching child
            // elements, joined and trimmed, and then tested against the pattern. Group 1 must
            // equal the key, and group 2 is the number that is kept if it is the largest so far.
            foreach (XElement item in document.Descendants(XName.Get(StringPool.GetString208(), StringPool.GetString167())))
            {
                Match match = Regex.Match(string.Join(null, from _ in item.Descendants(XName.Get(StringPool.GetString169(), StringPool.GetString167()))
                    select _.Value).Trim(), StringPool.GetString851());
                if (match.Success && match.Groups[1].Value.Trim() == key)
                {
                    highest = Math.Max(highest, int.Parse(match.Groups[2].Value));
                }
            }
            // The result is at least 1, even when no element matches the key.
            return Math.Max(1, highest);
        }

        /// <summary>
        /// The preview control.
        /// </summary>
        internal PreviewView Preview
        {
            get
            {
                return preview;
            }
        }

        private void ScheduleReload()
        {
            // Watcher events arrive off the UI thread. BeginInvoke moves the timer restart onto
            // it, and is skipped once the form is disposed or has no handle.
            if (!base.IsDisposed && base.IsHandleCreated)
            {
                BeginInvoke(new Action(RestartReloadTimer));
            }
        }

        private void ReloadDocument()
        {
            // The timer is stopped first so a slow reload is not started again by another tick.
            reloadTimer.Stop();
            try
            {
                document = OfficePackageTools.LoadDocumentPart(documentPath);
                placeholderCounts = null;
            }
            catch (InvalidDataException ex)
            {
                // Invalid content is shown as an error and is not retried. The timer stays stopped
                // until the next file change restarts it.
                statusBadge.Configure(ex.Message, Tone.Danger);
                return;
            }
            catch (Exception)
            {
                // Any other failure restarts the timer, so the load is tried again on the next
                // tick.
                reloadTimer.Start();
                return;
            }
            preview.EndInteraction();
            UpdatePreview();
            statusBadge.Configure(StringPool.GetString852(), Tone.Primary);
        }

        private void OpenDocument()
        {
            preview.EndInteraction();
            try
            {
                System.Diagnostics.Process.Start(new ProcessStartInfo(documentPath)
                {
                    UseShellExecute = true
                });
                statusBadge.Configure(StringPool.GetString853(), Tone.Neutral);
            }
            catch (Exception ex)
            {
                statusBadge.Configure(StringPool.GetString854() + ex.Message, Tone.Danger);
            }
        }

        private void ShowValueError(string key)
        {
            // Invalid gets its own message. Every other state uses the second text.
            ValueState state = EvaluateState(key, entries[entryIndex]);
            statusBadge.Configure((state == ValueState.Invalid) ? (StringPool.GetString740() + FormatKey(key) + StringPool.GetString863()) : (StringPool.GetString740() + FormatKey(key) + StringPool.GetString862()), Tone.Danger);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // While a value is being edited, only Tab, Enter and Escape are taken by the form.
            bool endsEdit = preview.IsEditing();
            if (endsEdit)
            {
                bool isEditKey;
                switch (keyData)
                {
                    case Keys.Tab:
                    case Keys.Return:
                    case Keys.Escape:
                        isEditKey = true;
                        break;
                    default:
                        isEditKey = false;
                        break;
                }
                endsEdit = isEditKey;
            }
            if (endsEdit)
            {
                // Escape ends the edit and discards it. Tab and Enter end it and commit it. The
                // key is reported as handled either way.
                preview.EndEdit(keyData != Keys.Escape);
                return true;
            }
            // While the preview is in interaction mode without editing, Escape cancels, Tab and
            // Shift+Tab move focus forward and back, and Ctrl+Enter finishes the interaction.
            if (preview.IsInteracting())
            {
                switch (keyData)
                {
                    case Keys.Escape:
                        preview.CancelInteraction();
                        return true;
                    case Keys.Tab:
                        preview.MoveFocus(1);
                        return true;
                    case Keys.Shift | Keys.Tab:
                        preview.MoveFocus(-1);
                        return true;
                    case Keys.Control | Keys.Return:
                        preview.EndInteraction();
                        return true;
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private static Control CreateLegendItem(ValueState state, string text)
        {
            // A 16-pixel swatch in the state's preview color, followed by the text, used as one
            // legend entry.
            return new FlowLayoutPanel
            {
                AutoSize = true,
                WrapContents = false,
                Margin = new Padding(0, 0, Theme.ScaleInt(14), Theme.ScaleInt(4)),
                BackColor = Theme.SurfaceWhite,
                Controls =
                {
                    new Panel
                    {
                        Size = new System.Drawing.Size(Theme.ScaleInt(16), Theme.ScaleInt(16)),
                        BackColor = PreviewView.GetStateColor(state),
                        Margin = new Padding(0, Theme.ScaleInt(2), Theme.ScaleInt(6), 0)
                    },
                    new StyledLabel(text, true)
                    {
                        AutoSize = true,
                        Margin = Padding.Empty
                    }
                }
            };
        }

        private void OnHeaderSizeChanged(object sender, EventArgs e)
        {
            // When not filling, the preview is moved under the header and the form height follows
            // the content.
            if (!base.IsFillingContent())
            {
                preview.Top = header.Bottom + Theme.ScaleInt(6);
                base.FitHeightToContent();
            }
            else if (IsHandleCreated && Visible)
            {
                // When visible, layout is recomputed with redraw suspended so the intermediate
                // sizes are not painted.
                WindowNative.RunWithRedrawSuspended(this, delegate
                {
                    OnContentResized();
                });
            }
            else
            {
                OnContentResized();
            }
        }

        private bool IsEmptyValue(string key)
        {
            return EvaluateState(key, entries[entryIndex]) == ValueState.Empty;
        }

        private void ChangeValue(string key, string value)
        {
            // The previous value is read before ApplyValue, so the comparison below sees the old
            // text.
            string previous = preview.CurrentValue(key);
            ApplyValue(key, value);
            // Typing a different value drops any picked title for the key. The badge reports this
            // only if a title was actually removed.
            if (value != previous && overrides.GetTitles().Remove(key))
            {
                statusBadge.Configure(StringPool.GetString740() + FormatKey(key) + StringPool.GetString878(), Tone.Neutral);
            }
            UpdatePreview();
        }

        private void PickValueLater(string key)
        {
            // Deferred with BeginInvoke so the current event finishes before the picker opens.
            BeginInvoke(new Action(delegate
            {
                PickValue(key);
            }));
        }

        private int GetCount(string key)
        {
            // An explicit override count wins. Otherwise the count comes from the document, with
            // 100 as the fallback.
            return overrides.GetCount(key) ?? GetPlaceholderCount(key);
        }

        private void ShowValueInfo(string key)
        {
            // A null key resets the badge to the default status text.
            if (key == null)
            {
                statusBadge.Configure(defaultStatus, Tone.Neutral);
            }
            else if (overrides.GetTitles().TryGetValue(key, out var value))
            {
                statusBadge.Configure(StringPool.GetString740() + FormatKey(key) + StringPool.GetString849() + value.Replace(StringPool.GetString285(), StringPool.GetString18()) + StringPool.GetString881(), Tone.Neutral);
            }
            else
            {
                statusBadge.Configure(StringPool.GetString740() + FormatKey(key) + StringPool.GetString880(), Tone.Neutral);
            }
        }

        private void OnRefreshClick(object sender, EventArgs e)
        {
            RefreshView();
        }

        private void OnOpenClick(object sender, EventArgs e)
        {
            OpenDocument();
        }

        private void OnFileChanged(object sender, FileSystemEventArgs e)
        {
            ScheduleReload();
        }

        private void OnFileRenamed(object sender, RenamedEventArgs e)
        {
            ScheduleReload();
        }

        private void OnReloadTimerTick(object sender, EventArgs e)
        {
            ReloadDocument();
        }

        private void OnFormShown(object sender, EventArgs e)
        {
            // The wheel filter is added for the whole application, so it must be removed when the
            // form closes.
            Application.AddMessageFilter(wheelFilter);
        }

        private void OnFormClosedHandler(object sender, FormClosedEventArgs e)
        {
            Application.RemoveMessageFilter(wheelFilter);
            // Closing removes the filter and disposes the watcher and timer, so file events stop
            // reaching a closed form.
            watcher?.Dispose();
            reloadTimer.Dispose();
        }

        private void RestartReloadTimer()
        {
            // Stopping and starting restarts the interval. A burst of change events therefore
            // leads to one reload, one interval after the last event.
            reloadTimer.Stop();
            reloadTimer.Start();
        }

        private ValueState GetValueState(string key)
        {
            return EvaluateState(key, entries[entryIndex]);
        }
    }
}
