namespace SwBot.Core.Device;

/// <summary>
/// Where the devices come from and how a session is opened on one.
/// </summary>
public sealed class SwDeviceHost(ISwDeviceCatalog catalog, ISwDeviceSessionFactory sessions)
{
    public ISwDeviceCatalog Catalog { get; } = catalog;

    public ISwDeviceSessionFactory Sessions { get; } = sessions;
}
