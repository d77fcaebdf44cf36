/*
 * Drives a real editor window over a white 400×300 capture and judges the results by saving with
 * Ctrl+S and reading pixels back from the file. Each test picks a tool and a colour by clicking a
 * rail icon and a colour dot, then draws with synthetic drags or presses keys. It then inspects
 * the saved file, the header status or the clipboard. Dialogs opened by the text tool or by OCR
 * are answered by timers that poll for the dialog window.
 */
using Xunit;
using static ScreenGo.Tests.Gui;

namespace ScreenGo.Tests;

public class EditorTests
{
    static readonly Color Red = Color.FromArgb(225, 29, 72), Yellow = Color.FromArgb(250, 204, 21),
        Green = Color.FromArgb(34, 197, 94), Blue = Color.FromArgb(59, 130, 246);

    /// <summary>
    /// Each instance points the shared settings at a new folder, writes a white capture there and
    /// opens it. It collects the icons and colour dots in control-tree order so that tests can
    /// address them by index. Disposing closes the form.
    /// </summary>
    sealed class Editor : IDisposable
    {
        public readonly string File;
        public readonly EditorForm Form;
        public readonly DoubleBufferedPanel Canvas;
        readonly List<IconButton> icons;
        readonly List<ColorDot> dots;

        public Editor()
        {
            File = WhiteCapture(NewSaveFolder());
            Form = Program.OpenFile(File);
            Canvas = Find<DoubleBufferedPanel>(Form).Single();
            icons = Find<IconButton>(Form).ToList();
            dots = Find<ColorDot>(Form).ToList();
        }

        // The rail holds the tools in the order Pen, Arrow, Line, Rectangle, Circle, Highlighter, Text, Blur.
        public void Tool(int index, int colour)
        {
            Click(icons[index]);
            Click(dots[colour]);
        }

        public Color Saved(int x, int y)
        {
            // Saving first makes the file match the current drawing, so the pixel is read from
            // disk rather than from the canvas.
            Key(Form, Keys.Control | Keys.S);
            return Pixel(File, x, y);
        }

