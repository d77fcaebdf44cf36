/*
 * Helpers drive the program's forms for the UI tests. Controls are found by walking the control
 * tree, and events fire by calling each control's protected handlers through reflection. The
 * message loop is pumped to wait for work that finishes later. The program's single settings
 * object is pointed at fresh temporary folders. Parallel runs are turned off because every test
 * shares that settings object, the environment variables and the clipboard.
 */
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ScreenGo.Tests;

/// <summary>Drives the program's forms as a user would: clicks, drags and keys go through the controls' own handlers.</summary>
static class Gui
{
    /// <summary>
    /// The walk is depth first with each parent before its children, so results follow each
    /// Controls collection's order; the root itself is never included.
    /// </summary>
    public static IEnumerable<T> Find<T>(Control root) where T : Control =>
        root.Controls.Cast<Control>().SelectMany(c => (c is T t ? [t] : Enumerable.Empty<T>()).Concat(Find<T>(c)));

    /// <summary>
    /// The handler is looked up by name among non-public instance methods, which include the
    /// protected handlers the control inherits. A wrong name makes GetMethod return null and the
    /// call throw.
    /// </summary>
    public static void Raise(Control control, string handler, EventArgs e) =>
        control.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(control, [e]);

    public static void Click(Control control) => Raise(control, "OnClick", EventArgs.Empty);

    public static void Drag(Control canvas, int x1, int y1, int x2, int y2)
    {
        Raise(canvas, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x1, y1, 0));
        // The midpoint move lets point-collecting tools see more than the two ends; a drag from
        // (20,140) to (150,180) passes (85,160).
        Raise(canvas, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, (x1 + x2) / 2, (y1 + y2) / 2, 0));
        Raise(canvas, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, x2, y2, 0));
        Raise(canvas, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, x2, y2, 0));
    }

    /// <summary>
    /// The key goes straight to the form's handler, so it works without keyboard focus.
    /// </summary>
    public static void Key(Form form, Keys keys) => Raise(form, "OnKeyDown", new KeyEventArgs(keys));

    /// <summary>Runs the message loop until the condition holds, or fails after the timeout.</summary>
    public static void Pump(Func<bool> until, int timeoutMs = 10000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        // The condition is tested before any waiting, so a condition that is already true returns
        // at once.
        while (!until())
        {
            Assert.True(DateTime.UtcNow < end, "timed out waiting");
            Application.DoEvents();
            Thread.Sleep(20);
        }
    }

    /// <summary>A new empty save folder for the program's one Settings.</summary>
    public static string NewSaveFolder()
    {
        var folder = Path.Combine(Path.GetTempPath(), "screengo-tests", Guid.NewGuid().ToString("N"));
        // The folder is only named and set here, not created.
        Program.settings.SaveFolder = folder;
        return folder;
    }

    /// <summary>A plain white picture file in the save folder.</summary>
    public static string WhiteCapture(string folder, int width = 400, int height = 300)
    {
        using var picture = new Bitmap(width, height);
        using (var g = Graphics.FromImage(picture)) g.Clear(Color.White);
        var path = Captures.NewFilePath(Program.settings);
        Captures.Write(picture, path);
        return path;
    }

    public static Color Pixel(string file, int x, int y)
    {
        using var picture = Captures.Load(file);
        return picture.GetPixel(x, y);
    }

    /// <summary>
    /// Sums the absolute channel differences and ignores alpha: Red (225,29,72) against (230,25,80)
    /// gives 5+4+8=17, under 40, so the two count as near.
    /// </summary>
    public static bool Near(Color expected, Color actual) =>
        Math.Abs(expected.R - actual.R) + Math.Abs(expected.G - actual.G) + Math.Abs(expected.B - actual.B) < 40;

    public static string Status(EditorForm editor) => Find<HeaderBar>(editor).Single().Status;
}
