using GarneRia.Engine.Device;
using SwBot.Core.Hosting;
using SwBot.Daemon.Contracts;

namespace SwBot.Daemon;

static class EmulatorMapper
{
    public static IReadOnlyList<EmulatorDto> List(IEmulatorInstances emulators, DaemonRuntime runtime)
    {
        // With no host running the list is empty, so every emulator is listed unlinked.
        var devices = runtime.Host?.Devices.Devices ?? [];
        return [.. emulators.List().Select(instance => ToDto(instance, devices))];
    }

    static EmulatorDto ToDto(EmulatorInstance instance, IReadOnlyList<DeviceEntry> devices)
    {
        // An emulator already claimed by a device bot is linked by who started it.
        // Dead emulators keep their link; everyone else needs a fresh adb look.
        var device = devices.FirstOrDefault(entry => entry.EmulatorKey == instance.Key) ??
            (instance.IsRunning && instance.AdbPort is { } port
                ? devices.FirstOrDefault(entry => entry.EmulatorKey is null && entry.Info.Device.Info.IsSameDeviceByPort(port))
                : null);

        // The device id is 32 hex digits with no dashes, or null when unlinked. The last flag is
        // true only when adb is known to be off; an unknown state counts as on.
        return new EmulatorDto(
            instance.Key,
            ToDto(instance.Kind),
            instance.DisplayName,
            instance.Name,
            instance.AdbPort,
            instance.IsRunning,
            device?.Id.ToString("N"),
            EmulatorRequirements.Issues(instance.Settings),
            instance.AdbEnabled is false);
    }

    /// <summary>
    /// Only BlueStacks is mapped; any other kind throws.
    /// </summary>
    static Contracts.EmulatorKind ToDto(GarneRia.Engine.Device.EmulatorKind kind) => kind switch
    {
        GarneRia.Engine.Device.EmulatorKind.BlueStacks => Contracts.EmulatorKind.BlueStacks,
        _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, null)
    };
}
