using GarneRia.Engine.Device;

namespace SwBot.Core.Device;

/// <summary>
/// The session of the bot on one device, with its own cancellation of actions.
/// </summary>
public sealed class SwDeviceSession : DeviceSession, IDisposable
{
    /// <summary>
    /// A session on a stand-in device whose screens are the files of <paramref name="screens"/>, in
    /// name order.
    /// </summary>
    public SwDeviceSession(IDeviceInfo device, string screens)
        : this(new CFakeDeviceController(screens, device))
    {
    }

    public SwDeviceSession(IDeviceController controller)
        : base(controller, new ActionCancellation())
    {
    }

    /// <summary>
    /// Lets the controller clean up after itself, when it keeps anything.
    /// </summary>
    public void Dispose() => (Adb as IDisposable)?.Dispose();
}
