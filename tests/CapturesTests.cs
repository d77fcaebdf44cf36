/*
 * Checks capture files end to end: a new save folder starts with no recent captures, and two white
 * captures made back to back get different timestamped names. A loaded picture saved again under a
 * .jpg name starts with different leading bytes from the .png. A thumbnail comes back null for an
 * unreadable file and at the requested size otherwise.
 */
using Xunit;
using static ScreenGo.Tests.Gui;

namespace ScreenGo.Tests;

public class CapturesTests
{
    [Fact]
    public void FilesAreNewPngsOrJpegsAndMissingOrBrokenOnesAreHandled()
    {
        var folder = NewSaveFolder();
        Assert.Empty(Captures.Recent(Program.settings, 5));

        // Two captures in the same second still get two files.
        var first = WhiteCapture(folder);
        var second = WhiteCapture(folder);
        Assert.NotEqual(first, second);
        Assert.Matches(@"ScreenGo_\d{4}-\d\d-\d\d_\d\d-\d\d-\d\d(_2)?\.png$", second);

        using var picture = Captures.Load(first);
        var jpeg = Path.Combine(folder, "copy.jpg");
        Captures.Write(picture, jpeg);
        Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(jpeg).Take(2));
        Assert.Equal(0x89, File.ReadAllBytes(first)[0]);

        var broken = Path.Combine(folder, "broken.png");
        File.WriteAllText(broken, "not a picture");
        Assert.Null(Captures.Thumbnail(broken, new Size(40, 30)));
        using var thumb = Captures.Thumbnail(first, new Size(40, 30));
        Assert.Equal(new Size(40, 30), thumb!.Size);
    }
}
