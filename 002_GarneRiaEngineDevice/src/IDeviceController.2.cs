namespace GarneRia.Engine.Device;

public interface IDeviceController
{
    /// <summary>Gets an <see cref="IDeviceInfo"/> instance for the current device</summary>
    IDeviceInfo DeviceInfo { get; }

    /// <summary>Local path of the last screenshot taken with <see cref="DoScreenShot"/></summary>
    string LocalScreenPath { get; }

    /// <summary>
    /// Takes a screenshot and stores it locally as <paramref name="fileName"/>.
    /// <see cref="GetRawScreenshot"/> isn't stored in <see cref="LocalScreenPath" />
    /// </summary>
    string DoScreenShot(string fileName);

    /// <summary>How long the last screen capture took</summary>
    TimeSpan LastCaptureTime { get; }

    /// <summary>
    /// Returns raw screenshot in memory without file IO (unlike <see cref="DoScreenShot"/>)
    /// </summary>
    byte[] GetRawScreenshot();

    /// <summary>
    /// Starts the app process with the name <paramref name="processName"/>
    /// </summary>
    bool StartAppProcess(string processName);

    /// <summary>
    /// Kills the app process with the name <paramref name="processName"/>
    /// </summary>
    bool KillAppProcess(string processName);

    /// <summary>Check current focused running window by name</summary>
    bool IsProcessActive(string processName);


    /// <summary>
    /// Finds the name of a process starting with <paramref name="processNamePrefix"/>.
    /// 
    /// Method will return an empty string if doesn't exist
    /// </summary>
    string FindProcessNameByPrefix(string processNamePrefix);

    /// <summary>Input text on window popup</summary>
    bool InputText(string text);

    /// <summary>Sends a key event</summary>
    bool SendKeyevent(KeyCode keyCode);

    /// <summary>Main click. If count is higher than 1 it will execute multiple clicks</summary>
    bool Touch(int x, int y, int count = 1);

    /// <summary>Long press at the given point</summary>
    bool LongTouch(int x, int y);

    /// <summary>
    /// Swipe
    /// 
    /// Start from <paramref name="x1"/> and <paramref name="y1"/> to <paramref name="x2"/> and <paramref name="y2"/>
    /// </summary>
    bool Swipe(int x1, int y1, int x2, int y2);

    /// <summary>
    /// Swipe
    /// 
    /// Start from <paramref name="x1"/> and <paramref name="y1"/> to <paramref name="x2"/> and <paramref name="y2"/>
    /// 
    /// Swipe duration will be <paramref name="swipeDuration"/> ms (milliseconds)
    /// </summary>
    bool Swipe(int x1, int y1, int x2, int y2, int swipeDuration);

    /// <summary>Dumps proxy server settings</summary>
    string GetProxyServerSettings();

    /// <summary>Sets proxy server settings</summary>
    bool SetProxyServerSettings();

    /// <summary>
    ///  Used on initialization to connect to a device
    /// </summary>
    void ConnectToDevice();
}
