/*
 * Tests the home window wired to the real program callbacks, with capture going through
 * Program.Capture and tile opening through Program.OpenFile. Raising activation directly makes the
 * window reload the recent captures from the save folder. The tiles, their context menu and
 * closing to the tray are then driven through their own handlers. The last test takes a real
 * screen capture and checks the saved file and the clipboard. It also checks the status shown when
 * the save folder cannot be created.
 */
using Xunit;
using static ScreenGo.Tests.Gui;

namespace ScreenGo.Tests;

public class HomeTests
{
    static HomeForm NewHome() => new(Program.settings, () => Program.Capture(), file => Program.OpenFile(file));

    static void CloseEditors()
    {
        // ToList copies the open forms first, because closing an editor removes it from
        // Application.OpenForms while the loop runs.
        foreach (var editor in Application.OpenForms.OfType<EditorForm>().ToList()) editor.Close();
    }

    [Fact]
    public void ActivatingShowsTheEmptyNoteThenTheFiveNewestCaptures()
    {
        var folder = NewSaveFolder();
        using var home = NewHome();
        home.Show();
        Raise(home, "OnActivated", EventArgs.Empty);
        // The only Label on the window is the note shown when there are no captures.
        Assert.True(Find<Label>(home).Single().Visible);
        Assert.Empty(Find<ThumbTile>(home));

        var files = new List<string>();
        for (var i = 0; i < 7; i++)
        {
            files.Add(WhiteCapture(folder, 40, 30));
            // Write times one minute apart in creation order make files[6] the newest, so the
            // expected tiles are indexes 6, 5, 4, 3 and 2, and notes.txt must not become a tile.
            File.SetLastWriteTimeUtc(files[i], DateTime.UtcNow.AddMinutes(i));
        }
        File.WriteAllText(Path.Combine(folder, "notes.txt"), "not a picture");

        Raise(home, "OnActivated", EventArgs.Empty);
        Assert.False(Find<Label>(home).Single().Visible);
        Assert.Equal(Enumerable.Range(2, 5).Reverse().Select(i => files[i]), Find<ThumbTile>(home).Select(t => t.FilePath));
    }

    [Fact]
    public void TileOpensItsCaptureAndItsMenuDeletesIt()
    {
        var folder = NewSaveFolder();
        var first = WhiteCapture(folder);
        var second = WhiteCapture(folder);
        // Backdating the first capture by a minute puts it last among the tiles.
        File.SetLastWriteTimeUtc(first, DateTime.UtcNow.AddMinutes(-1));
        using var home = NewHome();
        home.Show();
        Raise(home, "OnActivated", EventArgs.Empty);
        var tile = Find<ThumbTile>(home).Last();
        Assert.Equal(first, tile.FilePath);

        // A right click only opens the menu; a left click opens the editor.
        Raise(tile, "OnMouseClick", new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0));
        Assert.Empty(Application.OpenForms.OfType<EditorForm>());
        Raise(tile, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
        var editor = Assert.Single(Application.OpenForms.OfType<EditorForm>());
        // The canvas width matching the 400-pixel capture shows that the editor opened the tile's
        // picture.
        Assert.Equal(400, Find<DoubleBufferedPanel>(editor).Single().Width);
        CloseEditors();

        tile.ContextMenuStrip!.Items.Cast<ToolStripItem>().Single(i => i.Text == "Delete").PerformClick();
        // Messages are pumped until the tile list has shrunk to one before checking that the file
        // itself is gone.
        Pump(() => Find<ThumbTile>(home).Count() == 1);
        Assert.False(File.Exists(first));
        Assert.Equal(second, Find<ThumbTile>(home).Single().FilePath);
    }

    [Fact]
    public void ClosingTheHomeWindowHidesItToTheTray()
    {
        NewSaveFolder();
        using var home = NewHome();
        var hidden = false;
        home.HiddenToTray += (_, _) => hidden = true;
        home.Show();
        home.Close();
        Assert.True(hidden);
        Assert.False(home.Visible);
        Assert.False(home.IsDisposed);
    }

    [Fact]
    public void CaptureSavesTheScreenAndOpensTheEditorWithThePictureOnTheClipboard()
    {
        var folder = NewSaveFolder();
        var editor = Program.Capture();
        try
        {
            var file = Assert.Single(Directory.GetFiles(folder, "ScreenGo_*.png"));
            using var picture = Captures.Load(file);
            Assert.Equal(Screen.PrimaryScreen.Bounds.Size, picture.Size);
            Assert.True(editor.Visible);
            Assert.StartsWith("Copied to clipboard · saved to ", Status(editor));
            Assert.True(Clipboard.ContainsImage());
        }
        finally
        {
            editor.Close();
        }

        // When the file can't be written the editor still opens, without a path.
        File.WriteAllText(Path.Combine(folder, "blocker"), "");
        Program.settings.SaveFolder = Path.Combine(folder, "blocker", "sub");
        editor = Program.Capture();
        Assert.Equal("Copied to clipboard", Status(editor));
        editor.Close();
    }
}
