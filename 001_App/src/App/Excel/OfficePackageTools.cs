/*
 * Checks zipped Office packages before reading them: entry sizes must stay within limits, and any
 * remote external relationship that is not marked causes a rejection. It then fills
 * brace-delimited placeholders in the package XML with dictionary values and records the keys that
 * have no value. OfficePackageTools sends every package read through OpenBounded, so copying,
 * loading and marker tests all repeat those checks first; marked relationships pass the check and
 * are stripped from filled copies. PdfMerger appends a main PDF and labelled attachments into one
 * output, stamping each attachment's first page and optionally padding odd-length parts.
 * ComAutomationSession starts one automation application on first use, reuses it for every export
 * and quits it on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using App.Text;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace App.Excel
{
    internal static class OfficePackageTools
    {
        const long MaxXmlPartBytes = 64L * 1048576;      // 64 Mio par entree
        const long MaxPackageBytes = 256L * 1048576;      // 256 Mio cumules
        /// <summary>
        /// Copies an embedded assembly resource byte for byte to outputPath, creating or
        /// overwriting that file.
        /// </summary>
        public static void ExtractEmbeddedResource(string outputPath)
        {
            using (Stream s = typeof(OfficePackageTools).Assembly.GetManifestResourceStream(StringPool.GetString732()))
            using (var f = File.Create(outputPath)) s.CopyTo(f);
        }
        /// <summary>
        /// Returns true only when the package passes OpenBounded and the named part's text contains
        /// the marker. Any exception yields false, whether it comes from a missing part, an
        /// oversize package or a remote link.
        /// </summary>
        public static bool IsMarkedArchive(string path)
        {
            try
            {
                using (var z = OpenBounded(path))
                using (var r = new StreamReader(z.GetEntry(StringPool.GetString162()).Open()))
                    return r.ReadToEnd().Contains(StringPool.GetString733());
            }
            catch (Exception) { return false; }
        }
        /// <summary>
        /// Maps each field whose trimmed text has the form "{key}" to a positive id read from its
        /// properties. Example: " {Client} " trims to "{Client}", giving key "Client". Text shorter
        /// than three characters, such as "{}", is skipped, and so are ids that are missing,
        /// unparsable or not above zero. A later field with the same key overwrites the earlier id.
        /// </summary>
        public static Dictionary<string, int> ReadPlaceholderCounts(XDocument doc)
        {
            var refs = new Dictionary<string, int>(StringComparer.Ordinal);
            foreach (XElement fld in doc.Descendants(W + StringPool.GetString208()))
            {
                string text = string.Concat(fld.Descendants(W + StringPool.GetString169()).Select(t => t.Value)).Trim();
                if (text.Length < 3 || text[0] != '{' || text[text.Length - 1] != '}') continue;
                // Takes the first property element found in the field that has the required child.
                int id; XElement pr = fld.Descendants(W + StringPool.GetString698()).Select(x => x.Element(W + StringPool.GetString179())).FirstOrDefault(x => x != null);
                if (int.TryParse(pr?.Element(W + StringPool.GetString171())?.Attribute(W + StringPool.GetString181())?.Value, out id) && id > 0)
                    refs[text.Substring(1, text.Length - 2).Trim()] = id;
            }
            return refs;
        }
        /// <summary>
        /// Returns each missing key once, in the order the keys were first seen. dest is
        /// overwritten.
        /// </summary>
        public static IReadOnlyList<string> FillTemplateCopy(string source, string dest,
                                                   IReadOnlyDictionary<string, string> data)
        {
            // OpenBounded throws before File.Copy runs, so a rejected source never produces dest.
            using (OpenBounded(source)) { }                      // verifie les bornes sur le source
            File.Copy(source, dest, true);
            var missing = new List<string>();
            using (var z = ZipFile.Open(dest, ZipArchiveMode.Update))
            {
                // Marked relationships and the content elements that refer to them are removed
                // before any placeholder is filled.
                RemoveMarkedRelationships(z);
                // ToList takes a snapshot of the entries, because the loop deletes and recreates
                // entries while it runs.
                foreach (ZipArchiveEntry entry in z.Entries.Where(e => Regex.IsMatch(e.FullName, StringPool.GetString927())).ToList())
                {
                    // The part is fully parsed and its stream closed before Delete, because an
                    // update-mode entry cannot be deleted while it is open.
                    XDocument x; using (Stream s = entry.Open()) x = CreateSafeDocument(s);
                    FillDocument(x, data, missing);
                    string name = entry.FullName;
                    entry.Delete();
                    // Written as UTF-8 with no byte-order mark and no indentation, so no
                    // whitespace text is added between runs.
                    using (var w = new StreamWriter(z.CreateEntry(name).Open(), new UTF8Encoding(false)))
                        x.Save(w, SaveOptions.DisableFormatting);
                }
            }
            return missing;
        }

        /// <summary>
        /// Fills a deep copy, leaving the caller's document unchanged. missing is appended to, not
        /// cleared.
        /// </summary>
        public static XDocument FillTemplateDocument(XDocument source, IReadOnlyDictionary<string, string> data, List<string> missing)
        {
            var clone = new XDocument(source); FillDocument(clone, data, missing); return clone;
        }
        /// <summary>
        /// The archive is disposed as soon as the named part has been parsed.
        /// </summary>
        public static XDocument LoadDocumentPart(string path) { using (var z = OpenBounded(path))
            using (Stream s = z.GetEntry(StringPool.GetString162()).Open()) return CreateSafeDocument(s); }
        /// <summary>
        /// The suffix test is the same one OpenBounded uses to select relationship parts, so those
        /// parts are always measured.
        /// </summary>
        static bool IsXmlPart(string name)
        {
            return Regex.IsMatch(name, StringPool.GetString734()) || name.EndsWith(StringPool.GetString735(), StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Returns an open archive that the caller must dispose; disposing it also closes the file
        /// stream. On any failure the archive is disposed before the exception is rethrown.
        /// </summary>
        static ZipArchive OpenBounded(string path)
        {
            // The share flags let other processes keep the file open for writing or deletion while
            // it is read.
            var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete);
            ZipArchive zip;
            // If the constructor throws, nothing owns the stream yet, so it is disposed here.
            try { zip = new ZipArchive(file, ZipArchiveMode.Read); }
            catch { file.Dispose(); throw; }
            try
            {
                long declared = 0, actual = 0;
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    // Length is the size recorded in the archive directory. Example: three 100 MiB
                    // entries pass the per-entry limit, but the third brings declared to 300 MiB,
                    // which is above 256 MiB, so it throws.
                    declared += entry.Length;
                    if (entry.Length > MaxXmlPartBytes || declared > MaxPackageBytes) throw TooLarge(path);
                    // XML parts are also decompressed and counted, because the real content may
                    // differ from the recorded size.
                    if (IsXmlPart(entry.FullName))
                    {
                        actual += MeasureEntry(entry, MaxXmlPartBytes);
                        // actual is a running total across all XML parts, so 40 MiB followed by 30
                        // MiB reaches 70 MiB and throws on the second part.
                        if (actual > MaxXmlPartBytes) throw TooLarge(path);
                    }
                }
                foreach (ZipArchiveEntry rels in zip.Entries.Where(e => e.FullName.EndsWith(StringPool.GetString735(), StringComparison.OrdinalIgnoreCase)))
                {
                    XDocument doc; using (Stream s = rels.Open()) doc = CreateSafeDocument(s);
                    // Only the first unmarked remote link is reported; the exception names both
                    // the file and the link target.
                    XElement link = GetExternalLinks(doc).FirstOrDefault(e => !IsMarkedRelationship(e));
                    if (link != null)
                        throw new InvalidDataException(StringPool.GetString736() + Path.GetFileName(path) + StringPool.GetString737()
                            + (string)link.Attribute(StringPool.GetString738()) + StringPool.GetString739());
                }
                return zip;
            }
            catch { zip.Dispose(); throw; }
        }
        static InvalidDataException TooLarge(string path)
        {
            return new InvalidDataException(StringPool.GetString740() + Path.GetFileName(path) + StringPool.GetString741());
        }
        /// <summary>
        /// Reads in 80 KiB chunks until the stream ends or total passes limit. The result can
        /// exceed limit by up to one buffer, which is still enough for the caller's greater-than
        /// test to detect it.
        /// </summary>
        static long MeasureEntry(ZipArchiveEntry entry, long limit)
        {
            using (Stream s = entry.Open())
            {
                byte[] buffer = new byte[81920];
                long total = 0; int read;
                while (total <= limit && (read = s.Read(buffer, 0, buffer.Length)) > 0) total += read;
                return total;
            }
        }
        /// <summary>
        /// A document with no root yields an empty sequence.
        /// </summary>
        static IEnumerable<XElement> GetExternalLinks(XDocument rels)
        {
            return rels.Root?.Elements(Rels + StringPool.GetString742()).Where(IsRemoteExternalLink).ToList()
                ?? Enumerable.Empty<XElement>();
        }
        /// <summary>
        /// All three conditions must hold. A missing type or target attribute is replaced by a
        /// fixed pool default before it is tested.
        /// </summary>
        static bool IsRemoteExternalLink(XElement rel)
        {
            return (string)rel.Attribute(StringPool.GetString928()) == StringPool.GetString929()
                && !((string)rel.Attribute(StringPool.GetString743()) ?? StringPool.GetString18()).EndsWith(StringPool.GetString930(), StringComparison.Ordinal)
                && IsRemoteReference((string)rel.Attribute(StringPool.GetString738()) ?? StringPool.GetString18());
        }
        static bool IsMarkedRelationship(XElement rel)
        {
            return ((string)rel.Attribute(StringPool.GetString743()) ?? StringPool.GetString18()).EndsWith(StringPool.GetString744(), StringComparison.Ordinal);
        }
        internal static bool IsRemoteReference(string path)
        {
            string value = path.Trim();
            if (value.StartsWith(StringPool.GetString745(), StringComparison.Ordinal) || value.StartsWith(StringPool.GetString746(), StringComparison.Ordinal))
                return true;
            Uri uri;
            if (!Uri.TryCreate(value, UriKind.Absolute, out uri)) return false;
            return !uri.IsFile || uri.IsUnc
                  || uri.Host.Length > 0 && !uri.IsLoopback;
        }
        /// <summary>
        /// Returns early when the relationship part is missing or holds no marked entries. The
        /// content part is optional.
        /// </summary>
        static void RemoveMarkedRelationships(ZipArchive z)
        {
            ZipArchiveEntry entry = z.GetEntry(StringPool.GetString747());
            if (entry == null) return;
            XDocument doc; using (Stream s = entry.Open()) doc = CreateSafeDocument(s);
            var flags = doc.Root?.Elements(Rels + StringPool.GetString742())
                 .Where(IsMarkedRelationship)
                 .ToList() ?? new List<XElement>();
            if (flags.Count == 0) return;
            // The ids are collected before the elements are removed, because they are needed
            // afterwards to find the referring elements.
            var set = flags.Select(e => (string)e.Attribute(StringPool.GetString931())).ToList();
            flags.ForEach(e => e.Remove()); SaveEntry(z, entry, doc);
            var view = z.GetEntry(StringPool.GetString748()); if (view == null) return;
            XDocument vdoc; using (Stream s = view.Open()) vdoc = CreateSafeDocument(s);
            vdoc.Descendants(W + StringPool.GetString749()).Where(e => set.Contains((string)e.Attribute(RelId + StringPool.GetString932()))).ToList().ForEach(e => e.Remove());
            SaveEntry(z, view, vdoc);
        }
        static void SaveEntry(ZipArchive z, ZipArchiveEntry entry, XDocument doc)
        {
            // Deleting first keeps the archive from holding two entries with the same name.
            string name = entry.FullName; entry.Delete();
            using (var w = new StreamWriter(z.CreateEntry(name).Open(), new UTF8Encoding(false)))
                doc.Save(w, SaveOptions.DisableFormatting);
        }
        /// <summary>
        /// DTDs are rejected, no external resources are resolved, and insignificant whitespace
        /// nodes are dropped.
        /// </summary>
        static XDocument CreateSafeDocument(Stream stream)
        {
            XmlReaderSettings settings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null,
                IgnoreWhitespace = true
            };
            using (XmlReader reader = XmlReader.Create(stream, settings))
                return XDocument.Load(reader);
        }
        /// <summary>
        /// Line breaks are handled last, so newlines in values inserted by either earlier step are
        /// split too. The element lists are materialised because the loops change the tree.
        /// </summary>
        static void FillDocument(XDocument doc, IReadOnlyDictionary<string, string> data, List<string> missing)
        {
            LayoutEngine.Apply(doc, data, missing);
            foreach (XElement fld in doc.Descendants(W + StringPool.GetString208()).ToList())
                InjectField(fld, data, missing);
            foreach (XElement text in doc.Descendants(W + StringPool.GetString169()).Where(t => t.Value.Contains('\n')).ToList())
                InsertBreaks(text);
        }

        /// <summary>
        /// Uses only the text elements whose nearest enclosing field is this one, so nested fields
        /// are filled by their own call.
        /// </summary>
        static void InjectField(XElement field, IReadOnlyDictionary<string, string> data, List<string> missing)
        {
            List<XElement> texts = field.Descendants(W + StringPool.GetString169()).Where(t => t.Ancestors(W + StringPool.GetString208()).First() == field).ToList();
            if (texts.Count == 0) return;
            var sb = new StringBuilder(); var starts = new List<int>();
            foreach (XElement t in texts) { starts.Add(sb.Length); sb.Append(t.Value); }
            if (sb.ToString().IndexOf('{') < 0) return;

            // Matches are replaced from last to first, so each replacement leaves the offsets of
            // the earlier matches valid. Keys without a value stay in the text unchanged.
            foreach (Match m in FieldPattern.Matches(sb.ToString()).Cast<Match>().Reverse())
            {
                string q = m.Groups[1].Value.Trim();
                string val;
                if (!data.TryGetValue(q, out val)) {
                    if (!missing.Contains(q)) missing.Add(q);
                    continue;
                }
                LayoutAnnotation.AttachLayoutMarker(field, q);
                // Example: runs "Dear {Na" and "me}," start at 0 and 8, and "{Name}" sits at index
                // 5 with length 6. s is 0 and t2 is 1. pre is "Dear ", and post is
                // "me},".Substring(3), which is ",". The first run becomes "Dear " plus the value,
                // and the second becomes ",".
                int s = IdOf(starts, m.Index), t2 = IdOf(starts, m.Index + m.Length - 1);
                string pre = texts[s].Value.Substring(0, m.Index - starts[s]);
                string post = texts[t2].Value.Substring(m.Index + m.Length - starts[t2]);
                if (s == t2) SetText(texts[s], pre + val + post);
                else
                {
                    SetText(texts[s], pre + val);
                    for (int k = s + 1; k < t2; k++) SetText(texts[k], StringPool.GetString18());
                    SetText(texts[t2], post);
                }
            }
        }

        /// <summary>
        /// Returns the last run that starts at or before idx. With starts [0,8,15], idx 10 gives 1.
        /// With duplicate starts [0,4,4] left by empty runs, idx 4 gives 2. An idx before every
        /// start gives 0.
        /// </summary>
        static int IdOf(List<int> starts, int idx)
        {
            int E = starts.Count - 1;
            while (E > 0 && starts[E] > idx) E--; return E;
        }
        /// <summary>
        /// Every text this class rewrites gets the same namespaced attribute, and so do the runs
        /// added by InsertBreaks.
        /// </summary>
        static void SetText(XElement t, string value)
        {
            t.Value = value; t.SetAttributeValue(XmlNs + StringPool.GetString699(), StringPool.GetString700());
        }
        /// <summary>
        /// Example: "a\nb\nc" keeps "a" in t, then adds a break, "b", a break and "c" in that
        /// order. A trailing newline produces an empty final text element.
        /// </summary>
        static void InsertBreaks(XElement t)
        {
            string[] parts = t.Value.Split('\n');
            SetText(t, parts[0]);
            XElement prev = t;
            for (int k = 1; k < parts.Length; k++)
            {
                var br = new XElement(W + StringPool.GetString750());
                var nt = new XElement(W + StringPool.GetString169(), parts[k]);
                nt.SetAttributeValue(XmlNs + StringPool.GetString699(), StringPool.GetString700());
                prev.AddAfterSelf(br, nt); prev = nt;
            }
        }
        readonly static XNamespace W = StringPool.GetString167();
        readonly static XNamespace XmlNs = StringPool.GetString713();
        /// <summary>
        /// Group 1 holds the key, which InjectField trims before looking it up.
        /// </summary>
        static readonly Regex FieldPattern = new Regex(StringPool.GetString751());
        readonly static XNamespace Rels = StringPool.GetString752();
        readonly static XNamespace RelId = StringPool.GetString753();
    }

    internal static class PdfMerger
    {
        // PDFsharp needs a font resolver before the first stamp is drawn.
        static PdfMerger() { if (GlobalFontSettings.FontResolver == null) GlobalFontSettings.FontResolver = new StampFontResolver(); }
        /// <summary>
        /// The main document comes first and is never stamped, and attachments follow in list
        /// order. If any Append throws, Save is never reached and no output file is written.
        /// </summary>
        public static void MergeToPdf(string classeur, IReadOnlyList<(string Path, string Label)> attachments, string outPath, bool endOnly)
        {
            using (PdfDocument outDoc = new PdfDocument())
            {
                Append(outDoc, classeur, null, endOnly);
                foreach ((string p, string l) in attachments) Append(outDoc, p, l, endOnly);
                outDoc.Save(outPath);
            }
        }
        static void Append(PdfDocument target, string path, string stamp, bool endOnly)
        {
            PdfDocument source;
            // Import mode is required for copying pages into another document. When opening fails,
            // the error is rethrown with the file name and the original message.
            try { source = PdfReader.Open(path, PdfDocumentOpenMode.Import, (PdfReaderOptions)null); }
            catch (Exception ex) { throw new InvalidOperationException(StringPool.GetString754() + Path.GetFileName(path) + StringPool.GetString755() + ex.Message, ex); }
            using (source)
            {
                PdfPage lastPage = null;
                for (int i = 0; i < source.PageCount; i++)
                {
                    PdfPage p = target.AddPage(source.Pages[i]);
                    // Only an attachment's first page is stamped. Its origin is moved to (0,0)
                    // first, so the stamp's fixed coordinates fall inside the visible box.
                    if (i == 0 && stamp != null) { ClampPageOrigin(p); DrawStamp(p, stamp); }
                    lastPage = p;
                }
                // Example: a 3-page part with endOnly set gets a fourth blank page sized and
                // rotated like its third page. An empty source adds nothing.
                if (!endOnly || (source.PageCount % 2) == 0 || lastPage == null) return;
                PdfPage blank = target.AddPage();
                blank.MediaBox = new PdfRectangle(new XPoint(0, 0), new XPoint(lastPage.MediaBox.Width, lastPage.MediaBox.Height));
                blank.Rotate = lastPage.Rotate;
            }
        }
        static bool NeedsOriginClamp(PdfRectangle box)
        {
            // Offsets of 0.5 point or less are treated as zero.
            return Math.Abs(box.X1) > 0.5 || Math.Abs(box.Y1) > 0.5;
        }

        /// <summary>
        /// Example: a box from (36,36) to (648,828) gets a prepended stream built from -36 and -36
        /// and a matching appended stream, then becomes (0,0) to (612,792). The CropBox is replaced
        /// only when the page already has one.
        /// </summary>
        static void ClampPageOrigin(PdfPage page)
        {
            PdfRectangle box = page.MediaBox;
            if (!NeedsOriginClamp(box)) return;
            PdfDictionary dict = page.Contents.PrependContent();
            dict.CreateStream(Encoding.ASCII.GetBytes(StringPool.GetString756() + FormatCoordinate(-box.X1) + StringPool.GetString236() + FormatCoordinate(-box.Y1) + StringPool.GetString757()));
            PdfDictionary pop = page.Contents.AppendContent();
            pop.CreateStream(Encoding.ASCII.GetBytes(StringPool.GetString758()));
            var clamped = new PdfRectangle(new XPoint(0, 0), new XPoint(box.Width, box.Height));
            page.MediaBox = clamped;
            if (page.Elements.ContainsKey(StringPool.GetString759())) page.CropBox = clamped;
        }
        static void DrawStamp(PdfPage page, string text)
        {
            double pw = page.MediaBox.Width; double ph = page.MediaBox.Height;
            // Normalises Rotate into 0 to 359, so -90 becomes 270.
            int rot = ((page.Rotate % 360) + 360) % 360;
            // The existing content is wrapped between a prepended and an appended stream before
            // the graphics append their own drawing.
            PdfDictionary d0 = page.Contents.PrependContent();
            d0.CreateStream(Encoding.ASCII.GetBytes(StringPool.GetString760()));
            PdfDictionary d1 = page.Contents.AppendContent();
            d1.CreateStream(Encoding.ASCII.GetBytes(StringPool.GetString761()));
            using (XGraphics gfx = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append))
            {
                switch (rot)
                {
                    case 90: gfx.TranslateTransform(0, ph); gfx.RotateTransform(-90); break;
                    case 180: gfx.TranslateTransform(pw, ph); gfx.RotateTransform(180); break;
                    case 270: gfx.TranslateTransform(pw, 0); gfx.RotateTransform(90); break;
                }
                var font = new XFont(StringPool.GetString762(), 11, XFontStyleEx.Regular);
                XSize size = gfx.MeasureString(text, font);
                // Example: text measuring 60 by 12 gives a bordered box at (8,8) of size 68 by 20,
                // with the text inset by 4 on each side.
                var rect = new XRect(8, 8, size.Width + 8, size.Height + 8);
                gfx.DrawRectangle(new XPen(XColors.Black, 1.2), XBrushes.White, rect);
                gfx.DrawString(text, font, XBrushes.Black,
                               new XRect(rect.X + 4, rect.Y + 4, size.Width, size.Height), XStringFormats.TopLeft);
            }
        }
        /// <summary>
        /// The invariant culture keeps a point as the decimal separator whatever the machine's
        /// locale.
        /// </summary>
        internal static string FormatCoordinate(double v) { return v.ToString(StringPool.GetString636(), CultureInfo.InvariantCulture); }
    }
    internal sealed class ComAutomationSession : IDisposable
    {
        const int PdfFormatType = 17, DefaultSetting = 0, ForceDisable = 3;
        object app;
        /// <summary>
        /// The first call creates the application from its ProgID and sets three properties, and
        /// later calls reuse it. Each export opens the file, exports it with 17, the value
        /// PdfFormatType also holds, and then closes and releases the workbook, even when the
        /// export fails.
        /// </summary>
        public void ExportToPdf(string path, string pdfPath)
        {
            if (app == null)
            {
                Type t = Type.GetTypeFromProgID(StringPool.GetString763()) ?? throw new InvalidOperationException(StringPool.GetString764());
                app = Activator.CreateInstance(t);
                Set(app, StringPool.GetString765(), false); Set(app, StringPool.GetString766(), 0); Set(app, StringPool.GetString767(), 3);
            }
            object wb = Get(app, StringPool.GetString670()), ws = null;
            try
            {
                ws = Call(wb, StringPool.GetString768(), path, false, true, false);
                Call(ws, StringPool.GetString769(), pdfPath, 17);
            }
            finally
            {
                // Close failures are ignored so the reference is still released and any export
                // exception still propagates.
                if (ws != null) { try { Call(ws, StringPool.GetString770(), 0); } catch (Exception) {} System.Runtime.InteropServices.Marshal.FinalReleaseComObject(ws); }
                System.Runtime.InteropServices.Marshal.ReleaseComObject(wb);
            }
        }
        static object Get(object o, string n) { return o.GetType().InvokeMember(n, BindingFlags.GetProperty, null, o, null); }
        static void Set(object o, string n, object v) { o.GetType().InvokeMember(n, BindingFlags.SetProperty, null, o, new object[] { v }); }
        /// <summary>
        /// Late-bound calls are made through reflection. A failure inside the COM call is rethrown
        /// as InvalidOperationException with a fixed prefix and the inner message.
        /// </summary>
        static object Call(object o, string n, params object[] p)
        {
            try { return o.GetType().InvokeMember(n, BindingFlags.InvokeMethod, null, o, p); }
            catch (TargetInvocationException ex) when (ex.InnerException != null) {
                throw new InvalidOperationException(StringPool.GetString772() + ex.InnerException.Message, ex.InnerException); }
        }
        /// <summary>
        /// Quit failures are ignored. Setting app to null makes a second Dispose do nothing, and a
        /// later ExportToPdf starts a new instance.
        /// </summary>
        public void Dispose()
        {
            if (app == null) return;
            try { Call(app, StringPool.GetString771(), 0); } catch (Exception) {}
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(app); app = null;
        }
    }
}
