namespace SwBot.Core.Device;

/// <summary>
/// Opens the session through which the bot sees and touches a device.
/// </summary>
public interface ISwDeviceSessionFactory
{
    SwDeviceSession Open(SwDeviceInfo device);
}
