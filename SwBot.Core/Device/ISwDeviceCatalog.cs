namespace SwBot.Core.Device;

/// <summary>
/// Finds the devices the bot can work on.
/// </summary>
public interface ISwDeviceCatalog
{
    /// <summary>
    /// The devices found now; <paramref name="connectionString"/>, when given, is connected first.
    /// </summary>
    IReadOnlyList<SwDeviceInfo> Discover(string? connectionString = null);
}
