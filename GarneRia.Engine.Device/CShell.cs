using GarneRia.Common;

namespace GarneRia.Engine.Device;

/// <summary>
/// <c>adb shell</c> of one device.
/// </summary>
public sealed class CShell : IShell
{
    private readonly IAdbTargeted _device;

    internal CShell(IAdbTargeted device)
    {
        _device = device;
    }

    public string RunCommand(string command) => RunCommand(command, false);

    public string RunCommand(string command, bool isLoggingEnabled)
    {
        var result = _device.RunCommand("shell " + command);
        if (isLoggingEnabled)
            Log.Trace($"[ADB] shell {command}: {result.Trim()}");
        return result;
    }

    /// <summary>
    /// <c>input text</c> takes no spaces, so each is sent as <c>%s</c>; the text is quoted for the
    /// device shell.
    /// </summary>
    public void Input(string text) =>
        RunCommand("input text '" + text.Replace(" ", "%s").Replace("'", "'\\''") + "'");

    public void Input(KeyCode key) => RunCommand($"input keyevent {(int)key}");

    public string GetProperty(string property) => RunCommand("getprop " + property).Trim();
}
