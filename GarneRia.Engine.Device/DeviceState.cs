namespace GarneRia.Engine.Device;

/// <summary>
/// The state of a device as `adb devices` prints it.
/// </summary>
public enum DeviceState
{
    Unknown,
    Online,
    Offline,
    Unauthorized,
    NoPermissions,
    Bootloader,
    Recovery,
    Sideload,
    Host,
}
