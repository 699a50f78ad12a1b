/*
 * Defines a settings dialog on the shared base whose Validate always returns null, so confirming
 * always closes it with OK.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using App.Dialogs;
using App.Widgets;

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

        protected override string Validate() {
            return null;
        }

        private readonly Dictionary<string, InputField> fields;
    }
}
