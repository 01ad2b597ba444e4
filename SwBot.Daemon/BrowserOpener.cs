using System.Diagnostics;

namespace SwBot.Daemon;

/// <summary>Opens a page in the user's browser.</summary>
public interface IBrowserOpener
{
    void Open(string url);
}

/// <summary>
/// The system's default browser: the shell on Windows, <c>open</c> on macOS, <c>xdg-open</c> elsewhere.
/// </summary>
public sealed class BrowserOpener : IBrowserOpener
{
    /// <summary>A browser that does not open is not worth stopping for: the link is printed anyway.</summary>
    public void Open(string url)
    {
        try
        {
            using var process = OperatingSystem.IsWindows() ? Process.Start(new ProcessStartInfo(url) { UseShellExecute = true })
                : Process.Start(OperatingSystem.IsMacOS() ? "open" : "xdg-open", url);
        }
        catch (Exception error) when (error is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            Console.Error.WriteLine("The browser could not be opened: " + error.Message);
        }
    }

    /// <summary>
    /// The setting decides when it reads as true or false; else an installed copy with a display opens it.
    /// </summary>
    public static bool ShouldOpen(string? setting, bool installed, bool hasDisplay) =>
        bool.TryParse(setting, out var open) ? open : installed && hasDisplay;

    /// <summary>On Linux a display is a DISPLAY or WAYLAND_DISPLAY; Windows and macOS have one.</summary>
    public static bool HasDisplay() =>
        !OperatingSystem.IsLinux()
        || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY"))
        || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("WAYLAND_DISPLAY"));
}
