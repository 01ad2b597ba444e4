namespace GarneRia.Engine.Device;

/// <summary>
/// One emulator instance defined on the host. <see cref="Key"/> is unique across kinds (for example
/// <c>BlueStacks:Pie64</c>); <see cref="IsRunning"/> is what was seen when the list was read.
/// </summary>
public sealed record EmulatorInstance(
    string Key,
    EmulatorKind Kind,
    string Name,
    string DisplayName,
    int? AdbPort,
    bool IsRunning,
    EmulatorSettings Settings,
    bool? AdbEnabled);
