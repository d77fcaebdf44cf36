/*
 * Shows the app's home window on top of DarkForm: a hero panel holding the capture button, and a
 * recent panel holding a folder button, an empty-state label and a single row of thumbnail tiles.
 * Every time the window is activated, LoadRecent asks Captures.Recent for up to five files and
 * rebuilds the tiles only when the list or a file's write time has changed. Left-clicking a tile
 * calls the openFile callback, and its context menu opens, reveals or deletes the file, with a
 * delete triggering a deferred reload. A user close hides the window and raises HiddenToTray
 * instead of closing it.
 */
using System.Diagnostics;

namespace ScreenGo;

/// <summary>
/// The home window: a hero card with the capture button, a glass bar with the
/// recent capture thumbnails, and a folder button in its corner.
/// </summary>
sealed class HomeForm : DarkForm
{
    readonly Settings settings;
    readonly Action<string> openFile;
    readonly GlassPanel recent;
    readonly FlowLayoutPanel thumbs;
    readonly Label empty;
    readonly ToolTip tips = new ToolTip();
    /// <summary>
    /// Signature of the tiles last built: each path followed by its last-write ticks, joined with
    /// "|". It starts null, so the first activation never matches and always builds.
    /// </summary>
    string? shownFiles;

    public event EventHandler? HiddenToTray;

    public HomeForm(Settings settings, Action capture, Action<string> openFile)
    {
        this.settings = settings;
        this.openFile = openFile;

        Text = "ScreenGo";
        FormBorderStyle = FormBorderStyle.FixedSingle;
        MaximizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        ClientSize = new Size(S(820), S(650));

        var hero = new HeroPanel { Glow = true, Bounds = new Rectangle(S(16), S(84), ClientSize.Width - S(32), S(282)) };
        var take = new GlowButton { Text = "Take Screenshot", Glyph = IconKind.Camera, Primary = true, Font = Theme.UiFont(12f, FontStyle.Bold) };
        take.FitWidth(S(72));
        take.Location = new Point((hero.Width - take.Width) / 2, S(152));
        take.Click += (_, _) => capture();
        hero.Controls.Add(take);

        recent = new RecentPanel { Bounds = new Rectangle(S(26), S(380), ClientSize.Width - S(52), ClientSize.Height - S(380) - S(22)) };
        var folder = new IconButton { Glyph = IconKind.Folder, Size = new Size(S(40), S(40)) };
        folder.Location = new Point(recent.Width - S(56), S(16));
        folder.Click += (_, _) => OpenFolder();
        tips.SetToolTip(folder, "Open screenshots folder");

        // WrapContents is off, so tiles stay in one row instead of wrapping onto a second.
        thumbs = new FlowLayoutPanel
        {
            Location = new Point(S(14), S(78)),
            Size = new Size(recent.Width - S(28), recent.Height - S(90)),
            BackColor = Color.Transparent,
            WrapContents = false,
            Margin = Padding.Empty,
        };
        empty = new Label
        {
            Text = "No screenshots yet. Press PrtScn or click Take Screenshot.",
            ForeColor = Theme.Muted,
            BackColor = Color.Transparent,
            AutoSize = true,
            Location = new Point(S(22), S(112)),
            Visible = false,
        };
        // Controls added first sit on top in the z-order, so the empty label is drawn above the
        // thumbnail strip, whose area it overlaps.
        recent.Controls.Add(folder);
        recent.Controls.Add(empty);
        recent.Controls.Add(thumbs);

        Controls.Add(hero);
        Controls.Add(recent);
        // Reloading on activation picks up captures saved while the window was hidden or in the
        // background, and the key check in LoadRecent keeps repeat activations cheap.
        Activated += (_, _) => LoadRecent();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        var g = e.Graphics;
        Ui.Smooth(g);

        using var icon = new Icon(Theme.AppIcon, S(48), S(48));
        g.DrawIcon(icon, new Rectangle(S(28), S(20), S(48), S(48)));
        using var title = Theme.UiFont(22f, FontStyle.Bold);
        using var sub = Theme.UiFont(11f, FontStyle.Regular);
        float x = S(88);
        Ui.Text(g, "SCREEN", title, Theme.Text, x, S(12));
        // GO starts right after the measured width of SCREEN plus a small gap, so the two colored
        // halves read as one word.
        x += g.MeasureString("SCREEN", title).Width + S(2);
        Ui.Text(g, "GO", title, Theme.AccentLight, x, S(12));
        Ui.Text(g, "Capture Anything", sub, Theme.Muted, S(91), S(50));
    }

