using System.Drawing.Drawing2D;

namespace ScreenGo;

/// <summary>The base of the program's windows: the dark palette, the icon and the scale helper.</summary>
class DarkForm : Form
{
    public DarkForm()
    {
        BackColor = Theme.Back;
        ForeColor = Theme.Text;
        Font = Theme.UiFont(9.5f, FontStyle.Regular);
        Icon = Theme.AppIcon;
        DoubleBuffered = true;
    }

    protected int S(int px) => Theme.Dpi(this, px);
}

/// <summary>
/// A rounded glass card: a see-through gradient with a thin edge, inset from the panel's bounds,
/// optionally with an accent glow around it. The card is drawn as the background, so transparent
/// child controls show it behind them.
/// </summary>
class GlassPanel : Panel
{
    /// <summary>Draws an accent glow around the card; the card moves in to leave room for it.</summary>
    public bool Glow { get; set; }
    /// <summary>Space between the panel's bounds and the card, in screen pixels.</summary>
    public int Inset { get; set; }
    /// <summary>Corner radius of the card, in design pixels.</summary>
    public int Radius { get; set; } = 18;

    public GlassPanel()
    {
        SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
        BackColor = Color.Transparent;
    }

    protected int S(int px) => Theme.Dpi(this, px);

    public RectangleF CardRect
    {
        get
        {
            float pad = Inset + (Glow ? S(10) : 0);
            return new RectangleF(pad, pad, Width - 2 * pad - 1, Height - 2 * pad - 1);
        }
    }

    protected override void OnPaintBackground(PaintEventArgs e)
    {
        base.OnPaintBackground(e);
        var g = e.Graphics;
        Ui.Smooth(g);
        var card = CardRect;
        if (card.Width < 4 || card.Height < 4) return;
        if (Glow) Ui.Glow(g, card, S(Radius), Theme.Accent, S(10), 60);
        using var path = Ui.Round(card, S(Radius));
        using (var fill = new LinearGradientBrush(card, Color.FromArgb(235, Theme.Card2), Color.FromArgb(235, Theme.Card), 90f))
            g.FillPath(fill, path);
        using var edge = new Pen(Color.FromArgb(160, Theme.Border), 1f);
        g.DrawPath(edge, path);
    }
}
