/*
 * Draws the add-in's icons at run time with GDI+, so they stay sharp at any size and take any
 * color: line glyphs laid out on a 24-unit grid and scaled to the requested pixel size. The
 * foreground color draws the strokes; the background color, when given, fills the inside of closed
 * shapes so that overlapping parts hide each other. Rendered bitmaps are cached, since the
 * painters ask for them on every paint. ToPicture hands an image to the ribbon as an OLE picture.
 */
namespace App.Widgets;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

internal static class IconRenderer
{
    /// <summary>
    /// Rendered bitmaps are keyed by icon, clamped size, stroke color and optional inside color.
    /// Callers get the cached instance itself, so they share it and must not dispose it. Color
    /// equality also compares how a color was made, so a named color and the same ARGB value built
    /// by number are separate entries.
    /// </summary>
    private static readonly Dictionary<(IconKind, int, Color, Color?), Image> Cache = new();

    /// <summary>
    /// The icon in the brand green with white insides, as the ribbon and the about box show it.
    /// </summary>
    public static Image RenderIcon(IconKind kind, int size)
    {
        return RenderColoredIcon(kind, size, Theme.BrandGreen, Theme.SurfaceWhite);
    }

    public static Image RenderColoredIcon(IconKind kind, int size, Color fore, Color? back)
    {
        // Bitmap rejects a zero or negative side, so such sizes become a 1-pixel icon. The clamped
        // value is also the cache key, so sizes 0 and 1 share one entry.
        size = Math.Max(1, size);
        // Dictionary is not thread-safe. The lock makes lookup, reset and insert one step, and
        // rendering also happens inside it, so two callers never draw the same key twice.
        lock (Cache)
        {
            if (Cache.TryGetValue((kind, size, fore, back), out var cached)) { return cached; }
            // Hover animations blend through many colors; the cache starts over rather than grow.
            if (Cache.Count >= 512) { Cache.Clear(); }
            // Pixels that are never drawn stay fully transparent, so glyphs without fills show
            // whatever lies behind them.
            var bitmap = new Bitmap(size, size, PixelFormat.Format32bppArgb);
            // Pen widths are in grid units and scale with the transform. At size 16 a 2-unit
            // stroke is 2 × 16 / 24 ≈ 1.33 pixels. Without a background color, fills use a
            // transparent brush and marks drawn with the inner pen come out white.
            using (var g = Graphics.FromImage(bitmap))
            using (var pen = new Pen(fore, 2f) { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round })
            using (var ink = new SolidBrush(fore))
            using (var fill = new SolidBrush(back ?? Color.Transparent))
            using (var inner = new Pen(back ?? Color.White, 2f) { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round })
            {
                Theme.ApplyQualitySettings(g);
                // Maps the 24-unit grid onto the bitmap. At size 32 the factor is 1.333, so the
                // grid centre (12, 12) lands on pixel (16, 16).
                g.ScaleTransform(size / 24f, size / 24f);
                Draw(g, kind, pen, ink, fill, inner);
            }
            // The Graphics object and tools are disposed by now, but the bitmap stays alive
            // because the cache owns it.
            Cache[(kind, size, fore, back)] = bitmap;
            return bitmap;
        }
    }

    /// <summary>
    /// The add-in's name as a wordmark whose top-left corner is at, size pixels tall, in the text
    /// color and closed by a square dot in the dot color.
    /// </summary>
    public static void DrawCaption(Graphics g, PointF at, float size, Color textColor, Color dotColor)
    {
        var name = typeof(IconRenderer).Assembly.GetName().Name;
        // The em size is in pixels, so it follows the requested height rather than the device's
        // DPI. At size 20 the text is 14 pixels.
        using var font = new Font(Theme.GetEmphasisFont(9f).FontFamily, size * 0.7f, FontStyle.Bold, GraphicsUnit.Pixel);
        using var brush = new SolidBrush(textColor);
        using var dot = new SolidBrush(dotColor);
        // Measuring and drawing both use the typographic format, which adds no padding, so the
        // measured width ends exactly where the text ends and the dot can follow it.
        var width = g.MeasureString(name, font, PointF.Empty, StringFormat.GenericTypographic).Width;
        g.DrawString(name, font, brush, at, StringFormat.GenericTypographic);
        // The square dot starts 0.06 × size after the text, sits 0.62 × size below the top and is
        // 0.14 × size on a side. At size 20 that is a 1.2 gap, a 12.4 drop and a 2.8 square.
        g.FillRectangle(dot, at.X + width + size * 0.06f, at.Y + size * 0.62f, size * 0.14f, size * 0.14f);
    }

