/*
 * Defines a settings dialog on the shared base whose Validate always returns null, so confirming
 * always closes it with OK. It edits the object data the acts are filled with: the object's own
 * fields, the approvers and the recipients of a Citations.Worksheet, one multiline field per key.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using App.Dialogs;
using App.Text;
using App.Widgets;
using Citations;

namespace Views {
    internal sealed class ConfigDialog : Dialogs.BaseDialog {
        /// <summary>
        /// The negative top margin pulls the hint up under the control above it.
        /// </summary>
        private static StyledLabel CreateHintLabel(string text) {
            return new StyledLabel(text, true) {
                Margin = new Padding(0, -Theme.ScaleInt(4), 0, Theme.ScaleInt(8))
            };
        }

        /// <summary>
        /// Each key gets its readable reference as caption and data's value as text, and its label, when it
        /// has one, as a hint under the field.
        /// </summary>
        public ConfigDialog(Worksheet data) : base(StringPool.GetString950()) {
            this.fields = new Dictionary<string, InputField>();
            var groups = new[] {
                (StringPool.GetString951(), Worksheet.FieldKeys.Except(Worksheet.AllNames)),
                (StringPool.GetString952(), Worksheet.Approvers.Select(approver => approver.Name)),
                (StringPool.GetString953(), Worksheet.Recipients.SelectMany(recipient => new[] { recipient.PrimaryPath, recipient.SecondaryPath }))
            };
            foreach (var (title, keys) in groups) {
                SectionPanel section = new SectionPanel(title, IconKind.List);
                foreach (string key in keys) {
                    this.fields[key] = AddField(section, Worksheet.ResolveReference(key), data.GetCell(key));
                    if (Worksheet.ResolveLabel(key).Length > 0) {
                        section.AddControl(CreateHintLabel(Worksheet.ResolveLabel(key)));
                    }
                }
                this.GetScrollPanel().Controls.Add(section);
            }
        }

        /// <summary>
        /// Writes each changed field into data; a changed value no longer comes from the cell it may
        /// have been picked from, so that link is dropped.
        /// </summary>
        public void ApplyTo(Worksheet data) {
            foreach (KeyValuePair<string, InputField> pair in this.fields) {
                string text = ReadText(pair.Value);
                if (text != data.GetCell(pair.Key)) {
                    data.SetCell(pair.Key, text);
                    data.Metadata.Remove(pair.Key);
                }
            }
        }

        protected override string Validate() {
            return null;
        }

        private readonly Dictionary<string, InputField> fields;
    }
}
