using System.Runtime.Versioning;
using GarneRia.Common;

namespace GarneRia.Engine.Device;

public static class EmulatorDiscoveries
{
    /// <summary>The emulators whose adb is connected by hand: the installed ones, on Windows only.</summary>
    public static IEnumerable<IEmulatorDiscovery> ForCurrentPlatform() =>
        OperatingSystem.IsWindows() ? [new NoxDiscovery(), new BluestacksDiscovery()] : [];
}

/// <summary>
/// Connects the adb port of every instance of the installed BlueStacks.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class BluestacksDiscovery : IEmulatorDiscovery
{
    public string Name => "BlueStacks";

    public void Connect(IAdbController adb)
    {
        foreach (var instance in BluestacksInstallation.ReadInstances())
        {
            if (instance.AdbPort is not { } port)
                continue;
            try
            {
                adb.RunCommand($"connect 127.0.0.1:{port}");
            }
            catch (Exception e)
            {
                // An instance that is off refuses; the others are still connected.
                Log.Info($"BlueStacks {instance.Name} at 127.0.0.1:{port} not found: {e.Message}");
            }
        }
    }
}
