using System.Drawing.Imaging;

namespace ScreenGo;

/// <summary>The capture files: grabbing the screen, naming, writing, reading and listing them.</summary>
static class Captures
{
    static readonly string[] ImageExtensions = [".png", ".jpg", ".jpeg", ".bmp", ".gif"];

    /// <summary>The whole screen under the mouse cursor.</summary>
    public static Bitmap GrabScreen()
    {
        var bounds = Screen.FromPoint(Cursor.Position).Bounds;
        var picture = new Bitmap(bounds.Width, bounds.Height, PixelFormat.Format32bppArgb);
        using var g = Graphics.FromImage(picture);
        g.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
        return picture;
    }

    /// <summary>The newest image files of the save folder, newest first, at most count of them.</summary>
    public static List<string> Recent(Settings settings, int count)
    {
        if (!Directory.Exists(settings.SaveFolder)) return [];
        return Directory.GetFiles(settings.SaveFolder)
            .Where(f => ImageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
            .OrderByDescending(File.GetLastWriteTimeUtc)
            .Take(count)
            .ToList();
    }

    /// <summary>
    /// A new file in the save folder named after the current time. A second capture within the
    /// same second gets a number, so it never overwrites the first.
    /// </summary>
    public static string NewFilePath(Settings settings)
    {
        var name = $"ScreenGo_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}";
        var path = Path.Combine(settings.SaveFolder, name + ".png");
        for (var n = 2; File.Exists(path); n++) path = Path.Combine(settings.SaveFolder, $"{name}_{n}.png");
        return path;
    }

    /// <summary>Writes a PNG, or a JPEG when the path ends in .jpg or .jpeg, creating the folder.</summary>
    public static void Write(Bitmap picture, string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        var ext = Path.GetExtension(path).ToLowerInvariant();
        picture.Save(path, ext is ".jpg" or ".jpeg" ? ImageFormat.Jpeg : ImageFormat.Png);
    }

    /// <summary>Reads a picture into memory, so the file stays free to be saved over or deleted.</summary>
    public static Bitmap Load(string path)
    {
        using var stream = new MemoryStream(File.ReadAllBytes(path));
        using var image = Image.FromStream(stream);
        return new Bitmap(image);
    }

    /// <summary>The picture scaled to fill size, cut to its middle; null when it can't be read.</summary>
    public static Bitmap? Thumbnail(string path, Size size)
    {
        try
        {
            using var picture = Load(path);
            var scale = Math.Max((float)size.Width / picture.Width, (float)size.Height / picture.Height);
            var w = picture.Width * scale;
            var h = picture.Height * scale;
            var thumb = new Bitmap(size.Width, size.Height);
            using var g = Graphics.FromImage(thumb);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.DrawImage(picture, (size.Width - w) / 2f, (size.Height - h) / 2f, w, h);
            return thumb;
        }
        catch
        {
            return null;
        }
    }
}
