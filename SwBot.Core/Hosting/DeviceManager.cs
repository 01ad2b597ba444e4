using GarneRia.Common;
using GarneRia.Engine.Device;
using SwBot.Core.Device;

namespace SwBot.Core.Hosting;

/// <summary>
/// The devices of the host: found through the catalog, each with a session opened once. A device
/// that is gone stays listed, not connected, so its id and its bot stay the same when it is back.
/// </summary>
public sealed class DeviceManager : IDisposable
{
    private readonly SwDeviceHost _host;
    private readonly IAdbController _adb;
    private readonly object _lock = new();
    private readonly List<DeviceEntry> _devices = [];

    public DeviceManager(SwDeviceHost host, IAdbController adb)
    {
        _host = host;
        _adb = adb;
    }

    /// <summary>Every device found since the start, in the order found.</summary>
    public IReadOnlyList<DeviceEntry> Devices
    {
        get
        {
            lock (_lock) return _devices.ToArray();
        }
    }

    /// <summary>Starts the adb server and looks for the devices; returns them.</summary>
    public IReadOnlyList<DeviceEntry> Start()
    {
        _adb.StartServer();
        return Refresh();
    }

    /// <summary>
    /// Looks for the devices again, after connecting <paramref name="connectionString"/> when given.
    /// New ones are added, found ones connected, the others marked as not connected.
    /// </summary>
    public IReadOnlyList<DeviceEntry> Refresh(string? connectionString = null)
    {
        // Discovery talks to adb and may take seconds, so it runs outside the lock.
        var found = _host.Catalog.Discover(connectionString);
        lock (_lock)
        {
            foreach (var info in found)
            {
                var entry = _devices.FirstOrDefault(device => device.Serial == info.Serial);
                if (entry is null)
                    _devices.Add(entry = new DeviceEntry(info));
                Connect(entry, info);
            }
            foreach (var lost in _devices.Where(device => device.IsConnected && found.All(info => info.Serial != device.Serial)))
                Disconnect(lost, "adb does not see the device.");
            return _devices.ToArray();
        }
    }

    /// <summary>
    /// Tries the device again: a network device is connected by its address first. A failure is
    /// kept as the device's error.
    /// </summary>
    public void Reconnect(DeviceEntry device)
    {
        try
        {
            Refresh(device.Serial.Contains(':') ? device.Serial : null);
        }
        catch (Exception error)
        {
            Log.Error(error, "Can not reconnect " + device.Serial + ".");
            lock (_lock)
                if (!device.IsConnected)
                    device.Error = error.Message;
        }
    }

    /// <summary>
    /// Links the emulator to the device of its key, else to an unlinked device on its adb port;
    /// null when there is none.
    /// </summary>
    public DeviceEntry? BindEmulator(string key, int port)
    {
        lock (_lock)
        {
            var entry = _devices.FirstOrDefault(device => device.EmulatorKey == key)
                ?? _devices.FirstOrDefault(device => device.EmulatorKey is null && device.Info.Device.Info.IsSameDeviceByPort(port));
            if (entry is not null)
                entry.EmulatorKey = key;
            return entry;
        }
    }

    /// <summary>
    /// Connects the adb port of a running emulator, looks for the devices again and links the
    /// emulator to its device; null when adb shows none on that port.
    /// </summary>
    public DeviceEntry? AttachEmulator(string key, int port)
    {
        Refresh($"127.0.0.1:{port}");
        return BindEmulator(key, port);
    }

    /// <summary>Whether adb has a device on the port that answers.</summary>
    public bool IsEmulatorOnline(int port) =>
        _adb.GetDevices().Any(device => device.State == DeviceState.Online && device.IsSameDeviceByPort(port));

    /// <summary>
    /// Marks the device as closed with its emulator; the adb connection to the port, when given, is
    /// dropped, so adb does not keep a dead device.
    /// </summary>
    public void MarkEmulatorClosed(DeviceEntry device, EmulatorClosure closure, int? port)
    {
        lock (_lock)
        {
            device.EmulatorClosure = closure;
            Disconnect(device, "The emulator is closed.");
        }
        if (port is null)
            return;
        try
        {
            _adb.RunCommand($"disconnect 127.0.0.1:{port}");
        }
        catch (Exception error)
        {
            // adb that never had the connection says so with an error: nothing is left to drop.
            Log.Error(error, "Can not disconnect the port " + port + ".");
        }
    }

    public void Dispose()
    {
        lock (_lock)
            foreach (var device in _devices)
                device.Session?.Dispose();
    }

    private void Connect(DeviceEntry entry, SwDeviceInfo info)
    {
        entry.Info = info;
        try
        {
            // A session is opened once: a bot on the device keeps using it when the device is back.
            entry.Session ??= _host.Sessions.Open(info);
            entry.IsConnected = true;
            entry.Error = null;
            entry.EmulatorClosure = null;
        }
        catch (Exception error)
        {
            Log.Error(error, "Can not open a session on " + info + ".");
            Disconnect(entry, error.Message);
        }
    }

    private static void Disconnect(DeviceEntry entry, string error)
    {
        entry.IsConnected = false;
        entry.Error = error;
    }
}
