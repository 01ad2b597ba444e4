using SwBot.Daemon;

namespace SwBot.Core.Hosting;

/// <summary>
/// The bots opened on the devices of the running host, one per device.
/// </summary>
public interface IBots
{
    /// <summary>The bot of the device, opened under the device's profile if it is not yet.</summary>
    /// <exception cref="InvalidOperationException">There is no host, or the device can not take a bot.</exception>
    IBot Open(DeviceEntry device);

    /// <summary>The bot of the device; null when none is opened.</summary>
    IBot? TryGet(DeviceEntry device);

    /// <summary>Why the last opening of a bot on the device failed; null when it did not.</summary>
    string? OpenError(DeviceEntry device);
}
