namespace GarneRia.Engine.Device;

public interface IBluestacksSettings
{
    /// <summary>
    /// Custom mapping from ADB port to bluestacks instance name.
    /// </summary>
    void AddDisplayNameForPort(int port, string displayName);
    
    /// <summary>Gets a custom name first, default name second</summary>
    string GetDisplayNameByPort(int port, string customName, string defaultDisplayName);
    
    /// <summary>Gets default display name by port</summary>
    string GetDisplayName(int port, string defaultDisplayName);
}
