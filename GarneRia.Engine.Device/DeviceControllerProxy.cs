/*
 * Builds a CDeviceController from the same arguments and sends every device action through
 * RetryHelper.Do, labelled with the device's friendly name. The properties read straight from the
 * inner controller and skip the helper. IsProcessActive adds a reconnect and a second check when
 * the first check reports false.
 */
using GarneRia.Common;

namespace GarneRia.Engine.Device;

public class DeviceControllerProxy : IDeviceController
{
    private readonly IDeviceController _deviceController;
    private readonly IDeviceInfo _deviceInfo;

    public DeviceControllerProxy(IDeviceInfo deviceInfo, IAdbController adb, string workDirectory)
    {
        _deviceController = new CDeviceController(deviceInfo, adb, workDirectory);
        _deviceInfo = deviceInfo;
    }

    public IDeviceInfo DeviceInfo => _deviceController.DeviceInfo;

    public string LocalScreenPath => _deviceController.LocalScreenPath;

    public TimeSpan LastCaptureTime => _deviceController.LastCaptureTime;

    /// <summary>
    /// Exceptions from the inner controller, such as a missing or locked screenshot file, reach
    /// RetryHelper.Do first.
    /// </summary>
    public string DoScreenShot(string fileName)
    {
        return RetryHelper.Do(() => _deviceController.DoScreenShot(fileName), DeviceInfo.GetFriendlyName());
    }

    public byte[] GetRawScreenshot()
    {
        return RetryHelper.Do(() => _deviceController.GetRawScreenshot(), DeviceInfo.GetFriendlyName());
    }

    public bool StartAppProcess(string processName)
    {
        return RetryHelper.Do(() => _deviceController.StartAppProcess(processName), DeviceInfo.GetFriendlyName());
    }

    public bool KillAppProcess(string processName)
    {
        return RetryHelper.Do(() => _deviceController.KillAppProcess(processName), DeviceInfo.GetFriendlyName());
    }

    public bool IsProcessActive(string processName)
    {
        var active = RetryHelper.Do(() => _deviceController.IsProcessActive(processName), DeviceInfo.GetFriendlyName());
        // Only a false result triggers the reconnect, not an exception. The device is then
        // reconnected on its loopback port and checked once more, and a second false is returned
        // as is.
        if (!active)
        {
            ConnectToDevice();
            active = RetryHelper.Do(() => _deviceController.IsProcessActive(processName), DeviceInfo.GetFriendlyName());
        }
        return active;
    }

    public string FindProcessNameByPrefix(string processNamePrefix)
    {
        return RetryHelper.Do(() => _deviceController.FindProcessNameByPrefix(processNamePrefix),
            DeviceInfo.GetFriendlyName());
    }

    public bool InputText(string text)
    {
        return RetryHelper.Do(() => _deviceController.InputText(text), DeviceInfo.GetFriendlyName());
    }

    public bool SendKeyevent(KeyCode keyCode)
    {
        return RetryHelper.Do(() => _deviceController.SendKeyevent(keyCode), DeviceInfo.GetFriendlyName());
    }

    /// <summary>
    /// Goes through the overload that takes a key, so a Back press passes through the helper only
    /// once.
    /// </summary>
    public bool SendKeyevent() => SendKeyevent(KeyCode.Back);

    public bool Touch(int x, int y, int count = 1)
    {
        // A repeated attempt reruns the whole inner Touch, which picks a new offset and duration,
        // so a repeated tap may land at a different point.
        return RetryHelper.Do(() => _deviceController.Touch(x, y, count), DeviceInfo.GetFriendlyName());
    }

    public bool LongTouch(int x, int y)
    {
        return RetryHelper.Do(() => _deviceController.LongTouch(x, y), DeviceInfo.GetFriendlyName());
    }

    public bool Swipe(int x1, int y1, int x2, int y2)
    {
        return RetryHelper.Do(() => _deviceController.Swipe(x1, y1, x2, y2), DeviceInfo.GetFriendlyName());
    }

    public bool Swipe(int x1, int y1, int x2, int y2, int swipeDuration)
    {
        return RetryHelper.Do(() => _deviceController.Swipe(x1, y1, x2, y2, swipeDuration),
            DeviceInfo.GetFriendlyName());
    }

    public string GetProxyServerSettings()
    {
        return RetryHelper.Do(() => _deviceController.GetProxyServerSettings(), DeviceInfo.GetFriendlyName());
    }

    public bool SetProxyServerSettings()
    {
        // A repeated attempt reruns the whole sequence of turning wifi off, pushing the file and
        // turning wifi on.
        return RetryHelper.Do(() => _deviceController.SetProxyServerSettings(), DeviceInfo.GetFriendlyName());
    }

    public void ConnectToDevice()
    {
        RetryHelper.Do(() => _deviceController.ConnectToDevice(), DeviceInfo.GetFriendlyName());
    }
}
