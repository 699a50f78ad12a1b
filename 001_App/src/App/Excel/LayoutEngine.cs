/*
 * Wraps text into table cells of document XML by measuring it with GDI+ in the paragraph's own
 * font. The first wrapped line stays in the original paragraph, and each further line goes into a
 * copy of its row inserted below. Widths come from the table grid minus cell margins, and measured
 * point widths are multiplied by 20 before being compared with them. Each filled paragraph is
 * rewritten as a single run and gets the same layout marker annotation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using App.Text;

namespace App.Excel
{
    internal static class LayoutEngine
    {
        /// <summary>
        /// Used for each side whose margin element is missing, so a table with no margins loses 216
        /// from every width.
        /// </summary>
        private const int DefaultCellMargin = 108;
        /// <summary>
        /// Wrapping aims at 94% of the available width; a 2784-wide cell wraps at 2616.96.
        /// </summary>
        private const double WrapFactor = 0.94;

        /// <summary>
        /// Lays out each paragraph whose own text is one whole placeholder: the value is split into
        /// lines and wrapped into the paragraph's cell, with overflow rows below, and the key is the
        /// marker. A key with no value is recorded once and its paragraph is left unchanged.
        /// Example: "{Works}" whose height key holds 80 in the field map is scaled to 80% first.
        /// </summary>
        internal static void Apply(XDocument doc, IReadOnlyDictionary<string, string> data, List<string> missing)
        {
            using (TextMeasurer measurer = new TextMeasurer())
            {
                // ToList takes a snapshot, because filling adds rows and their paragraphs.
                foreach (XElement paragraph in doc.Descendants(Ns + StringPool.GetString208()).ToList())
                {
                    Match match = MarkerPattern.Match(string.Concat(GetOwnedTexts(paragraph).Select(text => text.Value)).Trim());
                    if (!match.Success)
                    {
                        continue;
                    }
                    string key = match.Groups[1].Value.Trim();
                    string value;
                    if (!data.TryGetValue(key, out value))
                    {
                        if (!missing.Contains(key))
                        {
                            missing.Add(key);
                        }
                        continue;
                    }
                    // The width percent stored under the key's height key is applied before the
                    // wrapping, so the scaled text is what gets measured.
                    string width;
                    int percent;
                    if (data.TryGetValue(Citations.Worksheet.ToHeightKey(key), out width) && int.TryParse(width, NumberStyles.Integer, CultureInfo.InvariantCulture, out percent))
                    {
                        ApplyWidth(paragraph, percent);
                    }
                    FillWrapped(paragraph, SplitLines(value), measurer, key);
                }
            }
        }

        /// <summary>
        /// The caller owns and disposes the measurer. With no enclosing cell, the lines are joined
        /// into the paragraph unwrapped.
        /// </summary>
        private static void FillWrapped(XElement paragraph, List<string> lines, TextMeasurer measurer, string marker)
        {
            LayoutAnnotation.AttachLayoutMarker(paragraph, marker);
            XElement cell = paragraph.Ancestors(Ns + StringPool.ge()).FirstOrDefault();
            if (cell == null)
            {
                SetParagraphText(paragraph, string.Join(StringPool.GetString218(), lines));
                return;
            }
            XElement row = cell.Parent;
            XElement table = row.Parent;
            XElement grid = table.Element(Ns + StringPool.gF());
            List<int> columnWidths = grid?.Elements(Ns + StringPool.gf())
                .Select(column => ParseInt(column.Attribute(Ns + StringPool.GetString171())))
                .ToList() ?? new List<int>();
            (int start, int span) = GetCellSpan(row, cell);
            int margins = GetCellMargins(table);
            // Example: grid 2000, 3000, 4000, a cell starting at column 1 with span 1, and default
            // margins of 216 give cellWidth 2784 and tableWidth 8784. Without a grid, both widths
            // are 0 or less, so every line passes through unwrapped.
            int cellWidth = columnWidths.Count == 0 ? 0 : columnWidths.Skip(start).Take(span).Sum() - margins;
            int tableWidth = columnWidths.Sum() - margins;
            // Made from the original row before any of its settings is removed below. An overflow
            // row that keeps several cells keeps the text's cell at its own width, so the later
            // lines are sized for that cell; a lone cell spans the table.
            XElement overflowRow = CloneRowForOverflow(row, cell, columnWidths);
            int overflowWidth = overflowRow.Elements(Ns + StringPool.ge()).Count() > 1 ? cellWidth : tableWidth;
            RunFormat format = GetRunFormat(paragraph);
            List<string> wrapped = new List<string>();
            foreach (string line in lines)
            {
                // Only the first wrapped line is fitted to the cell. Once the list holds anything,
                // every later line is sized for an overflow row, even after an empty first input
                // line.
                wrapped.AddRange(measurer.WrapText(line, format, wrapped.Count == 0 ? cellWidth : overflowWidth, overflowWidth));
            }
            if (wrapped.Count == 0)
            {
                wrapped.Add(StringPool.GetString18());
            }
            SetParagraphText(paragraph, wrapped[0]);
            XElement previousRow = row;
            XElement previousParagraph = paragraph;
            foreach (string text in wrapped.Skip(1))
            {
                // Each overflow row is a copy of the original row's overflow form, inserted after
                // the last one, so the lines stay in order.
                XElement newRow = new XElement(overflowRow);
                XElement newParagraph = newRow.Descendants(Ns + StringPool.GetString208()).First();
                SetParagraphText(newParagraph, text);
                LayoutAnnotation.AttachLayoutMarker(newParagraph, marker);
                previousRow.AddAfterSelf(newRow);
                previousRow = newRow;
                // Drops the gg child of gG from every paragraph but the last in the chain, so only
                // the final row's paragraph keeps it.
                previousParagraph.Element(Ns + StringPool.gG())?.Element(Ns + StringPool.gg())?.Remove();
                previousParagraph = newParagraph;
            }
        }

        /// <summary>
        /// When the text is in the first of several cells, the copy keeps every cell but strips the
        /// others' content and gh setting. Otherwise, the copy keeps only the text's cell and makes
        /// it span the whole grid.
        /// </summary>
        private static XElement CloneRowForOverflow(XElement row, XElement cell, List<int> columnWidths)
        {
            int index = row.Elements(Ns + StringPool.ge()).ToList().IndexOf(cell);
            XElement copy = new XElement(row);
            List<XElement> cells = copy.Elements(Ns + StringPool.ge()).ToList();
            if (index == 0 && cells.Count > 1)
            {
                foreach (XElement other in cells.Skip(1))
                {
                    other.Element(Ns + StringPool.gH())?.Element(Ns + StringPool.gh())?.Remove();
                    foreach (XElement otherParagraph in other.Elements(Ns + StringPool.GetString208()))
                    {
                        otherParagraph.Elements().Where(child => child.Name != Ns + StringPool.gG()).Remove();
                    }
                }
                // Keeps only the first paragraph, because FillWrapped writes into the first
                // paragraph it finds. ToList allows removing while iterating.
                foreach (XElement extra in cells[0].Elements(Ns + StringPool.GetString208()).Skip(1).ToList())
                {
                    extra.Remove();
                }
                return copy;
            }
            // Also reached when the row has a single cell, which is then widened the same way.
            for (int i = 0; i < cells.Count; i++)
            {
                if (i != index)
                {
                    cells[i].Remove();
                }
            }
            XElement kept = cells[index];
            XElement cellProperties = kept.Element(Ns + StringPool.gH()) ?? new XElement(Ns + StringPool.gH());
            if (cellProperties.Parent == null)
            {
                kept.AddFirst(cellProperties);
            }
            // Clears gI, which GetCellSpan reads as the span count, together with gi and gJ,
            // before the span is set again below.
            cellProperties.Elements(Ns + StringPool.gI()).Remove();
            cellProperties.Elements(Ns + StringPool.gi()).Remove();
            cellProperties.Elements(Ns + StringPool.gJ()).Remove();
            XElement width = cellProperties.Element(Ns + StringPool.gj());
            if (width == null)
            {
                width = new XElement(Ns + StringPool.gj());
                cellProperties.AddFirst(width);
            }
            // Width is the sum of all grid columns, and gI spans all of them: grid 2000, 3000,
            // 4000 gives width 9000 and span 3.
            width.SetAttributeValue(Ns + StringPool.GetString171(), columnWidths.Sum().ToString(CultureInfo.InvariantCulture));
            width.SetAttributeValue(Ns + StringPool.gK(), StringPool.gk());
            if (columnWidths.Count > 1)
            {
                width.AddAfterSelf(new XElement(Ns + StringPool.gI(), new XAttribute(Ns + StringPool.GetString181(), columnWidths.Count)));
            }
            foreach (XElement extra in kept.Elements(Ns + StringPool.GetString208()).Skip(1).ToList())
            {
                extra.Remove();
            }
            return copy;
        }

        /// <summary>
        /// Ancestors lists the nearest paragraph first, so text in paragraphs nested deeper is left
        /// out.
        /// </summary>
        private static IEnumerable<XElement> GetOwnedTexts(XElement paragraph)
        {
            return paragraph.Descendants(Ns + StringPool.GetString169())
                .Where(text => text.Ancestors(Ns + StringPool.GetString208()).First() == paragraph);
        }

        /// <summary>
        /// Keeps only gG and adds one run holding value. The run copies the first run properties
        /// found, or else those under gG, so formatting from later runs is lost.
        /// </summary>
        private static void SetParagraphText(XElement paragraph, string value)
        {
            XElement runProperties = paragraph.Descendants(Ns + StringPool.gL())
                .Select(run => run.Element(Ns + StringPool.GetString179()))
                .FirstOrDefault(properties => properties != null)
                ?? paragraph.Element(Ns + StringPool.gG())?.Element(Ns + StringPool.GetString179());
            foreach (XElement child in paragraph.Elements().Where(child => child.Name != Ns + StringPool.gG()).ToList())
            {
                child.Remove();
            }
            XElement text = new XElement(Ns + StringPool.GetString169(), value);
            text.SetAttributeValue(XmlNs + StringPool.gl(), StringPool.gM());
            paragraph.Add(new XElement(Ns + StringPool.gL(), runProperties == null ? null : new XElement(runProperties), text));
        }

        /// <summary>
        /// Sums spans of the cells before the given one; a span is 1 when gI is missing or
        /// unparseable. Example: spans 2, 1, 3 give the third cell start 3 and span 3. A cell not
        /// found gets (0, 1).
        /// </summary>
        private static (int Start, int Span) GetCellSpan(XElement row, XElement cell)
        {
            int start = 0;
            foreach (XElement current in row.Elements(Ns + StringPool.ge()))
            {
                int parsed;
                int span = int.TryParse(current.Element(Ns + StringPool.gH())?.Element(Ns + StringPool.gI())?.Attribute(Ns + StringPool.GetString181())?.Value, out parsed) ? parsed : 1;
                if (current == cell)
                {
                    return (start, span);
                }
                start += span;
            }
            return (0, 1);
        }

        /// <summary>
        /// For each side, the first present element of its two accepted names wins, even if it
        /// parses to 0. A side with neither name counts 108.
        /// </summary>
        private static int GetCellMargins(XElement table)
        {
            XElement margins = table.Element(Ns + StringPool.gm())?.Element(Ns + StringPool.gN());

            int ReadMargin(string[] names)
            {
                foreach (string name in names)
                {
                    XElement side = margins?.Element(Ns + name);
                    if (side != null)
                    {
                        return ParseInt(side.Attribute(Ns + StringPool.GetString171()));
                    }
                }
                return DefaultCellMargin;
            }

            return ReadMargin(new[] { StringPool.gn(), StringPool.gO() }) + ReadMargin(new[] { StringPool.go(), StringPool.gP() });
        }

        /// <summary>
        /// Null attributes and non-integers both give 0.
        /// </summary>
        private static int ParseInt(XAttribute attribute)
        {
            int value;
            if (!int.TryParse(attribute?.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                return 0;
            }
            return value;
        }

        /// <summary>
        /// Reads the same run properties SetParagraphText copies, so measuring matches the
        /// rewritten text.
        /// </summary>
        private static RunFormat GetRunFormat(XElement paragraph)
        {
            XElement runProperties = paragraph.Descendants(Ns + StringPool.gL())
                .Select(run => run.Element(Ns + StringPool.GetString179()))
                .FirstOrDefault(properties => properties != null)
                ?? paragraph.Element(Ns + StringPool.gG())?.Element(Ns + StringPool.GetString179());
            string fontName = runProperties?.Element(Ns + StringPool.GetString707())?.Attribute(Ns + StringPool.GetString708())?.Value
                ?? StringPool.GetString709();
            int halfPoints;
            // Size is in half points: 24 gives 12f. A missing or unparseable size gives 11f.
            float fontSize = int.TryParse(runProperties?.Element(Ns + StringPool.GetString180())?.Attribute(Ns + StringPool.GetString181())?.Value, out halfPoints) ? halfPoints / 2f : 11f;
            FontStyle style = FontStyle.Regular;
            if (IsOn(runProperties?.Element(Ns + StringPool.GetString710())))
            {
                style |= FontStyle.Bold;
            }
            if (IsOn(runProperties?.Element(Ns + StringPool.GetString711())))
            {
                style |= FontStyle.Italic;
            }
            return new RunFormat(fontName, fontSize, style, GetPercentScale(runProperties), GetOffset(runProperties));
        }

        /// <summary>
        /// Sets the scale GetPercentScale reads on every direct child run, creating run properties
        /// as the first child where they are missing, and on the run properties under gG. Runs
        /// nested deeper are untouched.
        /// </summary>
        internal static void ApplyWidth(XElement paragraph, int percent)
        {
            List<XElement> targets = paragraph.Elements(Ns + StringPool.gL())
                .Select(run => run.Element(Ns + StringPool.GetString179()) ?? PrependChild(run, new XElement(Ns + StringPool.GetString179())))
                .ToList();
            XElement paragraphRunProperties = paragraph.Element(Ns + StringPool.gG())?.Element(Ns + StringPool.GetString179());
            if (paragraphRunProperties != null)
            {
                targets.Add(paragraphRunProperties);
            }
            foreach (XElement properties in targets)
            {
                // Removes the old setting first, so at 100 the element is simply absent, which
                // GetPercentScale also reads as 1.
                properties.Element(Ns + StringPool.GetString171())?.Remove();
                if (percent != 100)
                {
                    XElement scale = new XElement(Ns + StringPool.GetString171(), new XAttribute(Ns + StringPool.GetString181(), percent.ToString(CultureInfo.InvariantCulture)));
                    // The new element goes before the first child named in FollowingRunProperties,
                    // keeping it ahead of those names.
                    XElement following = properties.Elements().FirstOrDefault(child => FollowingRunProperties.Contains(child.Name.LocalName));
                    if (following == null)
                    {
                        properties.Add(scale);
                    }
                    else
                    {
                        following.AddBeforeSelf(scale);
                    }
                }
            }
        }

        private static XElement PrependChild(XElement parent, XElement child)
        {
            parent.AddFirst(child);
            return child;
        }

        /// <summary>
        /// Missing, unparseable, zero or negative values give 1; 150 gives 1.5.
        /// </summary>
        internal static float GetPercentScale(XElement runProperties)
        {
            int value;
            if (!int.TryParse(runProperties?.Element(Ns + StringPool.GetString171())?.Attribute(Ns + StringPool.GetString181())?.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) || value <= 0)
            {
                return 1f;
            }
            return value / 100f;
        }

        /// <summary>
        /// Returns the raw integer, which Measure adds once per character without the factor of 20.
        /// </summary>
        internal static float GetOffset(XElement runProperties)
        {
            int value;
            if (!int.TryParse(runProperties?.Element(Ns + StringPool.GetString174())?.Attribute(Ns + StringPool.GetString181())?.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                return 0f;
            }
            return value;
        }

        /// <summary>
        /// A toggle with no value attribute counts as on. It is off only when it is absent or its
        /// value equals GetString220 or GetString712.
        /// </summary>
        private static bool IsOn(XElement toggle)
        {
            bool on = toggle != null;
            if (on)
            {
                string value = toggle.Attribute(Ns + StringPool.GetString181())?.Value;
                on = !(value == StringPool.GetString220() || value == StringPool.GetString712());
            }
            return on;
        }

        private static readonly XNamespace Ns = StringPool.GetString167();
        private static readonly XNamespace XmlNs = StringPool.GetString713();
        private static readonly Regex MarkerPattern = new Regex(StringPool.GetString714());
        private static readonly string[] FollowingRunProperties = new string[]
        {
            StringPool.GetString715(), StringPool.GetString716(), StringPool.GetString180(), StringPool.GetString717(),
            StringPool.GetString718(), StringPool.GetString719(), StringPool.GetString720(), StringPool.GetString721(),
            StringPool.GetString722(), StringPool.GetString723(), StringPool.GetString724(), StringPool.GetString725(),
            StringPool.GetString726(), StringPool.GetString727(), StringPool.GetString728(), StringPool.GetString729(),
            StringPool.GetString730(), StringPool.GetString731()
        };

        /// <summary>
        /// Each line is trimmed, and empty entries are kept, so blank lines still become lines.
        /// </summary>
        internal static List<string> SplitLines(string text)
        {
            return text.Replace(StringPool.GetString146(), StringPool.GetString218())
                .Split('\n')
                .Select(line => line.Trim())
                .ToList();
        }

        private sealed class RunFormat
        {
            private readonly string fontName;
            private readonly float fontSize;
            private readonly FontStyle style;
            private readonly float scale;
            private readonly float offset;

            public RunFormat(string fontName, float fontSize, FontStyle style, float scale, float offset)
            {
                this.fontName = fontName;
                this.fontSize = fontSize;
                this.style = style;
                this.scale = scale;
                this.offset = offset;
            }

            public string GetFontName() { return fontName; }
            public float GetFontSize() { return fontSize; }
            public FontStyle GetStyle() { return style; }
            public float GetScale() { return scale; }
            public float GetOffset() { return offset; }

            /// <summary>
            /// Serves as the font cache key. Scale and offset are left out because they are applied
            /// after measuring, not to the Font.
            /// </summary>
            public string Describe()
            {
                return string.Format(StringPool.GetString926(), GetFontName(), GetFontSize(), GetStyle());
            }
        }

        /// <summary>
        /// Measures in points on a 1x1 bitmap and caches one Font per description until it is
        /// disposed.
        /// </summary>
        private sealed class TextMeasurer : IDisposable
        {
            private readonly Graphics graphics;
            private readonly Bitmap bitmap = new Bitmap(1, 1);
            private readonly Dictionary<string, Font> fonts = new Dictionary<string, Font>();

            public TextMeasurer()
            {
                graphics = Graphics.FromImage(bitmap);
                graphics.PageUnit = GraphicsUnit.Point;
            }

            private double Measure(string text, RunFormat format)
            {
                Font font;
                if (!fonts.TryGetValue(format.Describe(), out font))
                {
                    fonts[format.Describe()] = font = new Font(format.GetFontName(), format.GetFontSize(), format.GetStyle(), GraphicsUnit.Point);
                }
                // GenericTypographic with an unbounded width gives the bare single-line width.
                // Example: 100 points at scale 0.8 and offset 0 gives 1600.
                return graphics.MeasureString(text, font, int.MaxValue, StringFormat.GenericTypographic).Width * 20f * format.GetScale() + format.GetOffset() * text.Length;
            }

            /// <summary>
            /// Greedy wrap: the first line must fit firstWidth and later lines width, both times
            /// WrapFactor. Empty parts are skipped, so runs of spaces collapse. A non-positive
            /// firstWidth or empty text comes back unchanged.
            /// </summary>
            public List<string> WrapText(string text, RunFormat format, int firstWidth, int width)
            {
                List<string> lines = new List<string>();
                if (firstWidth <= 0 || text.Length == 0)
                {
                    lines.Add(text);
                    return lines;
                }
                double limit = firstWidth * WrapFactor;
                string current = StringPool.GetString18();
                foreach (string word in text.Split(' ').Where(part => part.Length > 0))
                {
                    string candidate = current.Length == 0 ? word : current + StringPool.GetString236() + word;
                    if (Measure(candidate, format) <= limit)
                    {
                        current = candidate;
                    }
                    else
                    {
                        // A word that does not fit ends the line, and the limit becomes width:
                        // 2784 then 8784 give 2616.96, then 8256.96.
                        if (current.Length > 0)
                        {
                            lines.Add(current);
                            limit = width * WrapFactor;
                            current = StringPool.GetString18();
                        }
                        string piece = StringPool.GetString18();
                        // Splits the word character by character; a word that fits the new limit
                        // stays whole. A non-empty piece is required, so every line gets at least
                        // one character.
                        foreach (char character in word)
                        {
                            if (piece.Length > 0 && Measure(piece + character.ToString(), format) > limit)
                            {
                                lines.Add(piece);
                                limit = width * WrapFactor;
                                piece = StringPool.GetString18();
                            }
                            piece += character.ToString();
                        }
                        // Leaves the word's remainder open, so the next words can join its line.
                        current = piece;
                    }
                }
                // Text made only of spaces still yields one line.
                if (current.Length > 0 || lines.Count == 0)
                {
                    lines.Add(current);
                }
                return lines;
            }

            public void Dispose()
            {
                foreach (Font font in fonts.Values)
                {
                    font.Dispose();
                }
                graphics.Dispose();
                bitmap.Dispose();
            }
        }
    }

    /// <summary>
    /// Holds a marker as an in-memory LINQ to XML annotation on an element.
    /// </summary>
    internal sealed class LayoutAnnotation
    {
        private readonly string text;

        private LayoutAnnotation(string text)
        {
            this.text = text;
        }

        public string GetText()
        {
            return text;
        }

        /// <summary>
        /// The first marker attached wins; later calls leave it unchanged.
        /// </summary>
        public static void AttachLayoutMarker(XElement element, string marker)
        {
            if (element.Annotation<LayoutAnnotation>() == null)
            {
                element.AddAnnotation(new LayoutAnnotation(marker));
            }
        }

        public static string ReadLayoutMarker(XElement element)
        {
            return element.Annotation<LayoutAnnotation>()?.GetText();
        }
    }
}
