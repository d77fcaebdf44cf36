/*
 * Owner-drawn WinForms controls for a dark UI: two panels that repaint fully on resize, pill and
 * square buttons, round colour swatches, file thumbnail tiles, a header bar and a dark menu
 * renderer. The button, swatch, tile and header controls turn on UserPaint with double buffering
 * and a transparent back colour. Mouse enter, leave, down and up overrides set hover and pressed
 * flags and call Invalidate, so OnPaint redraws from those flags. Drawing goes through the shared
 * helpers Ui.Smooth, Ui.Round, Ui.Glow, Ui.Text and Icons.Draw, with sizes scaled by Theme.Dpi and
 * colours taken from Theme.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ScreenGo;

// A plain panel that repaints in full on resize and draws through a back buffer.
internal sealed class DoubleBufferedPanel : Panel
{
    public DoubleBufferedPanel()
    {
        DoubleBuffered = true;
        SetStyle(ControlStyles.ResizeRedraw, true);
    }
}

/// <summary>
/// Scrolling host that paints an accent glow behind its Picture. Picture.Bounds is used directly as
/// paint coordinates, so the glow only lines up when Picture is a child of this panel.
/// </summary>
internal sealed class CanvasHost : Panel
{
    /// <summary>
    /// Setting Picture does not invalidate the panel, so the glow first appears on the next
    /// repaint.
    /// </summary>
    public Control? Picture { get; set; }

    public CanvasHost()
    {
        // The host's background is the workspace colour, so the margin around the picture reads as canvas.
        DoubleBuffered = true;
        AutoScroll = true;
        BackColor = Theme.Workspace;
        // Repaint the whole panel on resize so the margin never keeps a stale frame.
        SetStyle(ControlStyles.ResizeRedraw, true);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        // Without a picture only the workspace background is painted.
        if (Picture == null) return;
        // A soft aurora glow behind the screenshot, mirroring the app's accent colours.
        Ui.Smooth(e.Graphics);
        Ui.Glow(e.Graphics, Picture.Bounds, 6, Theme.Accent, Theme.Dpi(this, 12), 60);
    }

    // The glow follows the picture, so scrolling repaints the whole panel.
    protected override void OnScroll(ScrollEventArgs se) { base.OnScroll(se); Invalidate(); }
    /// <summary>
    /// Invalidate runs after the base handler so the repaint sees the picture's new scrolled
    /// position.
    /// </summary>
    protected override void OnMouseWheel(MouseEventArgs e) { base.OnMouseWheel(e); Invalidate(); }
}

internal sealed class GlowButton : Control, IButtonControl
{
    /// <summary>
    /// These flags choose the paint colours. Leaving the control also clears down, so dragging out
    /// of a pressed button drops the pressed look.
    /// </summary>
    private bool hover, down;

    public IconKind? Glyph { get; set; }
    public bool Primary { get; set; } = true;
    // Implemented so the button can act as a form's accept or cancel button.
    public DialogResult DialogResult { get; set; } = DialogResult.None;
    /// <summary>
    /// Left empty, so the button never draws a default-button state.
    /// </summary>
    public void NotifyDefault(bool value) { }

    public GlowButton()
    {
        SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
        BackColor = Color.Transparent;
        ForeColor = Color.White;
        Font = Theme.UiFont(10f, FontStyle.Bold);
        Cursor = Cursors.Hand;
        // With TabStop off, keyboard Tab navigation skips the button.
        TabStop = false;
    }

    // Reserved around the body for the hover glow; primary buttons reserve more.
    private int GlowPad => Primary ? Theme.Dpi(this, 8) : Theme.Dpi(this, 2);

    // Height is given, width follows the label plus any glyph.
    public void FitWidth(int height)
    {
        // Call this after Text, Font, Glyph and Primary are set, because it measures them and
        // later changes do not resize the button.
        Height = height;
        Size text = TextRenderer.MeasureText(Text, Font);
        int body = height - 2 * GlowPad;
        // Example where Theme.Dpi returns its input: with height 40 on a primary button, the pad
        // is 8, body is 24, and the icon takes (int)(24 × 0.46) = 11 plus an 8 px gap, which is
        // 19.
        int icon = Glyph.HasValue ? (int)(body * 0.46f) + Theme.Dpi(this, 8) : 0;
        // Continuing that example, the width is the text width + 19 + 40 + 16.
        Width = text.Width + icon + Theme.Dpi(this, 40) + 2 * GlowPad;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        Graphics g = e.Graphics;
        Ui.Smooth(g);
        // Inset from the control bounds: a rounded rectangle filled right up to the edge traces the
        // whole outline at half coverage on top of the panel behind, which reads as a dark divider.
        int pad = GlowPad;
        // The 0.5 offset and the −1 put the 1 px outline on pixel centres. For example, Width 120,
        // Height 40 and pad 8 give the rectangle (8.5, 8.5, 103, 23).
        RectangleF rect = new RectangleF(pad + 0.5f, pad + 0.5f, Width - 2 * pad - 1, Height - 2 * pad - 1);
        // When the control is too small for its pad, nothing beyond the base paint is drawn.
        if (rect.Width < 4 || rect.Height < 4) return;
        // A radius of half the height gives fully round ends, which makes the pill shape.
        float radius = rect.Height / 2f;

        using (GraphicsPath path = Ui.Round(rect, radius))
        {
            if (Primary)
            {
                // The glow is drawn first so the body fill covers its inner part. It is stronger
                // while hovered (120 against 80) and skipped when the button is disabled.
                if (Enabled) Ui.Glow(g, rect, radius, Theme.Accent, pad, hover ? 120 : 80);
                // Pressed is darkest, hover is brightest, and the idle colour sits between them.
                // The bottom colour changes only when pressed.
                Color top = down ? Color.FromArgb(200, 20, 60) : (hover ? Color.FromArgb(255, 74, 128) : Color.FromArgb(240, 48, 106));
                Color bottom = down ? Color.FromArgb(150, 12, 45) : Color.FromArgb(194, 19, 74);
                // The 90° angle runs the gradient from top to bottom.
                using (var fill = new LinearGradientBrush(rect, top, bottom, 90f))
                    g.FillPath(fill, path);
                using (var edge = new Pen(Color.FromArgb(110, 255, 210, 222), 1f))
                    g.DrawPath(edge, path);
            }
            else
            {
                // Secondary style: the Border colour when pressed, Card2 on hover, and Card
                // otherwise.
                using (var fill = new SolidBrush(down ? Theme.Border : (hover ? Theme.Card2 : Theme.Card)))
                    g.FillPath(fill, path);
                using (var edge = new Pen(hover ? Theme.AccentLight : Theme.Border, 1f))
                    g.DrawPath(edge, path);
            }

            Color fore = Enabled ? Color.White : Theme.Muted;
            SizeF label = g.MeasureString(Text, Font);
            float glyph = Glyph.HasValue ? rect.Height * 0.46f : 0f;
            float gap = Glyph.HasValue ? Theme.Dpi(this, 8) : 0;
            // Glyph, gap and label are centred together as one group. For example, a body 103 wide
            // holding a 10.6 glyph, an 8 gap and a 50 label starts the group at rect.X + 17.2.
            float x = rect.X + (rect.Width - (glyph + gap + label.Width)) / 2f;
            if (Glyph.HasValue) Icons.Draw(g, Glyph.Value, new RectangleF(x, rect.Y + (rect.Height - glyph) / 2f, glyph, glyph), fore, 2f);
            Ui.Text(g, Text, Font, fore, x + glyph + gap, rect.Y + (rect.Height - label.Height) / 2f);
        }
    }

    protected override void OnMouseEnter(EventArgs e) { base.OnMouseEnter(e); hover = true; Invalidate(); }
    protected override void OnMouseLeave(EventArgs e) { base.OnMouseLeave(e); hover = false; down = false; Invalidate(); }
    protected override void OnMouseDown(MouseEventArgs e) { base.OnMouseDown(e); down = true; Invalidate(); }
    protected override void OnMouseUp(MouseEventArgs e) { base.OnMouseUp(e); down = false; Invalidate(); }
    /// <summary>
    /// A text change only repaints; call FitWidth again if the width should follow the new text.
    /// </summary>
    protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); Invalidate(); }

    // Like a standard button, a click hands its DialogResult to the containing form.
    protected override void OnClick(EventArgs e)
    {
        base.OnClick(e);
        // FindForm can return null, so the assignment is skipped when there is no form. On a form
        // shown with ShowDialog, setting its DialogResult closes it.
        if (DialogResult != DialogResult.None) FindForm()?.DialogResult = DialogResult;
    }

    /// <summary>
    /// A form calls this when its accept or cancel key fires. It goes through OnClick, so the
    /// DialogResult is applied there too.
    /// </summary>
    public void PerformClick() { OnClick(EventArgs.Empty); }
}

/// <summary>
/// Square tool button whose Active state draws the accent gradient.
/// </summary>
internal sealed class IconButton : Control
{
    private bool hover;

    public IconKind Glyph { get; set; }

    private bool active;
    /// <summary>
    /// Only Active repaints itself when set; changing Glyph waits for the next repaint.
    /// </summary>
    public bool Active
    {
        get => active;
        set { active = value; Invalidate(); }
    }

    public IconButton()
    {
        SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
        BackColor = Color.Transparent;
        Cursor = Cursors.Hand;
        TabStop = false;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        Graphics g = e.Graphics;
        Ui.Smooth(g);
        // The 1 px inset and the −3 keep the outline stroke inside the control.
        RectangleF rect = new RectangleF(1, 1, Width - 3, Height - 3);
        float radius = Theme.Dpi(this, 10);

        using (GraphicsPath path = Ui.Round(rect, radius))
        {
            // Active takes precedence over hover. An idle, inactive button draws no background,
            // only its glyph.
            if (Active)
            {
                using (var fill = new LinearGradientBrush(rect, Color.FromArgb(240, 48, 106), Color.FromArgb(194, 19, 74), 90f))
                    g.FillPath(fill, path);
                using (var edge = new Pen(Color.FromArgb(120, 255, 210, 222), 1f))
                    g.DrawPath(edge, path);
            }
            else if (hover)
            {
                using (var fill = new SolidBrush(Theme.Card2))
                    g.FillPath(fill, path);
                using (var edge = new Pen(Theme.Border, 1f))
                    g.DrawPath(edge, path);
            }

            // The glyph is sized from Width alone, so it is always a centred square half the
            // control's width.
            float size = Width * 0.5f;
            Icons.Draw(g, Glyph, new RectangleF((Width - size) / 2f, (Height - size) / 2f, size, size), Active ? Color.White : Theme.Text, 1.9f);
        }
    }

    protected override void OnMouseEnter(EventArgs e) { base.OnMouseEnter(e); hover = true; Invalidate(); }
    protected override void OnMouseLeave(EventArgs e) { base.OnMouseLeave(e); hover = false; Invalidate(); }
}

/// <summary>
/// Round colour swatch that shows a ring when hovered or selected.
/// </summary>
internal sealed class ColorDot : Control
{
    private bool hover, selected;

    /// <summary>
    /// Setting Swatch does not invalidate; only Selected does.
    /// </summary>
    public Color Swatch { get; set; }
    public bool Selected
    {
        get => selected;
        set { selected = value; Invalidate(); }
    }

    public ColorDot()
    {
        SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
        BackColor = Color.Transparent;
        Cursor = Cursors.Hand;
        TabStop = false;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        Graphics g = e.Graphics;
        Ui.Smooth(g);
        float pad = Theme.Dpi(this, 5);
        // The inset pad leaves room for the ring, which grows 0.7 × pad per side. With pad 5 the
        // ring is 3.5 px out, still inside the control.
        RectangleF rect = new RectangleF(pad, pad, Width - 2 * pad - 1, Height - 2 * pad - 1);
        using (var fill = new SolidBrush(Swatch))
            g.FillEllipse(fill, rect);
        using (var edge = new Pen(Color.FromArgb(90, 255, 255, 255), 1f))
            g.DrawEllipse(edge, rect);
        if (selected || hover)
        {
            RectangleF ring = RectangleF.Inflate(rect, pad * 0.7f, pad * 0.7f);
            // The selected ring is 2 px and white, but on very bright swatches (brightness above
            // 0.8, such as white) it switches to AccentLight. A ring shown only for hover is 1 px
            // and muted.
            using (var pen = new Pen(selected ? (Swatch.GetBrightness() > 0.8f ? Theme.AccentLight : Color.White) : Theme.Muted, selected ? 2f : 1f))
                g.DrawEllipse(pen, ring);
        }
    }

    protected override void OnMouseEnter(EventArgs e) { base.OnMouseEnter(e); hover = true; Invalidate(); }
    protected override void OnMouseLeave(EventArgs e) { base.OnMouseLeave(e); hover = false; Invalidate(); }
}

/// <summary>
/// Clickable rounded tile showing a thumbnail of the file at FilePath.
/// </summary>
internal sealed class ThumbTile : Control
{
    private readonly Bitmap? thumb;
    private bool hover;

    public string FilePath { get; }

    public ThumbTile(string filePath, Size size)
    {
        SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
        BackColor = Color.Transparent;
        FilePath = filePath;
        Size = size;
        Cursor = Cursors.Hand;
        TabStop = false;
        // The thumbnail is loaded once at the construction size, so later resizes stretch it. A
        // null result makes the tile draw a placeholder instead.
        thumb = Captures.Thumbnail(filePath, size);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        Graphics g = e.Graphics;
        Ui.Smooth(g);
        RectangleF rect = new RectangleF(2, 2, Width - 5, Height - 5);
        float radius = Theme.Dpi(this, 10);
        using (GraphicsPath path = Ui.Round(rect, radius))
        {
            // Clipping to the rounded path rounds the image corners. The clip is reset before the
            // border so the stroke is not cut off.
            g.SetClip(path);
            if (thumb != null) g.DrawImage(thumb, Rectangle.Round(rect));
            else
            {
                using (var fill = new SolidBrush(Theme.Card)) g.FillPath(fill, path);
                float size = rect.Height * 0.4f;
                Icons.Draw(g, IconKind.Picture, new RectangleF(rect.X + (rect.Width - size) / 2f, rect.Y + (rect.Height - size) / 2f, size, size), Theme.Muted, 1.8f);
            }
            g.ResetClip();
            // Hover is shown by the border's colour and thickness.
            using (var edge = new Pen(hover ? Theme.AccentLight : Theme.Border, hover ? 2f : 1f))
                g.DrawPath(edge, path);
        }
    }

    protected override void OnMouseEnter(EventArgs e) { base.OnMouseEnter(e); hover = true; Invalidate(); }
    protected override void OnMouseLeave(EventArgs e) { base.OnMouseLeave(e); hover = false; Invalidate(); }

    protected override void Dispose(bool disposing)
    {
        // The tile owns its thumbnail bitmap and disposes it with itself.
        if (disposing) thumb?.Dispose();
        base.Dispose(disposing);
    }
}

/// <summary>
/// Header strip with an icon badge, title, subtitle and an optional right-aligned status line.
/// </summary>
internal sealed class HeaderBar : Control
{
    /// <summary>
    /// Title, Subtitle and Glyph do not invalidate when set; only Status does.
    /// </summary>
    public string Title { get; set; } = "";
    public string Subtitle { get; set; } = "";
    public IconKind Glyph { get; set; }

    private string status = "";
    public string Status
    {
        get => status;
        // Null is stored as an empty string, which hides the status.
        set { status = value ?? ""; Invalidate(); }
    }

    public HeaderBar()
    {
        SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
        BackColor = Color.Transparent;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        Graphics g = e.Graphics;
        Ui.Smooth(g);

        int S(int px) => Theme.Dpi(this, px);

        // A 40 px badge sits 14 px from the left and is centred vertically. Title text starts at
        // 64, just past the badge's right edge at 54.
        RectangleF mark = new RectangleF(S(14), (Height - S(40)) / 2f, S(40), S(40));
        using (GraphicsPath path = Ui.Round(mark, S(10)))
        using (var fill = new SolidBrush(Theme.Card))
        {
            g.FillPath(fill, path);
            using (var edge = new Pen(Theme.Border, 1f))
                g.DrawPath(edge, path);
        }
        float glyph = S(22);
        Icons.Draw(g, Glyph, new RectangleF(mark.X + (mark.Width - glyph) / 2f, mark.Y + (mark.Height - glyph) / 2f, glyph, glyph), Theme.AccentLight, 2f);

        // The fonts are created on each paint and disposed right after it.
        using (Font title = Theme.UiFont(13f, FontStyle.Bold))
        using (Font sub = Theme.UiFont(9.5f, FontStyle.Regular))
        {
            SizeF titleSize = g.MeasureString(Title, title);
            // The title's bottom lands 4 px below the vertical centre, and the subtitle starts 2
            // px above that bottom, at Height/2 + 2.
            float y = Height / 2f - titleSize.Height + S(4);
            Ui.Text(g, Title, title, Theme.Text, S(64), y);
            Ui.Text(g, Subtitle, sub, Theme.Muted, S(66), y + titleSize.Height - S(2));

            if (status.Length > 0)
            {
                // Right-aligned on one line and trimmed with an ellipsis; skipped when less than
                // 40 px remain beside the title area.
                using (Font info = Theme.UiFont(9.5f, FontStyle.Regular))
                using (var fill = new SolidBrush(Theme.Muted))
                using (var fmt = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap })
                {
                    float reserve = S(360);
                    // The status box runs from 360 to Width − 16. For example, at Width 500 it is
                    // 124 px wide and drawn; at Width 400 it would be 24 px and is skipped.
                    if (Width - S(16) - reserve > S(40))
                        g.DrawString(status, info, fill, new RectangleF(reserve, 0, Width - S(16) - reserve, Height), fmt);
                }
            }
        }
    }
}

/// <summary>
/// ToolStrip renderer that paints menus with the Theme palette through a custom professional colour
/// table.
/// </summary>
internal sealed class DarkMenuRenderer : ToolStripProfessionalRenderer
{
    private sealed class DarkMenuColors : ProfessionalColorTable
    {
        public override Color ToolStripDropDownBackground => Theme.Surface;
        public override Color ImageMarginGradientBegin => Theme.Surface;
        public override Color ImageMarginGradientEnd => Theme.Surface;
        public override Color ImageMarginGradientMiddle => Theme.Surface;
        public override Color MenuBorder => Theme.Border;
        public override Color MenuItemBorder => Theme.Border;
        public override Color MenuItemSelected => Theme.Card2;
        public override Color MenuItemSelectedGradientBegin => Theme.Card2;
        public override Color MenuItemSelectedGradientEnd => Theme.Card2;
        public override Color MenuItemPressedGradientBegin => Theme.Card;
        public override Color MenuItemPressedGradientEnd => Theme.Card;
        public override Color SeparatorDark => Theme.Border;
        public override Color SeparatorLight => Theme.Surface;
        // Checked items use the accent colour behind their check mark.
        public override Color CheckBackground => Theme.Accent;
        public override Color CheckSelectedBackground => Theme.Accent;
        public override Color CheckPressedBackground => Theme.Accent;
    }

    // Menu text and arrows take their colours from the dark palette.
    protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
    {
        // Disabled items are drawn in the muted colour.
        e.TextColor = e.Item.Enabled ? Theme.Text : Theme.Muted;
        base.OnRenderItemText(e);
    }

    protected override void OnRenderArrow(ToolStripArrowRenderEventArgs e)
    {
        e.ArrowColor = Theme.Text;
        base.OnRenderArrow(e);
    }

    public DarkMenuRenderer() : base(new DarkMenuColors())
    {
        // With RoundedEdges off, menus are drawn with square corners.
        RoundedEdges = false;
    }
}
