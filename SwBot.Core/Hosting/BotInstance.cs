using System.Runtime.CompilerServices;
using SwBot.Core.Device;

namespace SwBot.Core.Hosting;

/// <summary>
/// One bot opened on a device under a settings profile. The parts kept per profile are made when
/// first asked for and forgotten when the profile changes.
/// </summary>
public partial class BotInstance : IDisposable
{
    private readonly object _partsLock = new();
    private readonly Dictionary<string, object> _parts = [];

    public BotInstance(DeviceEntry device, Guid profileId)
    {
        Device = device;
        Session = device.Session ?? throw new InvalidOperationException("The device " + device.Serial + " has no session: " + device.Error);
        ProfileId = profileId;
    }

    public DeviceEntry Device { get; }

    public SwDeviceSession Session { get; }

    /// <summary>The settings profile the bot works under.</summary>
    public Guid ProfileId { get; private set; }

    /// <summary>The steps of the bot's work.</summary>
    public TaskLog Log { get; } = new();

    /// <summary>
    /// Works under another profile from now on, assigned to the device: the parts of the old one are let go (disposed when
    /// they can be) and made again from the new one when asked for.
    /// </summary>
    public void SwitchProfile(Guid profileId)
    {
        lock (_partsLock)
        {
            Settings.CDeviceSettingsManager.Instance.AssignProfile(Device.Serial, profileId);
            ProfileId = profileId;
            ForgetParts();
        }
    }

    /// <summary>
    /// The part of the current profile that <paramref name="name"/> stands for, made by
    /// <paramref name="create"/> on first use.
    /// </summary>
    protected T Part<T>(Func<T> create, [CallerMemberName] string name = "") where T : class
    {
        lock (_partsLock)
        {
            if (_parts.TryGetValue(name, out var part))
                return (T)part;
            var made = create();
            _parts[name] = made;
            return made;
        }
    }

    public void Dispose()
    {
        lock (_partsLock)
            ForgetParts();
    }

    private void ForgetParts()
    {
        foreach (var part in _parts.Values.OfType<IDisposable>())
            part.Dispose();
        _parts.Clear();
    }
}
