using GarneRia.Engine.Device;

namespace SwBot.Core.Device;

/// <summary>
/// The devices adb sees.
/// </summary>
public sealed class AdbDeviceCatalog(DeviceDiscovery discovery) : ISwDeviceCatalog
{
    public IReadOnlyList<SwDeviceInfo> Discover(string? connectionString = null) =>
        discovery.Discover(connectionString).Select(device => new SwDeviceInfo(device)).ToList();
}

/// <summary>
/// Sessions on devices over adb; each device keeps its screens in a folder of its own under
/// <paramref name="workDirectory"/>.
/// </summary>
public sealed class AdbDeviceSessions(IAdbController adb, string workDirectory) : ISwDeviceSessionFactory
{
    public SwDeviceSession Open(SwDeviceInfo device) =>
        new(new DeviceControllerProxy(device.Device.Info, adb, workDirectory));
}
