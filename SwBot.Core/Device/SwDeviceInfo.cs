using GarneRia.Engine.Device;

namespace SwBot.Core.Device;

/// <summary>
/// A device the bot can work on, as discovery described it.
/// </summary>
public sealed class SwDeviceInfo(DeviceDescriptor device)
{
    public DeviceDescriptor Device { get; } = device;

    /// <summary>The name shown to the user: the emulator's own name, else maker and model.</summary>
    public string DisplayName => Device.DisplayName;

    public string Serial => Device.Serial;

    public override string ToString() => $"{DisplayName} ({Serial})";
}
