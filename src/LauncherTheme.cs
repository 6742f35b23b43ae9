/*
 * Paints the launcher's metal surfaces with GDI+. Metal fills a chamfered plate with a vertical
 * gradient, faint horizontal lines and seeded specks, then strokes a shadow, an edge and an inner
 * lip over it. Nameplate, Caption and Footer compose Metal, Bolt, gradients and text for fixed
 * regions of the window. Each takes a Graphics, a target rectangle and a scale that multiplies
 * every offset, pen width and font size, and none keeps state between calls.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Forms = System.Windows.Forms;

// Warm, nail-riveted metal: dark amber panels worked
// by deterministic reticulation, a lit top lip and a hard cast shadow. The reticulation
// is seeded and data-free, so identical sizes/scales paint byte-identical pixels.
internal static class LauncherTheme {
    /// <summary>
    /// Palette shared with the window: Bar is the background, Paper the text colour and Gold the
    /// active edge and selected-language colour.
    /// </summary>
    internal static readonly Color Bar = Color.FromArgb(25, 26, 23);
    internal static readonly Color Paper = Color.FromArgb(239, 225, 195);
    internal static readonly Color Gold = Color.FromArgb(218, 173, 96);
    internal static readonly Color Muted = Color.FromArgb(143, 138, 119);

    /// <summary>
    /// Builds a closed octagon by cutting each corner of r diagonally by cut units along both
    /// sides, e.g. r 100×40 at x 0 with cut 3 gives a top edge from 3 to 97; the caller disposes
    /// the path.
    /// </summary>
    private static GraphicsPath Outline(RectangleF r, float cut) {
        GraphicsPath p = new GraphicsPath();
        p.AddPolygon(new[] {
            new PointF(r.Left + cut, r.Top), new PointF(r.Right - cut, r.Top),
            new PointF(r.Right, r.Top + cut), new PointF(r.Right, r.Bottom - cut),
            new PointF(r.Right - cut, r.Bottom), new PointF(r.Left + cut, r.Bottom),
            new PointF(r.Left, r.Bottom - cut), new PointF(r.Left, r.Top + cut)
        });
        return p;
    }

    // Border light: inset the stroke by half a pixel so WHOLE device pixels are lit or
    // dark and never an averaged mid-grey plane. At 96 DPI a 1.5px antialiased bevel
    // read as a grey "second outline" 1px off every edge; this keeps the visible frame
    // exactly the intended single gold line.
    internal static void Metal(Graphics g, Rectangle bounds, float scale, bool active, bool pressed, bool strong) {
        // Pen width never drops below one device pixel, even when scale is under 1.
        float px = Math.Max(1, scale);
        // Insets px on every side and takes one more pixel off width and height, so the strokes
        // centred on the right and bottom edges still land inside bounds.
        RectangleF r = new RectangleF(bounds.X + px, bounds.Y + px, bounds.Width - 2 * px - 1, bounds.Height - 2 * px - 1);
        // A plate too small to hold its chamfers draws nothing.
        if (r.Width < 4 || r.Height < 4) return;
        using (GraphicsPath clip = Outline(r, 3 * px)) {
            GraphicsState state = g.Save();
            // Clipping to the chamfered shape keeps the rectangular fill, lines and specks out of
            // the cut corners.
            g.SetClip(clip);
            Color top = active ? Color.FromArgb(105, 81, 47) : Color.FromArgb(78, 66, 47);
            Color centre = pressed ? Color.FromArgb(31, 29, 24) : Color.FromArgb(47, 42, 32);
            // Angle 90 runs the gradient top to bottom, and the blend replaces both end colours: a
            // lighter top band, a darker body and a slightly warm last tenth.
            using (LinearGradientBrush fill = new LinearGradientBrush(r, top, Color.FromArgb(31, 29, 23), 90)) {
                fill.InterpolationColors = new ColorBlend {
                    Positions = new[] { 0f, 0.13f, 0.46f, 0.9f, 1f },
                    Colors = new[] { pressed ? centre : top, centre, active && !pressed ? Color.FromArgb(64, 52, 34) : Color.FromArgb(42, 38, 29), Color.FromArgb(30, 28, 23), Color.FromArgb(57, 46, 31) }
                };
                g.FillRectangle(fill, r);
            }
            // Horizontal "planished" steel lines.
            using (Pen line = new Pen(Color.FromArgb(5, 206, 188, 146))) {
                for (float y = r.Top + 5 * px; y < r.Bottom; y += 7 * px) g.DrawLine(line, r.Left, y, r.Right, y);
            }
            // Stamped reticulation: deterministic pits and scratches.
            uint seed = 719;
            // One speck per 180 square scaled pixels, clamped to 12..180: a 200×40 plate at scale
            // 1 gets 8000 / 180 = 44.
            int specks = Math.Min(180, Math.Max(12, (int)(r.Width * r.Height / (180f * px * px))));
            using (Pen light = new Pen(Color.FromArgb(22, 235, 214, 169), px)) using (Pen dark = new Pen(Color.FromArgb(38, 12, 9, 6), px)) {
                for (int i = 0; i < specks; i++) {
                    seed = seed * 1664525 + 1013904223;
                    float x = r.Left + (seed % 997) / 997f * r.Width;
                    seed = seed * 1664525 + 1013904223; 
                    float y = r.Top + (seed % 991) / 991f * r.Height;
                    // Even specks are light and odd ones dark, each a short stroke 1 to 5 px long
                    // with a slight upward slant.
                    g.DrawLine((i & 1) == 0 ? light : dark, x, y, x + (1 + seed % 5) * px, y - px * .4f);
                }
            }
            // The clip must be restored before stroking, because the strokes straddle the outline
            // and their outer half would otherwise be cut away.
            g.Restore(state);
            // The wide dark stroke goes first, so the thinner edge drawn over it is left with a
            // dark band on both sides.
            using (Pen shadow = new Pen(Color.FromArgb(210, 7, 12, 9), 3 * px)) g.DrawPath(shadow, clip);
            Color edge = active ? Gold : strong ? Color.FromArgb(147, 119, 73) : Color.FromArgb(94, 90, 68);
            using (Pen outer = new Pen(edge, px)) g.DrawPath(outer, clip);
            // The lip is a second chamfered outline 2 px inside the plate, brighter when active.
            RectangleF inner = r; inner.Inflate(-2 * px, -2 * px);
            using (GraphicsPath lip = Outline(inner, 2 * px))
            using (Pen edgeLight = new Pen(active ? Color.FromArgb(160, 234, 207, 143) : Color.FromArgb(58, 189, 173, 125), px)) g.DrawPath(edgeLight, lip);
        }
    }

    /// <summary>
    /// Draws a rivet centred on (x, y): a diagonal gradient disc, a dark rim and a slanted slot
    /// line, with the pen never thinner than 1 px.
    /// </summary>
    internal static void Bolt(Graphics g, float x, float y, float radius) {
        RectangleF hole = new RectangleF(x - radius, y - radius, radius * 2, radius * 2);
        using (LinearGradientBrush metal = new LinearGradientBrush(hole, Color.FromArgb(168, 153, 114), Color.FromArgb(43, 46, 35), 70)) g.FillEllipse(metal, hole);
        using (Pen slot = new Pen(Color.FromArgb(17, 20, 16), Math.Max(1, radius * .3f))) {
            g.DrawEllipse(slot, hole);
            g.DrawLine(slot, x - radius * .55f, y + radius * .35f, x + radius * .55f, y - radius * .35f);
        }
    }

    /// <summary>
    /// Title plate: a strong inactive Metal plate with a bolt 12 px in from each end at mid height.
    /// Centred single-line text is inset 24 px per side; drawing it first in near-black at least
    /// one pixel lower, then in Paper, gives it a drop shadow.
    /// </summary>
    internal static void Nameplate(Graphics g, Rectangle bounds, float scale) {
        Metal(g, bounds, scale, false, false, true);
        float bolt = Math.Max(2.5f, 3.5f * scale);
        Bolt(g, bounds.Left + 12 * scale, bounds.Top + bounds.Height / 2f, bolt);
        Bolt(g, bounds.Right - 12 * scale, bounds.Top + bounds.Height / 2f, bolt);
        using (Font font = new Font("Impact", 34 * scale, FontStyle.Regular, GraphicsUnit.Pixel)) {
            Rectangle text = Rectangle.Inflate(bounds, (int)(-24 * scale), 0);
            Rectangle shadow = text; shadow.Offset(0, Math.Max(1, (int)scale));
            Forms::TextFormatFlags precise = Forms::TextFormatFlags.HorizontalCenter | Forms::TextFormatFlags.NoPrefix |
                Forms::TextFormatFlags.SingleLine | Forms::TextFormatFlags.VerticalCenter | Forms::TextFormatFlags.NoPadding;
            Forms::TextRenderer.DrawText(g, "NLC 7 LEGACY", font, shadow, Color.FromArgb(8, 12, 9), precise);
            Forms::TextRenderer.DrawText(g, "NLC 7 LEGACY", font, text, Paper, precise);
        }
    }

    /// <summary>
    /// Fills the caption strip top to bottom, rules a line along its last pixel row and draws the
    /// bold title 14 px from the left, vertically centred.
    /// </summary>
    internal static void Caption(Graphics g, Rectangle bounds, float scale) {
        using (LinearGradientBrush fill = new LinearGradientBrush(bounds, Color.FromArgb(46, 42, 31), Bar, 90)) g.FillRectangle(fill, bounds);
        using (Pen line = new Pen(Color.FromArgb(107, 91, 59), Math.Max(1, scale))) g.DrawLine(line, bounds.Left, bounds.Bottom - 1, bounds.Right, bounds.Bottom - 1);
        using (Font font = new Font("Segoe UI", 11 * scale, FontStyle.Bold, GraphicsUnit.Pixel)) {
            Forms::TextRenderer.DrawText(g, "BELVARIO  /  NLC 7: LEGACY", font,
                new Rectangle((int)(14 * scale), 0, (int)(650 * scale), bounds.Height),
                Color.FromArgb(190, 176, 143), Forms::TextFormatFlags.NoPrefix | Forms::TextFormatFlags.SingleLine | Forms::TextFormatFlags.VerticalCenter | Forms::TextFormatFlags.NoPadding);
        }
    }

    /// <summary>
    /// Fills the footer band and rules three lines: dark at the top, light 2 px below it and dark 2
    /// px above the bottom. It then sets a small bolt 6 px in from each side.
    /// </summary>
    internal static void Footer(Graphics g, Rectangle bounds, float scale) {
        using (LinearGradientBrush fill = new LinearGradientBrush(bounds, Color.FromArgb(39, 40, 32), Bar, 90)) g.FillRectangle(fill, bounds);
        float line = Math.Max(1, scale);
        using (Pen shadow = new Pen(Color.FromArgb(10, 14, 11), line))
        using (Pen light = new Pen(Color.FromArgb(123, 106, 69), line)) {
            g.DrawLine(shadow, bounds.Left, bounds.Top, bounds.Right, bounds.Top);
            g.DrawLine(light, bounds.Left, bounds.Top + 2 * scale, bounds.Right, bounds.Top + 2 * scale);
            g.DrawLine(shadow, bounds.Left, bounds.Bottom - 2 * scale, bounds.Right, bounds.Bottom - 2 * scale);
        }
        Bolt(g, bounds.Left + 6 * scale, bounds.Top + 8 * scale, 2 * scale);
        Bolt(g, bounds.Right - 6 * scale, bounds.Top + 8 * scale, 2 * scale);
    }
}
