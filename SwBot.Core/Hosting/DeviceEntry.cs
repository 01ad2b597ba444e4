using SwBot.Core.Device;

namespace SwBot.Core.Hosting;

/// <summary>
/// A device the host knows of. It stays the same object for as long as the host runs, so it may be
/// compared by reference; its state changes as the device comes and goes.
/// </summary>
public sealed class DeviceEntry
{
    internal DeviceEntry(SwDeviceInfo info) => Info = info;

    /// <summary>The id the API gives the device.</summary>
    public Guid Id { get; } = Guid.NewGuid();

    public string Serial => Info.Serial;

    /// <summary>The device as it was last found.</summary>
    public SwDeviceInfo Info { get; internal set; }

    /// <summary>The session on the device, once one could be opened.</summary>
    public SwDeviceSession? Session { get; internal set; }

    /// <summary>The device was found at the last look and its session is open.</summary>
    public bool IsConnected { get; internal set; }

    /// <summary>Why the device is not connected; null when it is.</summary>
    public string? Error { get; internal set; }

    /// <summary>The emulator instance the device belongs to, when known.</summary>
    public string? EmulatorKey { get; internal set; }

    /// <summary>Set once the emulator of the device closed, until it is attached again.</summary>
    public EmulatorClosure? EmulatorClosure { get; internal set; }

    public override string ToString() =>
        IsConnected ? Info.ToString() : $"{Info}: {Error}";
}
