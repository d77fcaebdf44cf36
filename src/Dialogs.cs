namespace ScreenGo;

/// <summary>The Text tool's dialog: asks for the words to put on the picture.</summary>
sealed class TextPrompt : DarkForm
{
    readonly TextBox input;

    TextPrompt()
    {
        Text = "Add text";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = MinimizeBox = ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        ClientSize = new Size(S(380), S(130));

        input = new TextBox
        {
            Bounds = new Rectangle(S(16), S(18), S(348), S(28)),
            BackColor = Theme.Card,
            ForeColor = Theme.Text,
            BorderStyle = BorderStyle.FixedSingle,
        };
        var ok = new GlowButton { Text = "Add", DialogResult = DialogResult.OK };
        ok.FitWidth(S(52));
        ok.Location = new Point(ClientSize.Width - S(12) - ok.Width, S(66));
        var cancel = new GlowButton { Text = "Cancel", Primary = false, DialogResult = DialogResult.Cancel };
        cancel.FitWidth(S(44));
        cancel.Location = new Point(ok.Left - S(4) - cancel.Width, S(70));
        Controls.AddRange([input, ok, cancel]);
        // Enter adds the text, Esc cancels.
        AcceptButton = ok;
        CancelButton = cancel;
    }

    /// <summary>The typed text, or null when the dialog was cancelled.</summary>
    public static string? Ask(IWin32Window owner)
    {
        using var prompt = new TextPrompt();
        return prompt.ShowDialog(owner) == DialogResult.OK ? prompt.input.Text : null;
    }
}

/// <summary>Shows the text read from a picture, so it can be checked or copied in part.</summary>
sealed class OcrResultForm : DarkForm
{
    public OcrResultForm(string text)
    {
        Text = "Text on the screenshot";
        StartPosition = FormStartPosition.CenterParent;
        ShowInTaskbar = false;
        ClientSize = new Size(S(520), S(360));
        MinimumSize = new Size(S(320), S(220));
        Padding = new Padding(S(12));

        var box = new TextBox
        {
            Dock = DockStyle.Fill,
            Multiline = true,
            ReadOnly = true,
            ScrollBars = ScrollBars.Vertical,
            BackColor = Theme.Card,
            ForeColor = Theme.Text,
            BorderStyle = BorderStyle.None,
            // Windows line breaks, so each recognised line shows on a line of its own.
            Text = text.Replace("\r\n", "\n").Replace("\n", Environment.NewLine),
        };
        var close = new GlowButton { Text = "Close", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
        close.FitWidth(S(52));
        Controls.Add(box);
        Controls.Add(close);
        AcceptButton = CancelButton = close;
    }
}