        /// <summary>Clicks with the Text tool and answers its dialog with the words.</summary>
        public void AddText(string words, int x, int y)
        {
            // The timer is already polling when the mouse-down opens the prompt. It stops on the
            // first tick that finds the prompt, so the words are typed and Add is pressed only
            // once.
            using var answer = new System.Windows.Forms.Timer { Interval = 50 };
            answer.Tick += (_, _) =>
            {
                var prompt = Application.OpenForms.OfType<TextPrompt>().FirstOrDefault();
                if (prompt is null) return;
                answer.Stop();
                Find<TextBox>(prompt).Single().Text = words;
                Find<GlowButton>(prompt).Single(b => b.Text == "Add").PerformClick();
            };
            answer.Start();
            Raise(Canvas, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        public void Dispose() => Form.Close();
    }

    [Fact]
    public void EveryToolDrawsIntoTheSavedFile()
    {
        using var editor = new Editor();
        // Tool, colour and drag: pen, arrow, line, rectangle, circle, highlighter, then a blur over the line.
        int[][] strokes =
        [
            [0, 0, 20, 20, 80, 20], [1, 1, 20, 60, 150, 60], [2, 2, 20, 100, 150, 100], [3, 3, 200, 20, 300, 80],
            [4, 5, 200, 100, 300, 160], [5, 3, 20, 140, 150, 180], [7, 0, 100, 80, 160, 120],
        ];
        // Each row holds the tool index, the colour dot index, then the drag start and end points.
        // Dot 5 draws black, as the circle check below shows.
        foreach (var s in strokes)
        {
            editor.Tool(s[0], s[1]);
            Drag(editor.Canvas, s[2], s[3], s[4], s[5]);
        }

        editor.Tool(6, 0);
        editor.AddText("WWWW", 20, 200);

        Key(editor.Form, Keys.Control | Keys.S);
        using var saved = Captures.Load(editor.File);
        // Each probe sits on its stroke, for example (250,20) on the top edge of the rectangle
        // dragged from (200,20) to (300,80), and (250,100) at the top middle of the circle's
        // 200..300 by 100..160 drag box.
        Assert.True(Near(Red, saved.GetPixel(50, 20)));
        Assert.True(Near(Yellow, saved.GetPixel(60, 60)));
        Assert.True(Near(Green, saved.GetPixel(60, 100)));
        Assert.True(Near(Blue, saved.GetPixel(250, 20)));
        Assert.True(Near(Color.Black, saved.GetPixel(250, 100)));
        // The highlighter lets the white picture show through its blue.
        var marked = saved.GetPixel(60, 160);
        Assert.True(marked.B > 240 && marked.R < 200 && marked.R > 100, marked.ToString());
        // The blur mixes the green line with the white around it.
        var blurred = saved.GetPixel(130, 100);
        Assert.False(Near(Green, blurred) || Near(Color.White, blurred), blurred.ToString());
        // The test scans the 60×30 block starting at (20,200) for any red pixel instead of probing
        // one point, because where the letter strokes land depends on the font.
        var text = Enumerable.Range(20, 60).SelectMany(x => Enumerable.Range(200, 30).Select(y => saved.GetPixel(x, y)));
        Assert.Contains(text, c => Near(Red, c));
    }

    [Fact]
    public void UndoAndRedoPassShapesBackAndForthUntilANewShapeEndsTheRedo()
    {
        using var editor = new Editor();
        editor.Tool(3, 3);
        Drag(editor.Canvas, 200, 20, 300, 80);
        Key(editor.Form, Keys.Control | Keys.Z);
        Assert.True(Near(Color.White, editor.Saved(250, 20)));
        Key(editor.Form, Keys.Control | Keys.Y);
        Assert.True(Near(Blue, editor.Saved(250, 20)));
        // After the second undo, a new blue rectangle drawn away from the probe leaves nothing for
        // Ctrl+Shift+Z to redo, so (250,20) stays white.
        Key(editor.Form, Keys.Control | Keys.Z);
        Drag(editor.Canvas, 20, 20, 80, 80);
        Key(editor.Form, Keys.Control | Keys.Shift | Keys.Z);
        Assert.True(Near(Color.White, editor.Saved(250, 20)));
        // A drag shorter than 4 pixels draws nothing.
        Drag(editor.Canvas, 200, 200, 202, 201);
        // The drag from (200,200) to (202,201) is under that threshold, so (201,200) on its path
        // is still white.
        Assert.True(Near(Color.White, editor.Saved(201, 200)));
    }

    [Fact]
    public void ClosingAChangedPictureSavesItAndEscCloses()
    {
        // There is no using here, because Esc itself must close and dispose the form; the red line
        // read afterwards from the file shows that closing saved the change.
        var editor = new Editor();
        editor.Tool(0, 0);
        Drag(editor.Canvas, 20, 20, 80, 20);
        Key(editor.Form, Keys.Escape);
        Assert.True(editor.Form.IsDisposed);
        Assert.True(Near(Red, Pixel(editor.File, 50, 20)));
    }

    [Fact]
    public void CopyPutsTheDrawnPictureOnTheClipboard()
    {
        using var editor = new Editor();
        editor.Tool(3, 3);
        Drag(editor.Canvas, 200, 20, 300, 80);
        Clipboard.Clear();
        Key(editor.Form, Keys.Control | Keys.C);
        Assert.Equal("Image copied to clipboard", Status(editor.Form));
        Assert.True(Clipboard.ContainsImage());
    }

    [Fact]
    public void CopyTextReadsTheWordsOrSaysThereAreNoneOrNoEngine()
    {
        using var editor = new Editor();
        var copyText = Find<GlowButton>(editor.Form).Single(b => b.Text == "Copy text");
        var path = Environment.GetEnvironmentVariable("PATH");
        // Pointing PATH at a name that does not exist hides the OCR executable. The finally block
        // restores PATH so that later clicks and tests see the real value.
        Environment.SetEnvironmentVariable("PATH", editor.File + ".none");
        try
        {
            Click(copyText);
            // OCR finishes later, so messages are pumped until the busy status gives way to a
            // result.
            Pump(() => Status(editor.Form) != "Reading text…");
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
        }
        Assert.Equal("Could not read text: the tesseract OCR engine is not installed", Status(editor.Form));

        Click(copyText);
        Pump(() => Status(editor.Form) != "Reading text…");
        Assert.Equal("No text found in this screenshot", Status(editor.Form));

        // Black text (dot 5) gives OCR words to read. The timer closes the result window whenever
        // it appears, so the test can reach the clipboard check.
        editor.Tool(6, 5);
        editor.AddText("Hello World", 40, 100);
        using var closeResult = new System.Windows.Forms.Timer { Interval = 50 };
        closeResult.Tick += (_, _) => Application.OpenForms.OfType<OcrResultForm>().FirstOrDefault()?.Close();
        closeResult.Start();
        Click(copyText);
        Pump(() => Status(editor.Form).StartsWith("Text copied"));
        Assert.Equal("Hello World", Clipboard.GetText());
    }

    [Fact]
    public void AdBannerShowsAnAdAndStaysHiddenWithoutTheService()
    {
        // The stub ads file is reached by climbing four folders up from the test output folder,
        // and is passed as a file URI.
        var ads = new Uri(Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/ads.json")));
        try
        {
            Environment.SetEnvironmentVariable("SCREENGO_ADS_URL", ads.AbsoluteUri);
            using (var editor = new Editor())
            {
                Pump(() => Find<AdBanner>(editor.Form).Single().Visible);
            }

            // An address with nothing listening stands in for the missing service. LoadAsync is
            // awaited through Pump so that visibility is checked only after the load completes.
            Environment.SetEnvironmentVariable("SCREENGO_ADS_URL", "http://127.0.0.1:9/ads.json");
            using (var editor = new Editor())
            {
                var banner = Find<AdBanner>(editor.Form).Single();
                var load = banner.LoadAsync();
                Pump(() => load.IsCompleted);
                Assert.False(banner.Visible);
            }
        }
        finally
        {
            Environment.SetEnvironmentVariable("SCREENGO_ADS_URL", null);
        }
    }
}
