/*
 * Draws one of a fixed set of stroke icons whose shapes are written in coordinates on a 24-unit
 * square and scaled into the caller's rectangle. Draw derives one scale factor from the
 * rectangle's width and builds a single rounded pen. Small local helpers map grid points and
 * rectangles through that scale, and then a switch on the kind draws its shapes. The smoothing
 * mode is set to antialias for the drawing and restored at the end, and a kind with no case draws
 * nothing.
 */
using System.Drawing.Drawing2D;

namespace ScreenGo;

/// <summary>
/// Purpose-made vector icons on a 24x24 grid, stroke based so they read well
/// in both the idle (muted) and active (accent) states.
/// </summary>
static class Icons
{
    public static void Draw(Graphics g, IconKind kind, RectangleF r, Color color, float weight = 1.8f)
    {
        // Scale comes from the width only and is applied to both axes. A 26-wide rectangle gives k
        // = 26/24 ≈ 1.08, and the icon keeps its square proportions even in a taller rectangle.
        var k = r.Width / 24f;
        var smooth = g.SmoothingMode;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        // Stroke width scales with the icon but never drops below one pixel: at 12 wide, k = 0.5,
        // so 1.8 × 0.5 = 0.9 is raised to 1.
        using var pen = new Pen(color, Math.Max(1f, weight * k))
        {
            StartCap = LineCap.Round,
            EndCap = LineCap.Round,
            LineJoin = LineJoin.Round,
        };

        PointF P(float x, float y) => new PointF(r.X + x * k, r.Y + y * k);
        RectangleF Rr(float x, float y, float w, float h) => new RectangleF(r.X + x * k, r.Y + y * k, w * k, h * k);
        PointF[] Pts(params float[] xy)
        {
            // Takes flat x, y pairs, so an odd trailing value is dropped by the integer halving.
            var p = new PointF[xy.Length / 2];
            for (var i = 0; i < p.Length; i++)
            {
                p[i] = P(xy[2 * i], xy[2 * i + 1]);
            }

            return p;
        }

        // Line draws an open polyline, while Poly closes the outline back to its first point.
        void Line(params float[] xy) => g.DrawLines(pen, Pts(xy));
        void Poly(params float[] xy) => g.DrawPolygon(pen, Pts(xy));
        void Rect(float x, float y, float w, float h, float radius)
        {
            // The corner radius is scaled along with the rest, and the path is disposed right
            // after drawing.
            using var path = Ui.Round(Rr(x, y, w, h), radius * k);
            g.DrawPath(pen, path);
        }

        switch (kind)
        {
            case IconKind.Camera:
                Rect(2, 7, 20, 13, 2.5f);
                Line(8, 7, 9.5f, 4.5f, 14.5f, 4.5f, 16, 7);
                g.DrawEllipse(pen, Rr(8.5f, 10f, 7f, 7f));
                break;
            case IconKind.Pen:
                Poly(15, 4, 20, 9, 9, 20, 4, 20, 4, 15);
                Line(13, 6, 18, 11);
                break;
            case IconKind.Arrow:
                Line(5, 19, 19, 5);
                Line(10, 5, 19, 5, 19, 14);
                break;
            case IconKind.Line:
                Line(5, 19, 19, 5);
                break;
            case IconKind.Rect:
                Rect(4, 6, 16, 12, 1.5f);
                break;
            case IconKind.Ellipse:
                g.DrawEllipse(pen, Rr(3.5f, 6, 17, 12));
                break;
            case IconKind.Marker:
                // Alpha 110 replaces the color's own alpha, giving a translucent highlighter band
                // over a solid baseline.
                using (var wide = new SolidBrush(Color.FromArgb(110, color)))
                {
                    g.FillRectangle(wide, Rr(4, 8, 16, 7));
                }

                Line(4, 19, 20, 19);
                break;
            case IconKind.Text:
                Line(6, 6, 18, 6);
                Line(12, 6, 12, 19);
                Line(9, 19, 15, 19);
                break;
            case IconKind.Blur:
                for (var row = 0; row < 3; row++)
                {
                    for (var col = 0; col < 3; col++)
                    {
                        // Checkerboard: cells with an even col + row keep the color's alpha and
                        // the others get two fifths of it, for example 255 × 2 / 5 = 102 in
                        // integer math. Cells 4.6 units wide on a 5.6 step leave one-unit gaps and
                        // end at 19.8.
                        var alpha = (col + row) % 2 == 0 ? color.A : color.A * 2 / 5;
                        using var cell = new SolidBrush(Color.FromArgb(alpha, color));
                        g.FillRectangle(cell, Rr(4 + col * 5.6f, 4 + row * 5.6f, 4.6f, 4.6f));
                    }
                }

                break;
            case IconKind.Undo:
                Line(8, 5, 5, 8, 8, 11);
                Line(5, 8, 14, 8);
                // GDI+ angles run clockwise, so starting at -90 and sweeping 180 traces the right
                // half of a circle centered at (14, 13). This joins the line ending at (14, 8) to
                // the one starting at (14, 18).
                g.DrawArc(pen, Rr(9, 8, 10, 10), -90, 180);
                Line(14, 18, 7, 18);
                break;
            case IconKind.Redo:
                Line(16, 5, 19, 8, 16, 11);
                Line(19, 8, 10, 8);
                // The negative sweep runs the other way, tracing the left half around (10, 13) to
                // mirror Undo.
                g.DrawArc(pen, Rr(5, 8, 10, 10), -90, -180);
                Line(10, 18, 17, 18);
                break;
            case IconKind.Copy:
                Rect(8, 8, 12, 12, 2);
                // The back sheet is an open polyline that stops where it meets the front
                // rectangle, so the two outlines don't overlap.
                Line(16, 8, 16, 4, 4, 4, 4, 16, 8, 16);
                break;
            case IconKind.Save:
                Line(12, 4, 12, 15);
                Line(7, 10, 12, 15, 17, 10);
                Line(5, 20, 19, 20);
                break;
            case IconKind.Share:
                Line(5, 11, 5, 20, 19, 20, 19, 11);
                Line(12, 15, 12, 3);
                Line(8, 7, 12, 3, 16, 7);
                break;
            case IconKind.Trash:
                Line(4, 7, 20, 7);
                Line(9, 7, 9, 4, 15, 4, 15, 7);
                Line(6, 7, 7, 20, 17, 20, 18, 7);
                break;
            case IconKind.TextScan:
                Line(4, 8, 4, 4, 8, 4);
                Line(16, 4, 20, 4, 20, 8);
                Line(20, 16, 20, 20, 16, 20);
                Line(8, 20, 4, 20, 4, 16);
                Line(9, 9, 15, 9);
                Line(12, 9, 12, 16);
                break;
            case IconKind.Folder:
                Poly(3, 6, 9, 6, 11, 8, 21, 8, 21, 19, 3, 19);
                break;
            case IconKind.Close:
                Line(6, 6, 18, 18);
                Line(18, 6, 6, 18);
                break;
            case IconKind.Lightning:
                Poly(13, 2, 5, 14, 11, 14, 10, 22, 19, 9, 13, 9);
                break;
            case IconKind.Clock:
                g.DrawEllipse(pen, Rr(3, 3, 18, 18));
                Line(12, 7, 12, 12, 15, 14);
                break;
            case IconKind.Picture:
                Rect(3, 5, 18, 14, 2);
                Line(5, 17, 10, 11, 14, 15, 16, 13, 19, 17);
                g.DrawEllipse(pen, Rr(14, 7.5f, 3, 3));
                break;
        }

        g.SmoothingMode = smooth;
    }
}
