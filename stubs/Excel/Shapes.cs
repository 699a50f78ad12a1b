/*
 * Stand-in for Excel's drawing objects (Microsoft.Office.Interop.Excel: Shapes, Shape, TextFrame,
 * TextFrame2, Characters, FillFormat). ClosedXML keeps no shapes, so they live in memory with the
 * sheet: name, text, OnAction macro, position and size in points. TopLeftCell is worked out from
 * the column widths and row heights. A comment's shape is one of these too, with the comment's
 * text. A sheet's text boxes are read from the file's drawing part when a workbook is opened and
 * written back when it is saved (Open XML SDK), a copied range takes the shapes that lie in it, and
 * inserted or deleted rows move the shapes below them (deleted rows take their own).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Microsoft.Office.Core;
using A = DocumentFormat.OpenXml.Drawing;
using S = DocumentFormat.OpenXml.Spreadsheet;
using Xdr = DocumentFormat.OpenXml.Drawing.Spreadsheet;

namespace Microsoft.Office.Interop.Excel
{
    public class Shapes : IEnumerable
    {
        private readonly Worksheet sheet;
        internal readonly List<Shape> List = new List<Shape>();
        internal Shapes(Worksheet sheet) { this.sheet = sheet; }

        public int Count => List.Count;
        public IEnumerator GetEnumerator() => List.ToList().GetEnumerator();

        public Shape Item(object Index) => (Index is string name ? List.FirstOrDefault(s => s.Name == name)
            : List.ElementAtOrDefault(Convert.ToInt32(Index) - 1)) ?? throw Com.Error("The item with the specified name wasn't found.");

        public Shape AddTextbox(MsoTextOrientation Orientation, float Left, float Top, float Width, float Height)
        {
            var shape = new Shape(sheet, "TextBox " + (List.Count + 1), null) { Left = Left, Top = Top, Width = Width, Height = Height };
            List.Add(shape);
            return shape;
        }

        /// <summary>Moves the shapes from top on by points, as Excel moves them with inserted rows (points above 0) or deleted ones (below 0), whose shapes go with them.</summary>
        internal void ShiftRows(double top, double points)
        {
            List.RemoveAll(s => s.Top >= top && s.Top + s.Height <= top - points);
            foreach (var shape in List.Where(s => s.Top >= top)) shape.Top += (float)points;
        }

        /// <summary>Copies the shapes that lie in area, with their text and macro, to the same place from the target sheet's cell (row, column).</summary>
        internal void CopyTo(Area area, Worksheet target, int row, int column)
        {
            float dx = (float)((double)target.Cells[row, column].Left - (double)sheet.Cells[area.R1, area.C1].Left);
            float dy = (float)((double)target.Cells[row, column].Top - (double)sheet.Cells[area.R1, area.C1].Top);
            foreach (var shape in List.Where(s => s.LiesIn(area)).ToList())
                target.Shapes.List.Add(new Shape(target, shape.Name, null)
                    { OnAction = shape.OnAction, Left = shape.Left + dx, Top = shape.Top + dy, Width = shape.Width, Height = shape.Height, Text = shape.Text });
        }
    }

    public class Shape
    {
        private readonly Worksheet sheet;
        private readonly Comment comment;
        private string text = "";
        internal readonly CellFont Font = new CellFont(null);
        internal bool AutoSize;

        internal Shape(Worksheet sheet, string name, Comment comment)
        {
            this.sheet = sheet;
            this.comment = comment;
            Name = name;
            TextFrame = new TextFrame(this);
            TextFrame2 = new TextFrame2();
            Fill = new FillFormat();
        }

        public object Parent => sheet;
        public string Name { get; set; }
        /// <summary>The macro the shape runs when clicked; the host runs it with Application.Caller set to the shape's name.</summary>
        public string OnAction { get; set; } = "";
        public float Left { get; set; }
        public float Top { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public TextFrame TextFrame { get; }
        public TextFrame2 TextFrame2 { get; }
        public FillFormat Fill { get; }

        internal string Text
        {
            get => comment != null ? comment.Text() : text;
            set
            {
                if (comment != null) comment.Text(value);
                else text = value ?? "";
                if (AutoSize) FitText();
            }
        }

        /// <summary>The cell under the shape's top-left corner.</summary>
        public Range TopLeftCell => CellAt(Left, Top);

        /// <summary>The cell under a point given in points from the sheet's top-left corner.</summary>
        internal Range CellAt(double left, double top)
        {
            int column = 1, row = 1;
            for (double x = 0; column < Area.MaxColumns && (x += CellPoints(column, true)) <= left;) column++;
            for (double y = 0; row < Area.MaxRows && (y += CellPoints(row, false)) <= top;) row++;
            return new Range(sheet, new[] { new Area(row, column, row, column) });
        }

        /// <summary>True when both corners of the shape lie in the area's cells.</summary>
        internal bool LiesIn(Area area) => new[] { CellAt(Left, Top), CellAt(Left + Width, Top + Height) }.All(c => area.Contains(c.Row, c.Column));

        private double CellPoints(int index, bool column)
        {
            var cell = new Range(sheet, new[] { new Area(column ? 1 : index, column ? index : 1, column ? 1 : index, column ? index : 1) });
            return Convert.ToDouble(column ? cell.Width : cell.Height);
        }

        /// <summary>Sizes the shape to its text, about half the font size per character.</summary>
        internal void FitText()
        {
            double size = Convert.ToDouble(Font.Size ?? 11.0);
            var lines = Text.Split('\n');
            Width = (float)(lines.Max(l => l.Length) * size * 0.55 + 10);
            Height = (float)(lines.Length * size * 1.2 + 8);
        }

        public void Delete()
        {
            if (comment != null) comment.Delete();
            else sheet.Shapes.List.Remove(this);
        }

        public void Select(object Replace = null) => sheet.Selection = this;
    }

    public class TextFrame
    {
        private readonly Shape shape;
        internal TextFrame(Shape shape) { this.shape = shape; }
        public Characters Characters(object Start = null, object Length = null) => new Characters(shape);

        public bool AutoSize
        {
            get => shape.AutoSize;
            set
            {
                shape.AutoSize = value;
                if (value) shape.FitText();
            }
        }
    }

    public class Characters
    {
        private readonly Shape shape;
        internal Characters(Shape shape) { this.shape = shape; }
        public string Text { get => shape.Text; set => shape.Text = value; }
        public CellFont Font => shape.Font;
    }

    public class TextFrame2
    {
        public MsoTriState WordWrap { get; set; } = MsoTriState.msoTrue;
        public MsoAutoSize AutoSize { get; set; } = MsoAutoSize.msoAutoSizeNone;
    }

    public class FillFormat
    {
        /// <summary>The picture file last given to UserPicture.</summary>
        public string PictureFile { get; private set; }
        public void UserPicture(string PictureFile) => this.PictureFile = PictureFile;
    }

    /// <summary>
    /// The text boxes of a file's drawing parts: a two-cell anchor each, holding a shape with its
    /// name, macro and text (a paragraph a line). The anchor's cell markers and offsets go to and
    /// from points through the sheet's column widths and row heights.
    /// </summary>
    internal static class Drawings
    {
        private const double EmuPerPoint = 12700;

        internal static void Read(Workbook book, string path)
        {
            using (var file = SpreadsheetDocument.Open(path, false))
                foreach (var (sheet, part) in Parts(book, file))
                    foreach (var anchor in part.DrawingsPart?.WorksheetDrawing.Elements<Xdr.TwoCellAnchor>() ?? Enumerable.Empty<Xdr.TwoCellAnchor>())
                    {
                        if (!(anchor.GetFirstChild<Xdr.Shape>() is Xdr.Shape sp)) continue;
                        var (left, top) = Point(sheet, anchor.FromMarker);
                        var (right, bottom) = Point(sheet, anchor.ToMarker);
                        sheet.Shapes.List.Add(new Shape(sheet, sp.NonVisualShapeProperties.NonVisualDrawingProperties.Name, null)
                        {
                            OnAction = sp.Macro?.Value ?? "", Left = left, Top = top, Width = right - left, Height = bottom - top,
                            Text = string.Join("\n", sp.TextBody?.Elements<A.Paragraph>().Select(p => p.InnerText) ?? Enumerable.Empty<string>()),
                        });
                    }
        }

        /// <summary>Replaces the shapes of each sheet's drawing part in the saved file with the sheet's shapes.</summary>
        internal static void Write(Workbook book, string path)
        {
            using (var file = SpreadsheetDocument.Open(path, true))
                foreach (var (sheet, part) in Parts(book, file))
                {
                    var drawing = part.DrawingsPart?.WorksheetDrawing;
                    drawing?.Elements<Xdr.TwoCellAnchor>().Where(a => a.GetFirstChild<Xdr.Shape>() != null).ToList().ForEach(a => a.Remove());
                    if (sheet.Shapes.Count == 0) continue;
                    if (drawing == null)
                    {
                        var drawings = part.AddNewPart<DrawingsPart>();
                        drawings.WorksheetDrawing = drawing = new Xdr.WorksheetDrawing();
                        part.Worksheet.AddChild(new S.Drawing { Id = part.GetIdOfPart(drawings) });
                    }
                    uint id = drawing.Descendants<Xdr.NonVisualDrawingProperties>().Select(p => p.Id.Value).DefaultIfEmpty(1u).Max();
                    foreach (var shape in sheet.Shapes.List)
                        drawing.Append(new Xdr.TwoCellAnchor(
                            Marker(new Xdr.FromMarker(), shape, shape.Left, shape.Top),
                            Marker(new Xdr.ToMarker(), shape, shape.Left + shape.Width, shape.Top + shape.Height),
                            new Xdr.Shape(
                                new Xdr.NonVisualShapeProperties(
                                    new Xdr.NonVisualDrawingProperties { Id = ++id, Name = shape.Name },
                                    new Xdr.NonVisualShapeDrawingProperties { TextBox = true }),
                                new Xdr.ShapeProperties(new A.PresetGeometry(new A.AdjustValueList()) { Preset = A.ShapeTypeValues.Rectangle }),
                                new Xdr.TextBody(new OpenXmlElement[] { new A.BodyProperties() }
                                    .Concat(shape.Text.Split('\n').Select(line => new A.Paragraph(new A.Run(new A.Text(line))))))) { Macro = shape.OnAction },
                            new Xdr.ClientData()));
                }
        }

        private static IEnumerable<(Worksheet, WorksheetPart)> Parts(Workbook book, SpreadsheetDocument file) =>
            file.WorkbookPart.Workbook.Sheets.Elements<S.Sheet>()
                .Select(s => (book.Worksheets[s.Name.Value], file.WorkbookPart.GetPartById(s.Id) as WorksheetPart))
                .Where(p => p.Item2 != null).ToList();

        private static (float, float) Point(Worksheet sheet, Xdr.MarkerType marker)
        {
            var cell = sheet.Cells[int.Parse(marker.RowId.Text) + 1, int.Parse(marker.ColumnId.Text) + 1];
            return ((float)((double)cell.Left + long.Parse(marker.ColumnOffset.Text) / EmuPerPoint),
                (float)((double)cell.Top + long.Parse(marker.RowOffset.Text) / EmuPerPoint));
        }

        private static T Marker<T>(T marker, Shape shape, double left, double top) where T : Xdr.MarkerType
        {
            var cell = shape.CellAt(left, top);
            marker.Append(new Xdr.ColumnId((cell.Column - 1).ToString()), new Xdr.ColumnOffset(Emu(left - (double)cell.Left)),
                new Xdr.RowId((cell.Row - 1).ToString()), new Xdr.RowOffset(Emu(top - (double)cell.Top)));
            return marker;
        }

        private static string Emu(double points) => ((long)Math.Round(points * EmuPerPoint)).ToString();
    }
}
