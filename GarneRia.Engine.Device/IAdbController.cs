namespace GarneRia.Engine.Device;

/// <summary>
/// This interface is used for full control over ADB 
/// </summary>
public interface IAdbController
{
    /// <summary>
    /// Gets the list of devices known to ADB.
    /// </summary>
    IReadOnlyList<IDeviceInfo> GetDevices();

    /// <summary>Gets an ADB targeted instance for the given <paramref name="deviceInfo"/></summary>
    IAdbTargeted GetAdbTargeted(IDeviceInfo deviceInfo);

    /// <summary>
    /// Runs the given ADB <paramref name="command"/>.
    /// </summary>
    void RunCommand(string command);

    /// <summary>Stops ADB server</summary>
    void StopServer();

    /// <summary>Starts ADB server</summary>
    void StartServer();

    /// <summary>Shutdowns ADB server</summary>
    void Shutdown();

    /// <summary>Restarts ADB server</summary>
    void Restart();

    /// <summary>
    /// Asks the installed emulators to expose their ADB endpoints.
    /// </summary>
    void ConnectEmulators();
}
