using System.Diagnostics;
using System.Net;
using System.Web.Script.Serialization;

namespace ScreenGo;

/// <summary>
/// A strip with one ad from the ads list at Config.AdsUrl (or SCREENGO_ADS_URL when set). A
/// click opens the ad's link. It stays hidden while there is no ad to show.
/// </summary>
sealed class AdBanner : Control
{
    Ad? ad;

    public sealed class Ad
    {
        public string Text { get; set; } = "";
        public string Url { get; set; } = "";
    }

    public AdBanner()
    {
        SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
        BackColor = Color.Transparent;
        Dock = DockStyle.Bottom;
        Height = Theme.Dpi(this, 40);
        Cursor = Cursors.Hand;
        Visible = false;
    }

    /// <summary>Loads the ads list and shows one of them; any failure leaves the banner hidden.</summary>
    public async Task LoadAsync()
    {
        try
        {
            var url = Environment.GetEnvironmentVariable("SCREENGO_ADS_URL") ?? Config.AdsUrl;
            using var web = new WebClient();
            var ads = new JavaScriptSerializer().Deserialize<Ad[]>(await web.DownloadStringTaskAsync(url));
            if (ads is null || ads.Length == 0 || IsDisposed) return;
            ad = ads[new Random().Next(ads.Length)];
            Visible = true;
            Invalidate();
        }
        catch
        {
        }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        if (ad is null) return;
        var g = e.Graphics;
        Ui.Smooth(g);
        var rect = new RectangleF(Theme.Dpi(this, 6), Theme.Dpi(this, 4), Width - Theme.Dpi(this, 12), Height - Theme.Dpi(this, 8));
        using (var path = Ui.Round(rect, Theme.Dpi(this, 10)))
        using (var fill = new SolidBrush(Theme.Surface))
        using (var edge = new Pen(Theme.Border, 1f))
        {
            g.FillPath(fill, path);
            g.DrawPath(edge, path);
        }

        using var small = Theme.UiFont(8f, FontStyle.Bold);
        using var font = Theme.UiFont(10f, FontStyle.Regular);
        Ui.Text(g, "AD", small, Theme.AccentLight, rect.X + Theme.Dpi(this, 12), rect.Y + (rect.Height - small.Height) / 2f);
        Ui.Text(g, ad.Text, font, Theme.Text, rect.X + Theme.Dpi(this, 40), rect.Y + (rect.Height - font.Height) / 2f);
    }

    protected override void OnClick(EventArgs e)
    {
        base.OnClick(e);
        if (ad is null) return;
        try { Process.Start(new ProcessStartInfo(ad.Url) { UseShellExecute = true }); }
        catch { }
    }
}