    void LoadRecent()
    {
        // Rebuilds the strip from the newest files. If one file is overwritten, its ticks change,
        // the key differs and every tile is rebuilt. If nothing changed and the strip still holds
        // one tile per file, the method returns at once.
        var files = Captures.Recent(settings, 5);
        var key = string.Join("|", files.Select(f => f + File.GetLastWriteTimeUtc(f).Ticks));
        if (key == shownFiles && thumbs.Controls.Count == files.Count)
        {
            return;
        }

        shownFiles = key;
        // The tiles are copied out before Clear so the collection isn't changed while being
        // iterated. Clear only detaches them, so each tile and its own context menu are disposed
        // by hand.
        var old = thumbs.Controls.Cast<Control>().ToList();
        thumbs.Controls.Clear();
        foreach (var control in old)
        {
            control.ContextMenuStrip?.Dispose();
            control.Dispose();
        }

        empty.Visible = files.Count == 0;
        var tileSize = new Size(S(136), S(92));
        foreach (var file in files)
        {
            var tile = new ThumbTile(file, tileSize) { Margin = new Padding(S(4)) };
            // Each foreach iteration has its own file variable, so every tile's handlers open its
            // own path. Only the left button opens, leaving right click to the context menu.
            tile.MouseClick += (_, e) => { if (e.Button == MouseButtons.Left) openFile(file); };
            tile.ContextMenuStrip = TileMenu(file);
            tips.SetToolTip(tile, Path.GetFileName(file));
            thumbs.Controls.Add(tile);
        }
    }

    ContextMenuStrip TileMenu(string file)
    {
        var menu = Ui.Menu();
        menu.Items.Add("Open", null, (_, _) => openFile(file));
        menu.Items.Add("Show in folder", null, (_, _) => ShowInFolder(file));
        menu.Items.Add(new ToolStripSeparator());
        menu.Items.Add("Delete", null, (_, _) =>
        {
            // A failed delete is ignored and the list is reloaded either way, so the tiles follow
            // whatever is on disk.
            try { File.Delete(file); } catch { }
            // Let this handler unwind first: LoadRecent disposes these very tiles.
            BeginInvoke(new Action(LoadRecent));
        });
        return menu;
    }

    void OpenFolder()
    {
        try
        {
            // Creating the folder first lets the shell open it even before any capture has been
            // saved. Failures to open are ignored.
            Directory.CreateDirectory(settings.SaveFolder);
            Process.Start(new ProcessStartInfo(settings.SaveFolder) { UseShellExecute = true });
        }
        catch { }
    }

    public static void ShowInFolder(string file)
    {
        // Explorer's /select switch opens the containing folder with the file highlighted, and the
        // path is quoted so spaces in it survive.
        try { Process.Start("explorer.exe", "/select,\"" + file + "\""); }
        catch { }
    }

    /// <summary>
    /// Other close reasons, such as Windows shutting down or Application.Exit, fall through and
    /// close the form normally.
    /// </summary>
    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // X hides to the tray; the app keeps running.
        if (e.CloseReason == CloseReason.UserClosing)
        {
            e.Cancel = true;
            Hide();
            HiddenToTray?.Invoke(this, EventArgs.Empty);
        }

        base.OnFormClosing(e);
    }

    sealed class HeroPanel : GlassPanel
    {
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            Ui.Smooth(g);

            var cr = CardRect;
            float badge = S(58);
            var br = new RectangleF(cr.X + (cr.Width - badge) / 2f, cr.Y + S(26), badge, badge);
            Ui.Glow(g, br, S(14), Theme.Accent, S(14), 45);
            Icons.Draw(g, IconKind.Camera, br, Theme.AccentLight, 1.6f);

            using var tagline = Theme.UiFont(17f, FontStyle.Bold);
            // MeasureTrailingSpaces makes the measured width include the trailing space of
            // "Capture Anything, ". As a result "Anywhere", drawn at x + head, keeps the gap, and
            // the pair stays centered because the same format is used for measuring and drawing.
            using var format = new StringFormat(StringFormat.GenericTypographic)
                { FormatFlags = StringFormatFlags.MeasureTrailingSpaces };
            var head = g.MeasureString("Capture Anything, ", tagline, int.MaxValue, format).Width;
            var tail = g.MeasureString("Anywhere", tagline, int.MaxValue, format).Width;
            var x = cr.X + (cr.Width - head - tail) / 2f;
            var y = cr.Y + S(96);
            using (var dim = new SolidBrush(Theme.Text))
            {
                g.DrawString("Capture Anything, ", tagline, dim, x, y, format);
            }

            using (var hot = new SolidBrush(Theme.AccentLight))
            {
                g.DrawString("Anywhere", tagline, hot, x + head, y, format);
            }

            using var hint = Theme.UiFont(9.5f, FontStyle.Regular);
            var hintSize = g.MeasureString("or press PrtScn anywhere in Windows", hint);
            Ui.Text(g, "or press PrtScn anywhere in Windows", hint, Theme.Muted,
                cr.X + (cr.Width - hintSize.Width) / 2f, cr.Y + S(222));
        }
    }

    sealed class RecentPanel : GlassPanel
    {
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            Ui.Smooth(g);
            Icons.Draw(g, IconKind.Clock, new RectangleF(S(20), S(22), S(26), S(26)), Theme.AccentLight, 2f);
            using var title = Theme.UiFont(13f, FontStyle.Bold);
            using var sub = Theme.UiFont(9.5f, FontStyle.Regular);
            Ui.Text(g, "Recent Captures", title, Theme.Text, S(56), S(14));
            Ui.Text(g, "Find your screenshots anytime.", sub, Theme.Muted, S(58), S(42));
        }
    }
}
