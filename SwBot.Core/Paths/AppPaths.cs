namespace SwBot.Core.Paths;

/// <summary>
/// Where the program keeps its files. Everything lies under <see cref="LocalApplicationFolder"/> unless
/// moved: developer mode points the database and the settings at a folder of its own.
/// </summary>
public static class AppPaths
{
    private static string? _databasePath;
    private static string? _settingsFolder;

    /// <summary>
    /// The program's folder under the user's local application data.
    /// </summary>
    public static string LocalApplicationFolder { get; set; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "SwBot");

    /// <summary>The SQLite database of the rewards.</summary>
    public static string DatabasePath
    {
        get => _databasePath ?? Path.Combine(LocalApplicationFolder, "swbot.db");
        set => _databasePath = value;
    }

    /// <summary>The settings profiles and their documents.</summary>
    public static string SettingsFolder
    {
        get => _settingsFolder ?? Path.Combine(LocalApplicationFolder, "Settings");
        set => _settingsFolder = value;
    }

    /// <summary>The pictures the bot matches on screens, by their relative texture path.</summary>
    public static string ImageCache => Path.Combine(LocalApplicationFolder, "ImageCache");
}