    /// <summary>
    /// The ribbon's getImage callbacks must return an OLE picture; AxHost converts the image.
    /// </summary>
    public static object ToPicture(Image image) => PictureConverter.Convert(image);

    /// <summary>
    /// Subclasses AxHost only to reach its protected static picture conversion. The private
    /// constructor keeps anyone from making an instance.
    /// </summary>
    private sealed class PictureConverter : AxHost
    {
        private PictureConverter() : base(string.Empty) { }

        public static object Convert(Image image) => GetIPictureDispFromPicture(image);
    }

    /// <summary>
    /// Turns a flat list of x, y pairs into points. An odd count drops the last value through
    /// integer division, so five numbers give two points.
    /// </summary>
    private static PointF[] Pts(params float[] xy)
    {
        var points = new PointF[xy.Length / 2];
        for (var i = 0; i < points.Length; i++) { points[i] = new PointF(xy[2 * i], xy[2 * i + 1]); }
        return points;
    }

    /// <summary>
    /// Takes ownership of the path and disposes it. Filling before stroking puts the outline on
    /// top, and the fill hides whatever earlier calls drew beneath the shape.
    /// </summary>
    private static void Shape(Graphics g, Pen pen, Brush fill, GraphicsPath path)
    {
        using (path)
        {
            g.FillPath(fill, path);
            g.DrawPath(pen, path);
        }
    }

    private static void Box(Graphics g, Pen pen, Brush fill, float x, float y, float w, float h, float r)
    {
        Shape(g, pen, fill, Theme.CreateRoundedPath(new RectangleF(x, y, w, h), r));
    }

    private static void Polygon(Graphics g, Pen pen, Brush fill, params float[] xy)
    {
        var path = new GraphicsPath();
        path.AddPolygon(Pts(xy));
        Shape(g, pen, fill, path);
    }

    /// <summary>
    /// Takes a centre and radius with the same fill-then-stroke order. For example, centre (12, 12)
    /// with radius 9 covers the rectangle 3, 3, 18, 18.
    /// </summary>
    private static void Circle(Graphics g, Pen pen, Brush fill, float cx, float cy, float r)
    {
        g.FillEllipse(fill, cx - r, cy - r, 2 * r, 2 * r);
        g.DrawEllipse(pen, cx - r, cy - r, 2 * r, 2 * r);
    }

    /// <summary>
    /// Draws an open polyline with no fill, so it never hides anything drawn before it.
    /// </summary>
    private static void Lines(Graphics g, Pen pen, params float[] xy) => g.DrawLines(pen, Pts(xy));

    /// <summary>
    /// A three-quarter circle with an arrow head at its end: clockwise for reload, the other way
    /// for reset.
    /// </summary>
    private static void CircularArrow(Graphics g, Pen pen, bool clockwise)
    {
        // The arc's circle is centred at 12 with radius 7.5. Clockwise, it runs from 40° to 330°
        // and ends near (18.5, 8.25); the other way, it runs from 140° back to 210° and ends near
        // (5.5, 8.25). Each arrow head's corner, (19, 8.5) or (5, 8.5), sits at that end.
        g.DrawArc(pen, 4.5f, 4.5f, 15f, 15f, clockwise ? 40f : 140f, clockwise ? 290f : -290f);
        if (clockwise) { Lines(g, pen, 19f, 3.5f, 19f, 8.5f, 14f, 8.5f); }
        else { Lines(g, pen, 5f, 3.5f, 5f, 8.5f, 10f, 8.5f); }
    }

