/*
 * Holds app-wide constants, namely the version and the site endpoints, plus the set of glyphs that
 * Icons.Draw and the controls accept.
 */
namespace ScreenGo;

// ===========================================================================
//  CONFIG
//  Version and site addresses.
// ===========================================================================

internal static class Config
{
    public const string Version = "1.0.0";
    public const string Site = "https://app-site.example";
    /// <summary>
    /// Both endpoints are built from Site as constant concatenations, so changing Site moves both
    /// of them.
    /// </summary>
    public const string AdsUrl = Site + "/ads.json";
    public const string PingUrl = Site + "/ping.txt";
}

// ===========================================================================
//  ICONS
//  The glyphs the controls can draw.
// ===========================================================================

internal enum IconKind
{
    /// <summary>
    /// Values are numbered explicitly. The controls pass these to Icons.Draw, and ThumbTile uses
    /// Picture as its placeholder glyph.
    /// </summary>
    Camera = 0,
    Pen = 1,
    Arrow = 2,
    Line = 3,
    Rect = 4,
    Ellipse = 5,
    Marker = 6,
    Text = 7,
    Blur = 8,
    Undo = 9,
    Redo = 10,
    Copy = 11,
    Save = 12,
    Share = 13,
    Trash = 14,
    TextScan = 15,
    Folder = 16,
    Close = 17,
    Lightning = 18,
    Clock = 19,
    Picture = 20,
}
