namespace GarneRia.Engine.Device;

/// <summary>
/// Automatic discovery of handsets: ask ADB which <i>devices</i> are attached and build a
/// <see cref="DeviceDescriptor"/> for each one.
/// </summary>
public interface IDeviceDiscovery
{
    /// <summary>
    /// Enumerates the devices, optionally using the given <paramref name="connectionString"/>.
    /// </summary>
    IReadOnlyList<DeviceDescriptor> Discover(string? connectionString = null);

    /// <summary>
    /// Builds one device's descriptor.
    /// </summary>
    DeviceDescriptor Describe(IDeviceInfo device);
}
