using Microsoft.Extensions.Configuration;
using SwBot.Core.Paths;
using SwBot.Core.Settings;

namespace SwBot.Daemon;

/// <summary>
/// Developer mode: a profile, a database and settings of its own, under <see cref="Folder"/>.
/// </summary>
public sealed class DeveloperMode
{
    /// <summary>
    /// Developer mode has its own fixed port number.
    /// </summary>
    public const int Port = 5781;

    /// <summary>The device serial the developer profile is assigned to.</summary>
    public const string Serial = "developer";

    private const string ProfileName = "Developer";

    public DeveloperMode(bool isOn) => IsOn = isOn;

    public bool IsOn { get; }

    /// <summary>The switch, read from the "Daemon:Developer" setting.</summary>
    public static DeveloperMode From(IConfiguration configuration)
        => new(configuration.GetValue<bool>("Daemon:Developer"));

    /// <summary>The folder this mode reads and writes, under the local application folder.</summary>
    public static string Folder => Path.Combine(AppPaths.LocalApplicationFolder, ProfileName);

    /// <summary>Points the database and the settings at <see cref="Folder"/>.</summary>
    public static void Prepare()
    {
        // Both paths sit under Folder, so developer mode never touches the normal database or
        // settings.
        AppPaths.DatabasePath = Path.Combine(Folder, "swbot.db");
        AppPaths.SettingsFolder = Path.Combine(Folder, "Settings");
        OfflineRemoting.Install();
    }

    /// <summary>Assigns the developer profile to the device, unless it already has one.</summary>
    internal static void UseOwnProfile()
    {
        CDeviceSettingsManager settings = CDeviceSettingsManager.Instance;
        // An existing assignment is kept as it is, so calling this again changes nothing.
        if (settings.GetProfileForDevice(Serial) is not null) return;

        // The profile is found or made by its name, then assigned to the developer serial.
        settings.AssignProfile(Serial, settings.Profiles.Ensure(ProfileName).Id);
    }
}
