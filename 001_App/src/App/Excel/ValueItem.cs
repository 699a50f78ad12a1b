/*
 * Holds an immutable picked value: a title, the value itself and an optional description, set once
 * and read back through getters.
 */
namespace App.Excel {
    /// <summary>Выбранное значение: заголовок, значение и описание.</summary>
    internal sealed class ValueItem {
        /// <summary>
        /// The description is an empty string when it is omitted.
        /// </summary>
        public ValueItem(string title, string value, string description = "") {
            this.title = title;
            this.value = value;
            this.description = description;
        }

        public string GetTitle() {
            return this.title;
        }

        public string GetValue() {
            return this.value;
        }

        public string GetDescription() {
            return this.description;
        }

        private readonly string title;

        private readonly string value;

        private readonly string description;
    }
}
