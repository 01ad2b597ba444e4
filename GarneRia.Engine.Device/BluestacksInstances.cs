using System.Diagnostics;
using System.Runtime.Versioning;

namespace GarneRia.Engine.Device;

/// <summary>
/// The instances of one BlueStacks install: the conf file that defines them and the player program
/// that runs one instance per process (<c>HD-Player --instance Name</c>).
/// </summary>
public sealed class BluestacksInstances : IEmulatorInstances
{
    private const string KeyPrefix = "BlueStacks:";
    private const string ConfFileName = "bluestacks.conf";

    private readonly Func<BluestacksConfContent> _read;
    private readonly Action<IReadOnlyDictionary<string, string>> _write;
    private readonly Func<string?> _playerPath;

    private BluestacksInstances(Func<BluestacksConfContent> read, Action<IReadOnlyDictionary<string, string>> write, Func<string?> playerPath)
    {
        _read = read;
        _write = write;
        _playerPath = playerPath;
    }

    /// <summary>The install the Windows registry names.</summary>
    [SupportedOSPlatform("windows")]
    public static BluestacksInstances Installed() =>
        new(BluestacksInstallation.Read, BluestacksInstallation.Write, BluestacksInstallation.PlayerPath);

    /// <summary>
    /// An install whose <c>bluestacks.conf</c> and player lie in <paramref name="folder"/>, such as
    /// the stand-in in stubs/bluestacks.
    /// </summary>
    public static BluestacksInstances InFolder(string folder)
    {
        var conf = Path.Combine(folder, ConfFileName);
        var player = Path.Combine(folder, OperatingSystem.IsWindows() ? "HD-Player.exe" : "HD-Player");
        return new BluestacksInstances(
            () => BluestacksInstallation.Read(conf),
            values => BluestacksInstallation.Write(conf, values),
            () => player);
    }

    public IReadOnlyList<EmulatorInstance> List()
    {
        var content = _read();
        var players = Players();
        return content.Instances
            .Select(instance => new EmulatorInstance(KeyPrefix + instance.Name, EmulatorKind.BlueStacks, instance.Name,
                instance.DisplayName, instance.AdbPort, players.Any(player => Runs(player, instance.Name, instance.DisplayName)),
                instance.Settings, content.AdbEnabled))
            .ToList();
    }

    public void Start(EmulatorInstance instance)
    {
        var player = _playerPath();
        if (player == null || !File.Exists(player))
            throw new InvalidOperationException("BlueStacks is not installed: there is no player.");
        Process.Start(player, ["--instance", instance.Name]).Dispose();
    }

    /// <summary>
    /// Kills the player of the instance and waits for it to end, so that a list read next sees
    /// it stopped.
    /// </summary>
    public void Stop(EmulatorInstance instance)
    {
        foreach (var player in Players().Where(player => Runs(player, instance.Name, instance.DisplayName)))
        {
            player.Kill();
            player.WaitForExit(TimeSpan.FromSeconds(10));
        }
    }

    public void Configure(EmulatorInstance instance, EmulatorSettings settings) =>
        _write(BluestacksConf.ValuesOf(instance.Name, settings));

    /// <summary>Adb access is one setting of the whole install, not of the instance.</summary>
    public void EnableAdb(EmulatorInstance instance) => _write(BluestacksConf.AdbEnabledValues());

    private Process[] Players() =>
        _playerPath() is { } player ? Process.GetProcessesByName(Path.GetFileNameWithoutExtension(player)) : [];

    /// <summary>
    /// On Windows the player's window bears the instance's display name; elsewhere its command line
    /// holds <c>--instance Name</c>.
    /// </summary>
    private static bool Runs(Process player, string name, string displayName)
    {
        try
        {
            return OperatingSystem.IsWindows()
                ? player.MainWindowTitle == displayName
                : File.ReadAllText($"/proc/{player.Id}/cmdline").Contains($"\0--instance\0{name}\0");
        }
        catch (Exception e) when (e is IOException or InvalidOperationException or UnauthorizedAccessException)
        {
            return false;    // ended meanwhile
        }
    }
}
