namespace ScreenGo;

/// <summary>
/// The start: one Settings, the home window, the tray icon, and the capture and open-file actions
/// that join them to the editor.
/// </summary>
static class Program
{
    internal static readonly Settings settings = new();
    static HomeForm? home;

    [STAThread]
    static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        home = new HomeForm(settings, () => Capture(), file => OpenFile(file));
        using var tray = new NotifyIcon { Icon = Theme.AppIcon, Text = "ScreenGo", ContextMenuStrip = Ui.Menu() };
        tray.ContextMenuStrip.Items.Add("Open ScreenGo", null, (_, _) => ShowHome());
        tray.ContextMenuStrip.Items.Add("Take Screenshot", null, (_, _) => Capture());
        tray.ContextMenuStrip.Items.Add(new ToolStripSeparator());
        tray.ContextMenuStrip.Items.Add("Exit", null, (_, _) => Application.Exit());
        tray.DoubleClick += (_, _) => ShowHome();
        home.HiddenToTray += (_, _) =>
            tray.ShowBalloonTip(3000, "ScreenGo", "ScreenGo is still running. Find it here in the tray.", ToolTipIcon.Info);
        tray.Visible = true;
        // PrtScn anywhere takes the same capture as the button, on the UI thread.
        using var hook = new KeyboardHook();
        hook.PrintScreen += () => home.BeginInvoke(new Action(() => Capture()));

        Application.Run(home);
        tray.Visible = false;
    }

    static void ShowHome()
    {
        home!.Show();
        home.WindowState = FormWindowState.Normal;
        home.Activate();
    }

    /// <summary>
    /// Grabs the screen under the cursor, saves it as a new PNG in the save folder and opens the
    /// editor on it. The editor gets no path when the file could not be written.
    /// </summary>
    internal static EditorForm Capture()
    {
        var shown = home?.Visible == true;
        if (shown)
        {
            // The home window is hidden first, and given time to vanish, so it is not in the picture.
            home!.Hide();
            Application.DoEvents();
            Thread.Sleep(250);
        }

        var picture = Captures.GrabScreen();
        if (shown) home!.Show();
        string? path = Captures.NewFilePath(settings);
        try { Captures.Write(picture, path); }
        catch { path = null; }
        return Open(picture, path);
    }

    /// <summary>Opens the editor on a capture file, read into memory so the file stays free.</summary>
    internal static EditorForm OpenFile(string file) => Open(Captures.Load(file), file);

    static EditorForm Open(Bitmap picture, string? path)
    {
        var editor = new EditorForm(picture, settings, path);
        editor.Show();
        editor.Activate();
        return editor;
    }
}