    /// <summary>
    /// Each case draws on the 24-unit grid, so shapes drawn later cover earlier ones wherever the
    /// background color fills them. A kind with no case leaves the bitmap transparent.
    /// </summary>
    private static void Draw(Graphics g, IconKind kind, Pen pen, Brush ink, Brush fill, Pen inner)
    {
        switch (kind)
        {
            case IconKind.Logo:
                // The square is solid ink and the tick uses the inner pen, so the mark shows in
                // the background color.
                using (var path = Theme.CreateRoundedPath(new RectangleF(2f, 2f, 20f, 20f), 5f)) { g.FillPath(ink, path); }
                Lines(g, inner, 7f, 12.5f, 10.5f, 16f, 17f, 8.5f);
                break;
            case IconKind.About:
                Circle(g, pen, fill, 12f, 12f, 9f);
                g.FillEllipse(ink, 10.8f, 6.3f, 2.4f, 2.4f);
                g.DrawLine(pen, 12f, 11f, 12f, 17f);
                break;
            case IconKind.Info:
                // This reverses About's colors: a solid disc carrying the dot and bar in the inner
                // color. The dot needs a brush, so one is built from the inner pen's color.
                g.FillEllipse(ink, 2f, 2f, 20f, 20f);
                using (var dot = new SolidBrush(inner.Color)) { g.FillEllipse(dot, 10.8f, 6.3f, 2.4f, 2.4f); }
                g.DrawLine(inner, 12f, 11f, 12f, 17f);
                break;
            case IconKind.Alert:
                // The triangle is filled and also stroked, so the pen's round joins soften its
                // corners.
                using (var path = new GraphicsPath())
                {
                    path.AddPolygon(Pts(12f, 2.5f, 22f, 20.5f, 2f, 20.5f));
                    g.FillPath(ink, path);
                    g.DrawPath(pen, path);
                }
                g.DrawLine(inner, 12f, 9f, 12f, 14f);
                using (var dot = new SolidBrush(inner.Color)) { g.FillEllipse(dot, 10.8f, 16f, 2.4f, 2.4f); }
                break;
            case IconKind.Check:
                Lines(g, pen, 5f, 12.5f, 10f, 17.5f, 19f, 7f);
                break;
            case IconKind.Confirm:
                Circle(g, pen, fill, 12f, 12f, 9f);
                Lines(g, pen, 7.5f, 12f, 10.5f, 15f, 16.5f, 9f);
                break;
            case IconKind.Activate:
                // The ring spans x 3 to 12, so the line starts where the ring ends.
                Circle(g, pen, fill, 7.5f, 12f, 4.5f);
                Lines(g, pen, 12f, 12f, 21f, 12f, 21f, 15.5f);
                g.DrawLine(pen, 17.5f, 12f, 17.5f, 15f);
                break;
            case IconKind.Add:
                g.DrawLine(pen, 12f, 5f, 12f, 19f);
                g.DrawLine(pen, 5f, 12f, 19f, 12f);
                break;
            case IconKind.AddPad:
                Box(g, pen, fill, 3f, 3f, 18f, 18f, 3f);
                g.DrawLine(pen, 12f, 8f, 12f, 16f);
                g.DrawLine(pen, 8f, 12f, 16f, 12f);
                break;
            case IconKind.Clean:
                Polygon(g, pen, fill, 3.5f, 14.5f, 12.5f, 5.5f, 19.5f, 12.5f, 12f, 20f, 9f, 20f);
                g.DrawLine(pen, 8f, 10f, 15f, 17f);
                g.DrawLine(pen, 12f, 20f, 21f, 20f);
                break;
            case IconKind.Copy:
                // The second box is drawn last, so its fill covers the first box's corner where
                // they overlap.
                Box(g, pen, fill, 8.5f, 3f, 12.5f, 12.5f, 2f);
                Box(g, pen, fill, 3f, 8.5f, 12.5f, 12.5f, 2f);
                break;
            case IconKind.Delete:
                g.DrawLine(pen, 4f, 6f, 20f, 6f);
                Lines(g, pen, 9f, 6f, 9f, 3.5f, 15f, 3.5f, 15f, 6f);
                // The body polygon is drawn after the lid lines. The two inner strokes come after
                // its fill so they stay visible.
                Polygon(g, pen, fill, 6f, 6f, 7f, 21f, 17f, 21f, 18f, 6f);
                g.DrawLine(pen, 10f, 10f, 10f, 17f);
                g.DrawLine(pen, 14f, 10f, 14f, 17f);
                break;
            case IconKind.Document:
                Polygon(g, pen, fill, 5f, 2.5f, 14f, 2.5f, 19f, 7.5f, 19f, 21.5f, 5f, 21.5f);
                Lines(g, pen, 14f, 2.5f, 14f, 7.5f, 19f, 7.5f);
                g.DrawLine(pen, 8.5f, 12f, 15.5f, 12f);
                g.DrawLine(pen, 8.5f, 16f, 15.5f, 16f);
                break;
            case IconKind.Edit:
                Polygon(g, pen, fill, 4f, 20f, 5f, 15.5f, 16f, 4.5f, 19.5f, 8f, 8.5f, 19f);
                g.DrawLine(pen, 13.5f, 7f, 17f, 10.5f);
                break;
            case IconKind.Expand:
                Lines(g, pen, 6f, 6.5f, 12f, 12.5f, 18f, 6.5f);
                Lines(g, pen, 6f, 11.5f, 12f, 17.5f, 18f, 11.5f);
                break;
            case IconKind.Export:
                Lines(g, pen, 4f, 14f, 4f, 20f, 20f, 20f, 20f, 14f);
                g.DrawLine(pen, 12f, 15f, 12f, 3.5f);
                Lines(g, pen, 7.5f, 8f, 12f, 3.5f, 16.5f, 8f);
                break;
            case IconKind.Open:
                Lines(g, pen, 10f, 4f, 4f, 4f, 4f, 20f, 20f, 20f, 20f, 14f);
                Lines(g, pen, 14f, 4f, 20f, 4f, 20f, 10f);
                g.DrawLine(pen, 20f, 4f, 11f, 13f);
                break;
            case IconKind.Folder:
                Polygon(g, pen, fill, 3f, 5.5f, 9f, 5.5f, 11f, 8f, 21f, 8f, 21f, 19f, 3f, 19f);
                break;
            case IconKind.Grid:
                Box(g, pen, fill, 3f, 3f, 18f, 18f, 2f);
                g.DrawLine(pen, 9f, 3f, 9f, 21f);
                g.DrawLine(pen, 15f, 3f, 15f, 21f);
                g.DrawLine(pen, 3f, 9f, 21f, 9f);
                g.DrawLine(pen, 3f, 15f, 21f, 15f);
                break;
            case IconKind.Group:
                Lines(g, pen, 7f, 3.5f, 4f, 3.5f, 4f, 20.5f, 7f, 20.5f);
                Box(g, pen, fill, 9.5f, 3.5f, 11f, 4f, 1f);
                Box(g, pen, fill, 9.5f, 10f, 11f, 4f, 1f);
                Box(g, pen, fill, 9.5f, 16.5f, 11f, 4f, 1f);
                break;
            case IconKind.Home:
                Polygon(g, pen, fill, 5.5f, 10f, 12f, 4.5f, 18.5f, 10f, 18.5f, 20.5f, 5.5f, 20.5f);
                Lines(g, pen, 3f, 11.5f, 12f, 3.5f, 21f, 11.5f);
                Lines(g, pen, 10f, 20.5f, 10f, 15f, 14f, 15f, 14f, 20.5f);
                break;
            case IconKind.License:
                Box(g, pen, fill, 3f, 3.5f, 18f, 13.5f, 2f);
                g.DrawLine(pen, 7f, 8f, 17f, 8f);
                g.DrawLine(pen, 7f, 11.5f, 11.5f, 11.5f);
                g.DrawLine(pen, 14.5f, 17.5f, 14f, 22f);
                g.DrawLine(pen, 17.5f, 17.5f, 18f, 22f);
                // Fills the seal with the ink brush, so it is solid, and draws it after the two
                // ribbon lines so it covers their top ends.
                Circle(g, pen, ink, 16f, 15f, 2.8f);
                break;
            case IconKind.Link:
                // Saving the state keeps the move and rotation to this case. Restore returns to
                // the plain grid scale for any later drawing.
                var state = g.Save();
                g.TranslateTransform(12f, 12f);
                g.RotateTransform(-45f);
                // The two rounded outlines overlap between x −1.5 and 1.5 on the rotated axis and
                // are only stroked, so both stay visible where they cross.
                using (var left = Theme.CreateRoundedPath(new RectangleF(-10.5f, -3.5f, 12f, 7f), 3.5f)) { g.DrawPath(pen, left); }
                using (var right = Theme.CreateRoundedPath(new RectangleF(-1.5f, -3.5f, 12f, 7f), 3.5f)) { g.DrawPath(pen, right); }
                g.Restore(state);
                break;
            case IconKind.List:
                for (var row = 0; row < 3; row++)
                {
                    // The three rows sit at y 6, 12 and 18.
                    var y = 6f + row * 6f;
                    g.FillEllipse(ink, 3.5f, y - 1.5f, 3f, 3f);
                    g.DrawLine(pen, 9.5f, y, 20.5f, y);
                }
                break;
            case IconKind.Merge:
                Lines(g, pen, 6f, 3f, 6f, 8.5f, 12f, 14.5f, 12f, 21f);
                Lines(g, pen, 18f, 3f, 18f, 8.5f, 12f, 14.5f);
                Lines(g, pen, 8.5f, 17.5f, 12f, 21f, 15.5f, 17.5f);
                break;
            case IconKind.Panel:
                Box(g, pen, fill, 3f, 4f, 18f, 16f, 2f);
                g.DrawLine(pen, 14.5f, 4f, 14.5f, 20f);
                g.DrawLine(pen, 17f, 8.5f, 18.5f, 8.5f);
                break;
            case IconKind.Paste:
                Box(g, pen, fill, 5f, 4f, 14f, 18f, 2f);
                Box(g, pen, fill, 9f, 2f, 6f, 4f, 1f);
                g.DrawLine(pen, 8.5f, 11f, 15.5f, 11f);
                g.DrawLine(pen, 8.5f, 15f, 13.5f, 15f);
                break;
            case IconKind.Reload:
                CircularArrow(g, pen, true);
                break;
            case IconKind.Reset:
                CircularArrow(g, pen, false);
                break;
            case IconKind.Rename:
                Box(g, pen, fill, 2.5f, 7f, 13.5f, 10f, 2f);
                g.DrawLine(pen, 6f, 12f, 11.5f, 12f);
                g.DrawLine(pen, 19.5f, 4f, 19.5f, 20f);
                g.DrawLine(pen, 17.5f, 4f, 21.5f, 4f);
                g.DrawLine(pen, 17.5f, 20f, 21.5f, 20f);
                break;
            case IconKind.Settings:
                // The tooth pen keeps the default flat caps and is 3.5 units wide. Each tooth runs
                // from radius 6 to 9.5.
                using (var tooth = new Pen(pen.Color, 3.5f))
                {
                    for (var i = 0; i < 8; i++)
                    {
                        // Eight steps of π/4 place a tooth every 45°, starting on the positive
                        // x-axis.
                        var a = i * Math.PI / 4;
                        g.DrawLine(tooth, 12f + 6f * (float)Math.Cos(a), 12f + 6f * (float)Math.Sin(a),
                            12f + 9.5f * (float)Math.Cos(a), 12f + 9.5f * (float)Math.Sin(a));
                    }
                }
                // The ring is drawn after the teeth, so its stroke covers their inner ends.
                Circle(g, pen, fill, 12f, 12f, 6.5f);
                g.DrawEllipse(pen, 9f, 9f, 6f, 6f);
                break;
            case IconKind.Theme:
                using (var drop = new GraphicsPath())
                {
                    // The arc's rectangle is centred at (12, 14.5) with radius 7. Its 0° and 180°
                    // points, (19, 14.5) and (5, 14.5), are exactly where the two curves end and
                    // begin, so the outline stays one closed figure.
                    drop.AddBezier(12f, 2.5f, 12f, 2.5f, 19f, 10f, 19f, 14.5f);
                    drop.AddArc(5f, 7.5f, 14f, 14f, 0f, 180f);
                    drop.AddBezier(5f, 14.5f, 5f, 10f, 12f, 2.5f, 12f, 2.5f);
                    drop.CloseFigure();
                    g.FillPath(fill, drop);
                    g.DrawPath(pen, drop);
                }
                g.DrawArc(pen, 8.5f, 11f, 7f, 7f, 90f, 90f);
                break;
            case IconKind.Tools:
                // The handle ends at (12.5, 11.5), about 4.24 units from the head's centre and so
                // inside its 4.5 radius. The head is drawn afterwards, so its fill hides that end.
                using (var handle = new Pen(pen.Color, 3.5f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
                {
                    g.DrawLine(handle, 4.5f, 19.5f, 12.5f, 11.5f);
                }
                Circle(g, pen, fill, 15.5f, 8.5f, 4.5f);
                g.DrawLine(pen, 15.5f, 8.5f, 19.5f, 4.5f);
                break;
            case IconKind.Workspace:
                // Four 8-unit tiles are laid out with a 2-unit gap between them.
                Box(g, pen, fill, 3f, 3f, 8f, 8f, 2f);
                Box(g, pen, fill, 13f, 3f, 8f, 8f, 2f);
                Box(g, pen, fill, 3f, 13f, 8f, 8f, 2f);
                Box(g, pen, fill, 13f, 13f, 8f, 8f, 2f);
                break;
        }
    }
}
