using System.Runtime.Versioning;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace GarneRia.Engine.Device;

/// <summary>
/// One virtual machine of the installed Nox and the host port that reaches its adb.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed record NoxProfile(string Name, int Port)
{
    private const string SetupKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\DuoDianOnline\SetupInfo";

    /// <summary>The host port forwarded to the guest's adb port 5555.</summary>
    private static readonly Regex AdbForward = new("hostport=\"(?<port>\\d+)\"[^>]*guestport=\"5555\"");

    public static IReadOnlyList<NoxProfile> Profiles { get; private set; } = [];

    /// <summary>
    /// Reads the machines in the BignoxVMS folder of the install; none when Nox is not installed.
    /// </summary>
    public static void Init()
    {
        var vms = Registry.GetValue(SetupKey, "InstallPath", null) is string root ? Path.Combine(root, "BignoxVMS") : null;
        Profiles = vms == null || !Directory.Exists(vms)
            ? []
            : Directory.GetFiles(vms, "*.vbox", SearchOption.AllDirectories)
                .Select(file => (file, match: AdbForward.Match(File.ReadAllText(file))))
                .Where(vm => vm.match.Success)
                .Select(vm => new NoxProfile(Path.GetFileNameWithoutExtension(vm.file), int.Parse(vm.match.Groups["port"].Value)))
                .ToList();
    }
}
