namespace GarneRia.Engine.Device;

/// <summary>
/// ADB operations targeted at a single device.
/// </summary>
public interface IAdbTargeted
{
    ///<summary>Raw terminal shell</summary>
    IShell Shell { get; }

    /// <summary>Pulls a remote file into the host box</summary>
    void Pull(string remotePath, string localPath);

    /// <summary>Pushes a local file into the device box</summary>
    void Push(string localPath, string remotePath);

    /// <summary>
    /// Takes a screenshot of the device and saves it to the device, returning the remote path.
    /// 
    /// Later use <see cref="Pull(string, string)"/> to retrieve the image
    /// </summary>
    string GetScreenshot(string remoteFilePath);

    /// <summary>
    /// Retrieves the raw screenshot bytes from the device
    /// </summary>
    byte[] GetRawScreenshotBytes();

    /// <summary>Runs an adb command (not a shell one) targeted at the device.</summary>
    string RunCommand(string command);

    /// <summary>Gets a value of the given device property</summary>
    string GetProperty(string property);
}
