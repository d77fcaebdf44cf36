/*
 * Runs the editor window for a captured picture: the user picks a tool and colour, drags on the
 * canvas to build shapes, and each finished shape is appended to an ordered list that Render
 * replays over the untouched base image. A cached rendering is painted and thrown away by
 * DrawingsChanged whenever the list changes, so the next paint rebuilds it. Undo and redo move
 * shapes between the shape list and a redo stack. Copy, save, share and text reading each take a
 * fresh Render, so exports always include every committed shape, with blurred areas already
 * pixelated.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using static ScreenGo.Ui;

namespace ScreenGo;

/// <summary>
/// The editor for a captured picture: draw and highlight, hide private information with a blur,
/// undo or redo, and copy, share or save the result.
/// </summary>
internal sealed class EditorForm : DarkForm
{
    /// <summary>
    /// Colours offered as dots in the bottom bar; the first one is the starting colour.
    /// </summary>
    private static readonly Color[] Palette =
    [
        Color.FromArgb(225, 29, 72), Color.FromArgb(250, 204, 21), Color.FromArgb(34, 197, 94),
        Color.FromArgb(59, 130, 246), Color.White, Color.Black
    ];

    /// <summary>
    /// Rail buttons from top to bottom, in this order; LayoutRail spaces them by their index here.
    /// </summary>
    private static readonly (Tool Tool, IconKind Icon, string Tip)[] ToolList =
    [
        (Tool.Pen, IconKind.Pen, "Pen"),
        (Tool.Arrow, IconKind.Arrow, "Arrow"),
        (Tool.Line, IconKind.Line, "Line"),
        (Tool.Box, IconKind.Rect, "Rectangle"),
        (Tool.Ellipse, IconKind.Ellipse, "Circle"),
        (Tool.Marker, IconKind.Marker, "Highlighter"),
        (Tool.Text, IconKind.Text, "Text"),
        (Tool.Blur, IconKind.Blur, "Blur private info")
    ];

    /// <summary>
    /// Left unchanged by drawing; the editor disposes it in FormClosed.
    /// </summary>
    private readonly Bitmap baseImage;
    private readonly Settings settings;

    private readonly HeaderBar header;
    private readonly CanvasHost host;
    private readonly DoubleBufferedPanel canvas;
    private readonly GlassPanel bottom;
    private readonly GlowButton copyText, copy, share, save;
    private readonly GlassPanel rail;

    /// <summary>
    /// Committed shapes in drawing order, which matters because a blur pixelates whatever earlier
    /// shapes left beneath it.
    /// </summary>
    private readonly List<Shape> shapes = new();
    /// <summary>
    /// Shapes taken off by Undo, newest last; a new shape clears it.
    /// </summary>
    private readonly List<Shape> redo = new();
    private readonly Dictionary<Tool, IconButton> toolButtons = new();
    private readonly List<ColorDot> dots = new();
    private readonly ToolTip tips = new();

    private string? filePath;
    /// <summary>
    /// Last full rendering, built lazily on paint and thrown away whenever the shapes change.
    /// </summary>
    private Bitmap? cache;
    /// <summary>
    /// Set by every change to the shapes and cleared only by a successful Save.
    /// </summary>
    private bool dirty;

    private Tool tool = Tool.Arrow;
    /// <summary>
    /// The shape under the mouse while dragging, not yet in the shape list; null when no drag is in
    /// progress.
    /// </summary>
    private Shape? current;
    private Color color;

    public EditorForm(Bitmap image, Settings settings, string? filePath)
    {
        baseImage = image;
        this.settings = settings;
        this.filePath = filePath;
        color = Palette[0];

        Text = "ScreenGo";
        KeyPreview = true;
        StartPosition = FormStartPosition.CenterScreen;
        Padding = new Padding(S(10), 0, S(10), S(8));

        // header
        header = new HeaderBar
        {
            Dock = DockStyle.Top,
            Height = S(64),
            Glyph = IconKind.Pen,
            Title = "Edit & Annotate",
            Subtitle = "Highlight, draw, and edit with ease.",
            Status = filePath is null ? "Copied to clipboard" : "Copied to clipboard · saved to " + ShortFolder()
        };

        // tool rail on the right
        rail = new GlassPanel { Dock = DockStyle.Right, Width = S(64), Inset = S(6), Radius = 14 };
        foreach (var (tool, icon, tip) in ToolList)
        {
            var button = new IconButton { Glyph = icon };
            button.Click += (_, _) => SelectTool(tool);
            tips.SetToolTip(button, tip);
            toolButtons[tool] = button;
            rail.Controls.Add(button);
        }

        rail.Resize += (_, _) => LayoutRail();

        // bottom bar with the colours and the save actions
        bottom = new GlassPanel { Dock = DockStyle.Bottom, Height = S(76), Inset = S(6), Radius = 16 };
        // Dots are 34 wide and start 36 apart from x = 22, so with S(n) taken as n, the sixth dot
        // starts at 202, and after the loop and the 14 gap the undo button sits at 252 and redo at
        // 294.
        var x = S(22);
        foreach (var paletteColor in Palette)
        {
            var dot = new ColorDot
            {
                Swatch = paletteColor,
                Size = new Size(S(34), S(34)),
                Location = new Point(x, (S(76) - S(34)) / 2)
            };
            dot.Click += (_, _) => SelectColor(paletteColor);
            dots.Add(dot);
            bottom.Controls.Add(dot);
            x += S(36);
        }

        x += S(14);
        var undoButton = new IconButton { Glyph = IconKind.Undo, Size = new Size(S(38), S(38)), Location = new Point(x, (S(76) - S(38)) / 2) };
        undoButton.Click += (_, _) => Undo();
        tips.SetToolTip(undoButton, "Undo (Ctrl+Z)");
        x += S(42);
        var redoButton = new IconButton { Glyph = IconKind.Redo, Size = new Size(S(38), S(38)), Location = new Point(x, (S(76) - S(38)) / 2) };
        redoButton.Click += (_, _) => Redo();
        tips.SetToolTip(redoButton, "Redo (Ctrl+Y)");
        bottom.Controls.Add(undoButton);
        bottom.Controls.Add(redoButton);

        copyText = ActionButton("Copy text", IconKind.TextScan, false);
        copyText.Click += async (_, _) => await CopyTextAsync();
        tips.SetToolTip(copyText, "Read the text on the screenshot and copy it");

        copy = ActionButton("Copy", IconKind.Copy, false);
        copy.Click += (_, _) => CopyImage(false);

        share = ActionButton("Share", IconKind.Share, false);
        share.Click += (_, _) => ShowShareMenu();

        save = ActionButton("Save", IconKind.Save, true);
        save.Click += (_, _) => Save();

        bottom.Controls.AddRange([copyText, copy, share, save]);

        // the canvas, with the image in the middle of its host
        canvas = new DoubleBufferedPanel
        {
            Size = image.Size,
            BackColor = Color.Black,
            Cursor = Cursors.Cross
        };
        canvas.Paint += Canvas_Paint;
        canvas.MouseDown += Canvas_MouseDown;
        canvas.MouseMove += Canvas_MouseMove;
        canvas.MouseUp += Canvas_MouseUp;

        host = new CanvasHost { Dock = DockStyle.Fill, Picture = canvas };
        host.Controls.Add(canvas);
        host.Resize += (_, _) => CenterCanvas();
        bottom.Resize += (_, _) => LayoutActions();

        // Added before the bottom bar and header, so those two are docked first and take the full
        // width, with the rail and canvas host sharing what remains.
        var ad = new AdBanner();

        // order added matters for docking: the centre fills what is left over
        Controls.Add(host);
        Controls.Add(rail);
        Controls.Add(ad);
        Controls.Add(bottom);
        Controls.Add(header);

        // Syncs the rail highlight and cursor with the initial tool field.
        SelectTool(Tool.Arrow);
        SelectColor(color);

        // open roughly the size of the picture if the screen allows, so it is big enough
        // to draw and still has room to breathe around the toolbox
        var screen = Screen.FromPoint(Cursor.Position).WorkingArea;
        // With S(n) taken as n, a 1920x1080 picture on a 1920x1040 working area prefers 2080x1380
        // and is cut to 1804x977, which is 94 percent of the screen.
        var preferredWidth = Math.Max(S(1000), image.Width + S(160));
        var preferredHeight = Math.Max(S(640), image.Height + S(300));
        MinimumSize = new Size(Math.Min(S(900), screen.Width), Math.Min(S(580), screen.Height));
        Size = new Size(
            Math.Min(preferredWidth, (int)(screen.Width * 0.94)),
            Math.Min(preferredHeight, (int)(screen.Height * 0.94)));

        // Layout waits for Load, when the docked panels have their final sizes.
        Load += (_, _) =>
        {
            LayoutRail();
            LayoutActions();
            CenterCanvas();
            ad.LoadAsync();
        };
        // a picture that was saved as a file keeps any change made while the editor was open
        FormClosing += (_, _) =>
        {
            // Only when the capture already has a file; an unsaved capture closes without writing
            // anything.
            if (dirty && filePath is not null) Save();
        };

        FormClosed += (_, _) =>
        {
            // The editor owns the bitmap it was given and releases it here.
            cache?.Dispose();
            baseImage.Dispose();
        };

        // the picture is put on the clipboard as soon as the editor opens
        CopyImage(silent: true);
    }

    /// <summary>
    /// Widens the button to its text plus a padding, which is larger for the primary button.
    /// </summary>
    private GlowButton ActionButton(string text, IconKind icon, bool primary)
    {
        var button = new GlowButton { Text = text, Glyph = icon, Primary = primary };
        button.FitWidth(primary ? S(54) : S(42));
        return button;
    }

    /// <summary>
    /// Places the buttons right to left from 18 in from the edge with 8 between them, letting the
    /// primary Save reach 6 further right. With S(n) taken as n, a 1000-wide bar and a 120-wide
    /// Save give Save x = 868 and the next right edge 866.
    /// </summary>
    private void LayoutActions()
    {
        var x = bottom.Width - S(18);
        foreach (var button in new[] { save, share, copy, copyText })
        {
            var extra = button.Primary ? S(6) : 0;
            button.Location = new Point(x - button.Width + extra, (bottom.Height - button.Height) / 2);
            x = button.Left + extra - S(8);
        }
    }

    private void LayoutRail()
    {
        if (rail is null) return;
        const int step = 42;
        // Each slot is the rail height less 28 split over the tools, held between 26 and 42. With
        // S(n) taken as n, a 500 high rail gives 59, cut to 42, with 38-pixel icons at y = 16, 58,
        // 100; a 300 high rail gives 34 with 30-pixel icons.
        var size = Math.Min(S(step), Math.Max(S(26), (rail.Height - S(28)) / ToolList.Length));
        var iconSize = Math.Min(S(38), size - S(4));
        var first = S(16);
        for (var i = 0; i < ToolList.Length; i++)
        {
            var button = toolButtons[ToolList[i].Tool];
            button.Size = new Size(iconSize, iconSize);
            button.Location = new Point((rail.Width - iconSize) / 2, first + i * size);
        }
    }

    /// <summary>
    /// Centres the canvas while it fits with an 18 margin on each side, and otherwise pins it at
    /// the margin, shifted by the scroll position, so the host can scroll over it.
    /// </summary>
    private void CenterCanvas()
    {
        var margin = S(18);
        var size = host.ClientSize;
        // With a 1000-wide host, an 800-wide canvas fits (836 < 1000) and sits at x = 100; a
        // 990-wide canvas does not and starts at 18 plus the horizontal scroll offset, which
        // WinForms gives as zero or negative.
        var left = canvas.Width + 2 * margin < size.Width ? (size.Width - canvas.Width) / 2 : margin + host.AutoScrollPosition.X;
        var top = canvas.Height + 2 * margin < size.Height ? (size.Height - canvas.Height) / 2 : margin + host.AutoScrollPosition.Y;
        canvas.Location = new Point(left, top);
        host.AutoScrollMargin = new Size(margin, margin);
        host.Invalidate();
    }

    /// <summary>
    /// Shortens the folder for the status line. With the Pictures folder at P and the file in
    /// P\Shots, it returns "Pictures\Shots"; a folder elsewhere is shown in full, and with no file
    /// path the save folder from the settings is used.
    /// </summary>
    private string ShortFolder()
    {
        var pictures = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
        var folder = Path.GetDirectoryName(filePath) ?? settings.SaveFolder;
        return pictures.Length > 0 && folder.StartsWith(pictures, StringComparison.OrdinalIgnoreCase)
            ? "Pictures" + folder[pictures.Length..]
            : folder;
    }

    private void SelectTool(Tool selected)
    {
        tool = selected;
        foreach (var (chosen, button) in toolButtons) button.Active = chosen == selected;
        canvas.Cursor = selected == Tool.Text ? Cursors.IBeam : Cursors.Cross;
    }

    private void SelectColor(Color selected)
    {
        color = selected;
        // Compared by ARGB value, because Color equality also compares names and a named colour
        // would not match an equal unnamed one.
        foreach (var dot in dots) dot.Selected = dot.Swatch.ToArgb() == selected.ToArgb();
    }

    /// <summary>
    /// Skips the update once the header is disposed, as can happen when text reading finishes after
    /// the window has closed.
    /// </summary>
    private void SetStatus(string text)
    {
        if (!header.IsDisposed)
        {
            header.Status = text;
        }
    }

    /// <summary>Paints the cached rendering, the shape being drawn right now and the blur selection.</summary>
    private void Canvas_Paint(object? sender, PaintEventArgs e)
    {
        // Rebuilt here after any change, so a string of changes costs only one render at the next
        // paint.
        cache ??= Render();
        var g = e.Graphics;
        g.DrawImage(cache, 0, 0, cache.Width, cache.Height);
        if (current is null) return;

        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.TextRenderingHint = TextRenderingHint.AntiAlias;
        // While dragging, a blur is only outlined; its pixelation first shows once it is committed
        // and the cache is rendered again.
        if (current.Kind == Tool.Blur)
        {
            using var pen = new Pen(Theme.AccentLight, 2f) { DashStyle = DashStyle.Dash };
            g.DrawRectangle(pen, RectOf(current));
        }
        else
        {
            // Draws straight on the screen over the cache; the target bitmap is only read by the
            // blur case, which never reaches here.
            DrawShape(g, cache, current);
        }
    }

    /// <summary>Marks the picture as changed and redraws it fully (rendering everything again).</summary>
    private void DrawingsChanged()
    {
        cache?.Dispose();
        cache = null;
        dirty = true;
        canvas.Invalidate();
    }

    /// <summary>
    /// Text is placed at once from a prompt on a single click; every other tool starts a drag that
    /// ends in Canvas_MouseUp.
    /// </summary>
    private void Canvas_MouseDown(object? sender, MouseEventArgs e)
    {
        if (e.Button != MouseButtons.Left) return;
        var p = Clamp(e.Location);
        if (tool == Tool.Text)
        {
            var text = TextPrompt.Ask(this);
            if (!string.IsNullOrWhiteSpace(text))
            {
                var shape = new Shape { Kind = Tool.Text, Color = color, Label = text };
                shape.Points.Add(p);
                AddShape(shape);
            }

            return;
        }

        current = new Shape { Kind = tool, Color = color };
        current.Points.Add(p);
        // Shapes other than the pen get a second point for the moving end, which MouseMove
        // overwrites and RectOf reads.
        if (tool != Tool.Pen) current.Points.Add(p);
        // Capturing the mouse keeps move and up events coming when the drag leaves the canvas.
        canvas.Capture = true;
    }

    private void Canvas_MouseMove(object? sender, MouseEventArgs e)
    {
        if (current is null) return;
        var p = Clamp(e.Location);
        if (current.Kind == Tool.Pen)
        {
            current.Points.Add(p);
        }
        else
        {
            current.Points[1] = p;
        }

        canvas.Invalidate();
    }

    private void Canvas_MouseUp(object? sender, MouseEventArgs e)
    {
        if (current is null) return;
        var shape = current;
        current = null;
        canvas.Capture = false;

        var start = shape.Points[0];
        var finish = shape.Points[^1];
        // Drags shorter than 4 pixels, counted across plus down, are dropped as stray clicks: from
        // (10,10) to (12,11) is 3, so nothing is added. A pen stroke is kept whatever its length.
        var moved = Math.Abs(start.X - finish.X) + Math.Abs(start.Y - finish.Y) >= 4;
        if (shape.Kind == Tool.Pen || moved)
        {
            AddShape(shape);
        }
        else
        {
            canvas.Invalidate();
        }
    }

    /// <summary>
    /// Any new shape ends the redo history.
    /// </summary>
    private void AddShape(Shape shape)
    {
        shapes.Add(shape);
        redo.Clear();
        DrawingsChanged();
    }

    /// <summary>
    /// Keeps points inside the picture, so shapes never start or end outside it.
    /// </summary>
    private Point Clamp(Point p) => new(
        Math.Clamp(p.X, 0, baseImage.Width - 1),
        Math.Clamp(p.Y, 0, baseImage.Height - 1));

    /// <summary>
    /// Normalises the two points, so a drag in any direction gives a rectangle with positive size.
    /// </summary>
    private static Rectangle RectOf(Shape s)
    {
        var a = s.Points[0];
        var b = s.Points[1];
        return Rectangle.FromLTRB(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
    }

    /// <summary>The picture plus everything drawn on it, at the real picture size.</summary>
    private Bitmap Render()
    {
        // A new 32-bit bitmap each call; the caller owns and disposes it, apart from CopyImage.
        var result = new Bitmap(baseImage.Width, baseImage.Height, PixelFormat.Format32bppArgb);
        using var g = Graphics.FromImage(result);
        g.DrawImage(baseImage, 0, 0, baseImage.Width, baseImage.Height);
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.TextRenderingHint = TextRenderingHint.AntiAlias;
        foreach (var shape in shapes) DrawShape(g, result, shape);
        return result;
    }

    private static void DrawShape(Graphics g, Bitmap target, Shape s)
    {
        switch (s.Kind)
        {
            case Tool.Pen:
            {
                using var pen = new Pen(s.Color, 4f)
                {
                    StartCap = LineCap.Round,
                    EndCap = LineCap.Round,
                    LineJoin = LineJoin.Round
                };
                if (s.Points.Count > 1)
                    g.DrawLines(pen, s.Points.ToArray());
                else
                {
                    using var brush = new SolidBrush(s.Color);
                    // A single-point stroke becomes a 4-pixel dot, because DrawLines needs at
                    // least two points.
                    g.FillEllipse(brush, s.Points[0].X - 2, s.Points[0].Y - 2, 4, 4);
                }

                break;
            }
            case Tool.Arrow:
            {
                // The cap size scales with the pen width and the cap is filled, giving a solid
                // head.
                using var cap = new AdjustableArrowCap(3.5f, 3.5f, true);
                using var pen = new Pen(s.Color, 5f)
                {
                    StartCap = LineCap.Round,
                    CustomEndCap = cap
                };
                g.DrawLine(pen, s.Points[0], s.Points[1]);
                break;
            }
            case Tool.Line:
            {
                using var pen = new Pen(s.Color, 4f) { StartCap = LineCap.Round, EndCap = LineCap.Round };
                g.DrawLine(pen, s.Points[0], s.Points[1]);
                break;
            }
            case Tool.Box:
            {
                using var pen = new Pen(s.Color, 4f) { LineJoin = LineJoin.Round };
                g.DrawRectangle(pen, RectOf(s));
                break;
            }
            case Tool.Ellipse:
            {
                using var pen = new Pen(s.Color, 4f);
                g.DrawEllipse(pen, RectOf(s));
                break;
            }
            case Tool.Marker:
            {
                // Alpha 90 out of 255 keeps the picture visible through the highlight.
                using var brush = new SolidBrush(Color.FromArgb(90, s.Color));
                g.FillRectangle(brush, RectOf(s));
                break;
            }
            case Tool.Text:
            {
                using var font = new Font("Segoe UI", 26f, FontStyle.Bold, GraphicsUnit.Pixel);
                using var shadow = new SolidBrush(Color.FromArgb(160, 0, 0, 0));
                using var brush = new SolidBrush(s.Color);
                var origin = s.Points[0];
                // The shadow is drawn first, offset 1.5 pixels down and right, so the text stays
                // readable on light and dark areas.
                g.DrawString(s.Label, font, shadow, origin.X + 1.5f, origin.Y + 1.5f);
                g.DrawString(s.Label, font, brush, origin.X, origin.Y);
                break;
            }
            case Tool.Blur:
            {
                // pixelate the part of the picture that is already behind the shape, it is what
                // hides private information while everything around stays readable
                var bounds = Rectangle.Intersect(RectOf(s), new Rectangle(0, 0, target.Width, target.Height));
                // Areas thinner than 2 pixels, including a drag that lies fully outside the image,
                // are skipped.
                if (bounds.Width >= 2 && bounds.Height >= 2)
                {
                    // Pending drawing is written out first, so the pixels cloned from the target
                    // include earlier shapes.
                    g.Flush(FlushIntention.Sync);
                    Pixelate(g, target, bounds);
                }

                break;
            }
        }
    }

    /// <summary>Covers an area with a rough grid of the colours found in it, so the writing gets hidden.</summary>
    private static void Pixelate(Graphics g, Bitmap target, Rectangle area)
    {
        // Cells are an eighth of the shorter side but at least 8 pixels. A 200x100 area uses
        // 12-pixel cells, shrunk to 16x8; a 20x10 area uses 8-pixel cells, 2x1.
        var size = Math.Max(8, Math.Min(area.Width, area.Height) / 8);
        var cellsWide = Math.Max(1, area.Width / size);
        var cellsHigh = Math.Max(1, area.Height / size);

        using var part = target.Clone(area, PixelFormat.Format32bppArgb);
        using var small = new Bitmap(cellsWide, cellsHigh, PixelFormat.Format32bppArgb);
        using (var shrink = Graphics.FromImage(small))
        {
            shrink.InterpolationMode = InterpolationMode.HighQualityBilinear;
            shrink.DrawImage(part, 0, 0, cellsWide, cellsHigh);
        }

        var oldMode = g.InterpolationMode;
        var oldOffset = g.PixelOffsetMode;
        var oldSmoothing = g.SmoothingMode;
        // Nearest neighbour with half-pixel offset enlarges each cell as a hard-edged block; the
        // modes are put back after, since the same Graphics draws the shapes that follow.
        g.InterpolationMode = InterpolationMode.NearestNeighbor;
        g.PixelOffsetMode = PixelOffsetMode.Half;
        g.SmoothingMode = SmoothingMode.None;
        g.DrawImage(small, area);
        g.InterpolationMode = oldMode;
        g.PixelOffsetMode = oldOffset;
        g.SmoothingMode = oldSmoothing;
    }

    /// <summary>
    /// Moves the newest shape onto the redo stack; Redo reverses this, so a run of undos is redone
    /// newest first.
    /// </summary>
    private void Undo()
    {
        if (shapes.Count == 0) return;
        redo.Add(shapes[^1]);
        shapes.RemoveAt(shapes.Count - 1);
        DrawingsChanged();
    }

    private void Redo()
    {
        if (redo.Count == 0) return;
        shapes.Add(redo[^1]);
        redo.RemoveAt(redo.Count - 1);
        DrawingsChanged();
    }

    private void CopyImage(bool silent)
    {
        try
        {
            // Not disposed: under Mono the clipboard keeps this very bitmap and reads it on paste.
            var result = Render();
            Clipboard.SetImage(result);
            if (!silent) SetStatus("Image copied to clipboard");
        }
        catch
        {
            SetStatus("Could not copy: the clipboard is busy, try again");
        }
    }

    /// <summary>Saves over the original file, or saves it into the save folder when it is new.</summary>
    private bool Save()
    {
        try
        {
            // The first save of an unsaved capture fixes its path, and later saves overwrite that
            // file.
            filePath ??= Captures.NewFilePath(settings);
            using var result = Render();
            Captures.Write(result, filePath);
            dirty = false;
            SetStatus("Saved to " + ShortFolder());
            return true;
        }
        catch (Exception ex)
        {
            SetStatus("Could not save: " + ex.Message);
            return false;
        }
    }

    private void SaveAs()
    {
        using var dialog = new SaveFileDialog
        {
            Filter = "PNG image|*.png|JPEG image|*.jpg",
            FileName = $"ScreenGo_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}",
            InitialDirectory = settings.SaveFolder,
            DefaultExt = "png",
            AddExtension = true
        };
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        try
        {
            using var result = Render();
            Captures.Write(result, dialog.FileName);
            SetStatus("Saved: " + dialog.FileName);
        }
        catch (Exception ex)
        {
            SetStatus("Could not save: " + ex.Message);
        }
    }

    /// <summary>How to pass the picture on, copied as an image or as a file to paste anywhere.</summary>
    private void ShowShareMenu()
    {
        var menu = Ui.Menu();
        menu.Items.Add("Copy image", null, (_, _) => CopyImage(false));
        menu.Items.Add("Copy file (paste into any chat or email)", null, (_, _) =>
        {
            // Saving first makes the file on disk match the edits and sets filePath, which the
            // clipboard entry needs.
            if (!Save()) return;
            try
            {
                Clipboard.SetFileDropList(new System.Collections.Specialized.StringCollection { filePath! });
                SetStatus("File copied: paste it into a chat, email or folder");
            }
            catch
            {
                SetStatus("Could not copy: the clipboard is busy, try again");
            }
        });
        menu.Items.Add("Show in folder", null, (_, _) =>
        {
            if (Save()) HomeForm.ShowInFolder(filePath!);
        });
        menu.Items.Add(new ToolStripSeparator());
        menu.Items.Add("Save as…", null, (_, _) => SaveAs());
        // Disposal is queued with BeginInvoke, so the menu is not disposed while its own event is
        // still running.
        menu.Closed += (_, _) => BeginInvoke(menu.Dispose);
        // Opens upward and to the left from the top centre of the Share button.
        menu.Show(share, new Point(share.Width / 2, 0), ToolStripDropDownDirection.AboveLeft);
    }

    /// <summary>Reads the text on the screenshot and puts it on the clipboard.</summary>
    private async Task CopyTextAsync()
    {
        SetStatus("Reading text…");
        try
        {
            string text;
            // Reads from the rendering, so drawn text is included and blurred areas are read as
            // pixelated; the bitmap is disposed as soon as recognition returns.
            using (var picture = Render())
            {
                text = await OcrService.RecognizeAsync(picture);
            }

            if (string.IsNullOrWhiteSpace(text))
            {
                SetStatus("No text found in this screenshot");
                return;
            }

            Clipboard.SetText(text);
            SetStatus($"Text copied to clipboard ({text.Length} characters)");
            using var result = new OcrResultForm(text);
            result.ShowDialog(this);
        }
        catch (Exception ex)
        {
            SetStatus("Could not read text: " + ex.Message);
        }
    }

    /// <summary>
    /// With KeyPreview on, the form sees these shortcuts before any child control.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
        // Ctrl+Shift+Z is tested before plain Ctrl+Z, so it redoes; Escape closes the window, and
        // the close handler saves first if the capture has a file.
        if (e.Control && e.KeyCode == Keys.C) { CopyImage(false); e.Handled = true; }
        else if (e.Control && e.KeyCode == Keys.S) { Save(); e.Handled = true; }
        else if (e.Control && (e.KeyCode == Keys.Y || (e.Shift && e.KeyCode == Keys.Z))) { Redo(); e.Handled = true; }
        else if (e.Control && e.KeyCode == Keys.Z) { Undo(); e.Handled = true; }
        else if (e.KeyCode == Keys.Escape) { Close(); e.Handled = true; }
        base.OnKeyDown(e);
    }

    /// <summary>A drawn shape.</summary>
    private sealed class Shape
    {
        public Tool Kind;
        public Color Color;
        public string? Label;
        public List<Point> Points = new();
    }

    private enum Tool { Pen, Arrow, Line, Box, Ellipse, Marker, Text, Blur }
}
