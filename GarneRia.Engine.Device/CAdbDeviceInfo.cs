namespace GarneRia.Engine.Device;

/// <summary>
/// A device read from one line of <c>adb devices</c>, such as <c>127.0.0.1:5555	device</c>.
/// </summary>
public sealed class CAdbDeviceInfo : IDeviceInfo
{
    private const string ConsolePrefix = "emulator-";

    public CAdbDeviceInfo(string adbDevicesLine)
    {
        var parts = adbDevicesLine.Trim().Split((char[]?)null, 2, StringSplitOptions.RemoveEmptyEntries);
        Serial = parts.Length > 0 ? parts[0] : "";
        var state = parts.Length > 1 ? parts[1].Trim() : "";
        // "no permissions" is the one state of two words; it may be followed by a hint.
        State = SDeviceStateHelper.GetStateFromString(
            state.StartsWith("no permissions", StringComparison.OrdinalIgnoreCase) ? "no permissions" : state.Split(' ')[0]);
        Port = ParsePort(Serial);
    }

    public string DeviceString => Serial;

    public string Serial { get; }

    /// <summary>
    /// The port of host:port, the console port + 1 of emulator-N, otherwise -1.
    /// </summary>
    public int Port { get; }

    public DeviceState State { get; }

    public bool IsSameDeviceByPort(int adbPort) => Port != -1 && Port == adbPort;

    public bool IsEmulatorConsole => Serial.StartsWith(ConsolePrefix, StringComparison.Ordinal) && Port != -1;

    /// <summary>The address adb connects to for an emulator console; the serial otherwise.</summary>
    public string EmulatorAddress => IsEmulatorConsole ? $"127.0.0.1:{Port}" : Serial;

    public override string ToString() => $"{Serial} ({State})";

    private static int ParsePort(string serial)
    {
        if (serial.StartsWith(ConsolePrefix, StringComparison.Ordinal))
            return int.TryParse(serial[ConsolePrefix.Length..], out var console) ? console + 1 : -1;
        var colon = serial.LastIndexOf(':');
        return colon > 0 && int.TryParse(serial[(colon + 1)..], out var port) ? port : -1;
    }
}
