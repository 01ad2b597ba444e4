namespace GarneRia.Engine.Device;

public interface IDeviceInfo
{
    /// <summary>Device connection string</summary>
    string DeviceString { get; }

    /// <summary>Main ADB identifier</summary>
    string Serial { get; }

    /// <summary>ADB port of the device</summary>
    int Port { get; }

    /// <summary>running, offline, unauthorized...</summary>
    DeviceState State { get; }

    /// <summary>
    /// Determines whether <paramref name="adbPort"/> refers to this device
    /// </summary>
    bool IsSameDeviceByPort(int adbPort);
    
    /// <summary>Whether the device is an emulator console</summary>
    bool IsEmulatorConsole { get; }

    /// <summary>
    /// Address of the emulator
    /// </summary>
    string EmulatorAddress { get; }

}
