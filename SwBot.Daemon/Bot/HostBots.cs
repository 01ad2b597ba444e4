using System.Collections.Concurrent;

namespace SwBot.Daemon;

/// <summary>
/// The bots of the running host: one <see cref="Bot"/> per device, kept among the host's instances.
/// A new host (another sign-in) starts with none.
/// </summary>
public sealed class HostBots(DaemonRuntime runtime, IProfiles profiles) : IBots
{
    private readonly object _lock = new();
    private readonly ConcurrentDictionary<Guid, string> _errors = new();

    /// <summary>
    /// Opens the bot under the device's profile; the reason of a failure is kept until an open
    /// succeeds.
    /// </summary>
    public IBot Open(DeviceEntry device)
    {
        lock (_lock)
        {
            try
            {
                var host = runtime.Host ?? throw new InvalidOperationException("The daemon is not running: " + runtime.State + ".");
                if (TryGet(device) is { } opened)
                    return opened;
                if (!device.IsConnected)
                    throw new InvalidOperationException("The device is not connected: " + device.Error);
                var profile = profiles.Current(device.Serial)
                    ?? throw new InvalidOperationException("The device has no profile: choose one for it first.");
                var bot = new Bot(device, profile.Id);
                host.Add(bot);
                _errors.TryRemove(device.Id, out _);
                return bot;
            }
            catch (Exception error)
            {
                _errors[device.Id] = error.Message;
                throw;
            }
        }
    }

    public IBot? TryGet(DeviceEntry device) =>
        runtime.Host?.Instances.FirstOrDefault(instance => instance.Device == device) as IBot;

    public string? OpenError(DeviceEntry device) => _errors.GetValueOrDefault(device.Id);
}
