/*
 * Wraps one adb client, built from an executable path, together with a fixed list of emulator
 * discoveries, and also offers a lazily built shared instance. Device listing, targeting and
 * server calls pass straight to that client. Restart runs Shutdown, StartServer and
 * ConnectEmulators in that order, so emulators are reconnected only after a new server has
 * started.
 */
using System.Diagnostics;
using GarneRia.Common;

namespace GarneRia.Engine.Device;

public class CAdbController : IAdbController
{
    private static readonly object SyncRoot = new();
    private static IAdbController _adbController;
    private readonly IAdb _adb;
    private readonly IReadOnlyList<IEmulatorDiscovery> _emulators;

    public CAdbController(string adbPath, IEnumerable<IEmulatorDiscovery> emulators)
    {
        _adb = CAdb.New(adbPath);
        // ToList copies the discovery sequence, so it is enumerated only once here.
        _emulators = emulators.ToList();
    }

    public static IAdbController Instance
    {
        get
        {
            lock (SyncRoot)
            {
                // The first read builds the instance from AdbLocator.Resolve(null), so with no
                // custom path and no platform-tools folder it tries the bundled Adb folder, then
                // PATH, then falls back to the bundled path. The setter takes the same lock, so a
                // replacement cannot race this lazy build.
                _adbController ??= new CAdbController(AdbLocator.Resolve(null),
                    EmulatorDiscoveries.ForCurrentPlatform());
                return _adbController;
            }
        }
        set
        {
            lock (SyncRoot)
            {
                _adbController = value;
            }
        }
    }

    public IReadOnlyList<IDeviceInfo> GetDevices()
    {
        return _adb.GetDevices();
    }

    public IAdbTargeted GetAdbTargeted(IDeviceInfo deviceInfo)
    {
        return _adb.Target(deviceInfo.Serial);
    }

    public void RunCommand(string command)
    {
        _adb.RunCommand(command);
    }

    public void StopServer()
    {
        _adb.StopServer();
    }

    public void StartServer()
    {
        _adb.StartServer();
    }

    public void Shutdown()
    {
        StopServer();
        // After the server stop, every local process named adb is killed, not only the one started
        // from this path. A failed kill is logged and the loop goes on, and each handle is
        // disposed in finally.
        foreach (var process in Process.GetProcessesByName("adb"))
        {
            try
            {
                process.Kill();
                Log.Debug("Kill Adb process", Log.DefaultLogName);
            }
            catch (Exception e)
            {
                Log.Error("Can not kill adb: " + e.Message, Log.DefaultLogName);
            }
            finally
            {
                process.Dispose();
            }
        }
    }

    public void Restart()
    {
        Shutdown();
        StartServer();
        ConnectEmulators();
    }

    public void ConnectEmulators()
    {
        foreach (IEmulatorDiscovery discovery in _emulators)
        {
            try
            {
                // Each discovery is given this controller. An exception from one is logged and
                // does not stop the others from connecting.
                discovery.Connect(this);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while connect to " + discovery.Name + ".", Log.DefaultLogName);
            }
        }
    }
}
