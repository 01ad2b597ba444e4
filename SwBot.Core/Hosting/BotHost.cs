using GarneRia.Engine.Device;
using SwBot.Core.Actions;
using SwBot.Core.Device;
using SwBot.Core.Licensing;
using SwBot.Core.Paths;
using SwBot.Model;

namespace SwBot.Core.Hosting;

/// <summary>
/// The bot of one signed-in account: its devices, the bots opened on them and the licence that
/// lets their farms run.
/// </summary>
public sealed class BotHost : IDisposable
{
    private readonly CLicenseManager _licenses;
    private readonly object _lock = new();
    private readonly List<BotInstance> _instances = [];

    /// <summary>
    /// A host over the devices adb sees, named by <paramref name="emulators"/>; their screens are kept under the application folder.
    /// </summary>
    /// <param name="context">Where completions would be posted; the host posts none, so null does.</param>
    public BotHost(CUser user, SynchronizationContext? context, IEmulatorInstances emulators)
        : this(user, context, AdbDevices(emulators), new CLicenseManager(user))
    {
    }

    public BotHost(CUser user, SynchronizationContext? context, DeviceManager devices, CLicenseManager licenses)
    {
        User = user;
        Devices = devices;
        _licenses = licenses;
        // Every check asks the server again, so a renewed licence counts without a new sign-in.
        Enforcer = new LicenseEnforcer(_licenses.Refresh, RunningFarms);
    }

    public CUser User { get; }

    /// <summary>The licence as the server last gave it; null before it gave one.</summary>
    public CLicense? LastLicense => _licenses.LastLicense;

    public DeviceManager Devices { get; }

    /// <summary>The bots opened so far, in the order opened.</summary>
    public IReadOnlyList<BotInstance> Instances
    {
        get
        {
            lock (_lock) return _instances.ToArray();
        }
    }

    /// <summary>Stops the farms the licence does not allow.</summary>
    public LicenseEnforcer Enforcer { get; }

    /// <summary>Reads the licence and keeps the farms within it from now on.</summary>
    public void Start()
    {
        _licenses.Refresh();
        Enforcer.Start();
    }

    /// <summary>Takes in a bot opened on one of the devices; it goes with the host and works for its account.</summary>
    public void Add(BotInstance instance)
    {
        instance.User = User;
        lock (_lock) _instances.Add(instance);
    }

    public void Dispose()
    {
        Enforcer.Dispose();
        foreach (var instance in Instances)
            instance.Dispose();
        Devices.Dispose();
    }

    /// <summary>The stops of the farms that run, those opened first first, so they are kept.</summary>
    private IReadOnlyList<Action> RunningFarms() =>
        Instances.Select(instance => instance.FarmController)
            .Where(farm => farm.Status == ETaskStatus.Running)
            .Select(farm => (Action)farm.Stop)
            .ToList();

    private static DeviceManager AdbDevices(IEmulatorInstances emulators)
    {
        var adb = CAdbController.Instance;
        var discovery = new DeviceDiscovery(adb, new CBluestacksSettings(emulators));
        var screens = Path.Combine(AppPaths.LocalApplicationFolder, "Devices");
        return new DeviceManager(new SwDeviceHost(new AdbDeviceCatalog(discovery), new AdbDeviceSessions(adb, screens)), adb);
    }
}
