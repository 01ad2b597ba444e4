/*
 * Sends each command to one device by putting "-s serial" before it and running it through the
 * shared CAdb; the shell built here calls back into this object, so its commands carry the serial
 * too.
 */
namespace GarneRia.Engine.Device;

/// <summary>
/// The adb commands of one device, each sent with <c>-s serial</c>.
/// </summary>
public sealed class CAdbTargeted : IAdbTargeted
{
    private readonly CAdb _adb;
    private readonly string _serial;

    internal CAdbTargeted(CAdb adb, string serial)
    {
        _adb = adb;
        _serial = serial;
        Shell = new CShell(this);
    }

    public IShell Shell { get; }

    public void Pull(string remotePath, string localPath) => RunCommand($"pull {remotePath} \"{localPath}\"");

    public void Push(string localPath, string remotePath) => RunCommand($"push \"{localPath}\" {remotePath}");

    public string GetScreenshot(string remoteFilePath)
    {
        Shell.RunCommand("screencap -p " + remoteFilePath);
        return remoteFilePath;
    }

    /// <summary>
    /// The image comes straight from RunBytes, because RunCommand decodes output as UTF-8 text,
    /// which would spoil the PNG bytes.
    /// </summary>
    public byte[] GetRawScreenshotBytes() => _adb.RunBytes($"-s {_serial} exec-out screencap -p");

    public string RunCommand(string command) => _adb.RunCommand($"-s {_serial} {command}");

    public string GetProperty(string property) => Shell.GetProperty(property);
}
