namespace GarneRia.Engine.Device;

/// <summary>
/// Display names of devices by adb port: the names set by hand, then those of the emulator
/// instances listening on that port.
/// </summary>
public sealed class CBluestacksSettings : IBluestacksSettings
{
    private readonly IEmulatorInstances _emulators;
    private readonly Dictionary<int, string> _names = new();

    public CBluestacksSettings(IEmulatorInstances? emulators = null)
    {
        _emulators = emulators ?? NoEmulatorInstances.Instance;
    }

    public void AddDisplayNameForPort(int port, string displayName)
    {
        lock (_names)
            _names[port] = displayName;
    }

    public string GetDisplayNameByPort(int port, string customName, string defaultDisplayName) =>
        string.IsNullOrWhiteSpace(customName) ? GetDisplayName(port, defaultDisplayName) : customName;

    public string GetDisplayName(int port, string defaultDisplayName)
    {
        lock (_names)
            if (_names.TryGetValue(port, out var name))
                return name;
        return _emulators.List().FirstOrDefault(instance => instance.AdbPort == port)?.DisplayName ?? defaultDisplayName;
    }
}
