/*
 * Stand-in for Excel's drawing objects (Microsoft.Office.Interop.Excel: Shapes, Shape, TextFrame,
 * TextFrame2, Characters, FillFormat). ClosedXML keeps no shapes, so they live in memory with the
 * sheet: name, text, OnAction macro, position and size in points. TopLeftCell is worked out from
 * the column widths and row heights. A comment's shape is one of these too, with the comment's
 * text. Shapes are not saved with the workbook.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;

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
        public Range TopLeftCell
        {
            get
            {
                int column = 1, row = 1;
                for (double x = 0; column < Area.MaxColumns && (x += CellPoints(column, true)) <= Left;) column++;
                for (double y = 0; row < Area.MaxRows && (y += CellPoints(row, false)) <= Top;) row++;
                return new Range(sheet, new[] { new Area(row, column, row, column) });
            }
        }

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
}
