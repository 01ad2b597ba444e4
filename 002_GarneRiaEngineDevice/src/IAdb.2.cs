namespace GarneRia.Engine.Device;

public interface IAdb
{
    /// <summary>Starts ADB server</summary>
    void StartServer();

    /// <summary>Stops ADB server</summary>
    void StopServer();

    /// <summary>Lists the ADB devices</summary>
    IReadOnlyList<IDeviceInfo> GetDevices();

    /// <summary>Targets an ADB device</summary>
    IAdbTargeted Target(string serialNumber);

    /// <summary>Runs the given ADB command</summary>
    string RunCommand(string command);
}
