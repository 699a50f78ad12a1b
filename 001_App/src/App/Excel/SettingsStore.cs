/*
 * Holds two string lists and a source path. The getters return the live lists, so callers add to
 * them directly, and the path keeps its pooled default until SetSourcePath replaces it.
 */
using System.Collections.Generic;
using App.Text;

namespace App.Excel {
    internal sealed class SettingsStore {
        public List<string> GetItems() {
            return this.items;
        }

        public List<string> GetHistory() {
            return this.history;
        }

        public string GetSourcePath() {
            return this.sourcePath;
        }

        public void SetSourcePath(string path) {
            this.sourcePath = path;
        }

        private readonly List<string> items = new List<string>();

        private readonly List<string> history = new List<string>();

        private string sourcePath = StringPool.GetString18();
    }
}
