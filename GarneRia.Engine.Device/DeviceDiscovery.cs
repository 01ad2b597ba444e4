using GarneRia.Common;

namespace GarneRia.Engine.Device;

/// <summary>
/// Builds a descriptor for every device adb sees.
/// </summary>
public class DeviceDiscovery : IDeviceDiscovery
{
    private readonly IAdbController _adb;
    private readonly IBluestacksSettings _emulatorNames;

    public DeviceDiscovery(IAdbController adb, IBluestacksSettings emulatorNames)
    {
        _adb = adb;
        _emulatorNames = emulatorNames;
    }

    /// <summary>
    /// Connects the running emulators and, when given, the
    /// <paramref name="connectionString"/>, then describes every device that
    /// is not offline. The connection string is handed to <c>adb connect</c>
    /// untouched.
    /// </summary>
    public IReadOnlyList<DeviceDescriptor> Discover(string? connectionString = null)
    {
        // Emulators are connected before listing so that they show up among the online devices.
        _adb.ConnectEmulators();

        if (!string.IsNullOrEmpty(connectionString))
            _adb.RunCommand($"connect {connectionString}");

        var online = Online();

        // An emulator console whose address is not listed as a device of its
        // own: connect that address as well.
        var unlistedAddresses = online
            .Where(device => device.IsEmulatorConsole && online.All(other => other.Serial != device.EmulatorAddress))
            .Select(device => device.EmulatorAddress)
            .ToList();
        if (unlistedAddresses.Count > 0)
        {
            foreach (var address in unlistedAddresses)
                _adb.RunCommand($"connect {address}");
            // The list is taken again only when new addresses were connected, so that they can be
            // described.
            online = Online();
        }

        var result = new List<DeviceDescriptor>();
        foreach (var device in online)
        {
            // A console is described through the device listed at its emulator address, when there
            // is one, so both yield a single descriptor.
            var named = device.IsEmulatorConsole
                ? online.FirstOrDefault(other => other.Serial == device.EmulatorAddress) ?? device
                : device;
            if (result.Any(known => known.Info.Serial == named.Serial))
                continue;    // the console of a device already described
            TryAdd(result, named);
        }
        return result;
    }

    private List<IDeviceInfo> Online() =>
        _adb.GetDevices().Where(device => device.State != DeviceState.Offline).ToList();

    public DeviceDescriptor Describe(IDeviceInfo device) => DescribeDevice(device);

    private void TryAdd(List<DeviceDescriptor> result, IDeviceInfo device)
    {
        // A device whose port is -1 gets no descriptor.
        if (device.Port == -1)
            return;

        // A device that fails to describe is logged and left out, so the others are still
        // returned.
        try
        {
            result.Add(DescribeDevice(device));
        }
        catch (Exception e)
        {
            Log.Error(e, logName: Log.DefaultLogName);
        }
    }

    private DeviceDescriptor DescribeDevice(IDeviceInfo device)
    {
        var adb = _adb.GetAdbTargeted(device);
        var manufacturer = adb.Shell.GetProperty("ro.product.manufacturer");
        var model = adb.Shell.GetProperty("ro.product.model");
        var displayName = _emulatorNames.GetDisplayName(device.Port, $"{manufacturer} {model}");
        return new DeviceDescriptor(device, manufacturer, model, displayName);
    }
}
