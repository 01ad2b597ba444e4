/*
 * Runs cancellable input actions and screenshots against a single device controller. Each input
 * action first checks the shared ActionCancellation, then calls the controller, and then pauses
 * through ActionWait; SendText is the exception and does not pause. Screenshots are stored through
 * a ScreenBuffer in the controller's local screen folder, and their durations go into Timings.
 */
using System.Diagnostics;
using GarneRia.Common;

namespace GarneRia.Engine.Device;

public class DeviceSession
{
    public const int DefaultWaitMs = 1500;

    private const int SwipeWaitMs = 2500;
    private const int DeleteWaitMs = 2000;

    public ScreenshotTimings Timings { get; } = new(ScreenshotTimings.DefaultCapacity);

    public DeviceSession(IDeviceController controller, ActionCancellation cancellation)
    {
        Adb = controller;
        Cancellation = cancellation;

        // Created before the ScreenBuffer is built so that the folder passed to it exists;
        // CreateDirectory does nothing when the folder is already there.
        Directory.CreateDirectory(Adb.LocalScreenPath);
        // Passes a null name to the buffer when the controller has no DeviceInfo.
        Screens = new ScreenBuffer(Adb.LocalScreenPath, ScreenBuffer.DefaultCapacity, Adb.DeviceInfo?.GetFriendlyName());
    }

    public IDeviceController Adb { get; }
    public ActionCancellation Cancellation { get; }
    public CancellationToken ActionCancellationToken => Cancellation.Token;

    public string ScreenFolderPath => Adb.LocalScreenPath;
    public string SerialNumber => Adb.DeviceInfo.Serial;

    public ScreenBuffer Screens { get; }

    public void Click(int x, int y) => Click(x, y, DefaultWaitMs);

    public void Click(int x, int y, int timeoutInMs)
    {
        Cancellation.ThrowIfCancelled();
        Adb.Touch(x, y, 1);
        ActionWait(timeoutInMs);
    }

    public void LongClick(int x, int y, int timeMs, int wait = DefaultWaitMs)
    {
        Cancellation.ThrowIfCancelled();
        // A long press is sent as a swipe from a point to that same point, lasting timeMs.
        Adb.Swipe(x, y, x, y, timeMs);
        ActionWait(wait);
    }

    public void MouseSwipe(int fromX, int fromY, int toX, int toY)
    {
        Cancellation.ThrowIfCancelled();
        Adb.Swipe(fromX, fromY, toX, toY);
        ActionWait(SwipeWaitMs);
    }

    public void SendBack(int wait = DefaultWaitMs) => SendKey(KeyCode.Back, wait);
    public void SendEnter(int wait = DefaultWaitMs) => SendKey(KeyCode.Enter, wait);
    public void SendDelete() => SendKey(KeyCode.Del, DeleteWaitMs);

    public void SendText(string text)
    {
        Cancellation.ThrowIfCancelled();
        // No pause follows typing, so callers must wait themselves before the next step if they
        // need to.
        Adb.InputText(text);
    }

    public void UpdateProxySettings() => Adb.SetProxyServerSettings();
    public string? GetProxySettings() => Adb.GetProxyServerSettings();

    private void SendKey(KeyCode keyCode, int wait)
    {
        Cancellation.ThrowIfCancelled();
        Adb.SendKeyevent(keyCode);
        ActionWait(wait);
    }

    public string DoScreenshot()
    {
        Cancellation.ThrowIfCancelled();
        
        var stopWatch = Stopwatch.StartNew();
        // The buffer proposes the path, but the path the controller returns is the one committed
        // and returned.
        var path = Adb.DoScreenShot(Screens.NextPath());
        Screens.Commit(path);
        RecordTiming(stopWatch);
        return path;
    }

    protected void RecordTiming(Stopwatch total)
    {
        // Pairs the controller's own capture time with the total wall time, which also includes
        // the commit, so the difference between them shows the overhead.
        Timings.Add(new ScreenshotTiming(
            DateTime.UtcNow,
            Adb.LastCaptureTime.TotalMilliseconds,
            total.Elapsed.TotalMilliseconds));
    }

    /// <summary>
    /// Pauses between actions, aborting when the session is cancelled.
    /// </summary>
    public void ActionWait(int ms) => Cancellation.Wait(ms);
}
