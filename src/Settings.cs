namespace ScreenGo;

/// <summary>Where captures go. Nothing writes settings yet, so each start has the defaults.</summary>
sealed class Settings
{
    public string SaveFolder { get; set; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "ScreenGo");
}
