/*
 * Provides two file helpers for a package folder: one makes sure a default file exists there, and
 * the other copies a file into a subfolder and returns its relative path.
 */
using System;
using System.IO;
using System.Linq;
using App.Text;

namespace App.Excel {
    internal static class FileHelper {
        /// <summary>
        /// Creates the folder first. An existing marked file is copied under a second pooled name,
        /// overwriting any older copy, and then ExtractEmbeddedResource is called for the path. An
        /// existing unmarked file is returned untouched, and a missing file goes straight to
        /// extraction.
        /// </summary>
        public static string EnsureDefaultFile(string folder) {
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, StringPool.GetString677());
            if (File.Exists(path) && OfficePackageTools.IsMarkedArchive(path)) {
                File.Copy(path, Path.Combine(folder, StringPool.GetString678()), true);
            } else if (File.Exists(path)) {
                return path;
            }
            OfficePackageTools.ExtractEmbeddedResource(path);
            return path;
        }

        /// <summary>Копирует файл в подпапку и возвращает путь относительно корневой папки.</summary>
        public static string CopyIntoFolder(string root, string subfolder, string source) {
            string folder = Path.Combine(root, subfolder);
            Directory.CreateDirectory(folder);
            string fullSource = Path.GetFullPath(source);
            // A source that is already in the target folder is not copied; the path comparison
            // ignores case.
            if (string.Equals(Path.GetDirectoryName(fullSource), Path.GetFullPath(folder), StringComparison.OrdinalIgnoreCase)) {
                return Path.Combine(subfolder, Path.GetFileName(fullSource));
            }
            string name = Path.GetFileNameWithoutExtension(fullSource);
            string extension = Path.GetExtension(fullSource);
            string target = Path.Combine(folder, name + extension);
            int counter = 2;
            // Names are probed from counter 2 upward. An existing candidate with the same bytes as
            // the source is reused instead of copied.
            while (File.Exists(target)) {
                if (File.ReadAllBytes(target).SequenceEqual(File.ReadAllBytes(fullSource))) {
                    return Path.Combine(subfolder, Path.GetFileName(target));
                }
                target = Path.Combine(folder, string.Format(StringPool.GetString681(), name, counter, extension));
                counter++;
            }
            File.Copy(fullSource, target);
            return Path.Combine(subfolder, Path.GetFileName(target));
        }
    }

    internal sealed class ReadOnlyStringList {
        private readonly System.Collections.Generic.IReadOnlyList<string> issues;
        private readonly DocumentEntry entry;

        public ReadOnlyStringList(DocumentEntry entry, System.Collections.Generic.IReadOnlyList<string> issues) {
            this.entry = entry;
            this.issues = issues;
        }

        public DocumentEntry GetEntry() {
            return this.entry;
        }

        public System.Collections.Generic.IReadOnlyList<string> GetIssues() {
            return this.issues;
        }
    }

    /// <summary>
    /// One entry of a document section: its id, the name of the group it is listed under, and
    /// its key.
    /// </summary>
    internal sealed class DocumentEntry {
        private readonly int id;
        private readonly string name;
        private readonly string key;

        public DocumentEntry(int id, string name, string key) {
            this.id = id;
            this.name = name;
            this.key = key;
        }

        public int GetId() {
            return this.id;
        }

        public string GetName() {
            return this.name;
        }

        public string GetKey() {
            return this.key;
        }
    }
}
