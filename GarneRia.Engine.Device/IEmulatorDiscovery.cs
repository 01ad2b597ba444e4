namespace GarneRia.Engine.Device;

/// <summary>
/// Self-connect a ADB service without user executing subprocess 'adb connect ip:port'
/// </summary>
public interface IEmulatorDiscovery
{
    /// <summary>
    /// The emulator's name
    ///
    /// Used as a displayName
    /// </summary>
    string Name { get; }

    // Make ADB connect to this discovered emulator
    void Connect(IAdbController adb);
}
