using System.Runtime.Versioning;
using Microsoft.Win32;

namespace GarneRia.Engine.Device;

/// <summary>
/// Reads and writes the instances of an installed BlueStacks (Nxt) engine.
/// </summary>
public static class BluestacksInstallation
{
    private const string RegistryPath = @"SOFTWARE\BlueStacks_nxt";

    private const string ConfFileName = "bluestacks.conf";
    private const string PlayerFileName = "HD-Player.exe";

    [SupportedOSPlatform("windows")]
    public static IReadOnlyList<BluestacksInstance> ReadInstances() => Read().Instances;

    /// <summary>
    /// The instances and the adb access of the installed engine, empty when
    /// there is no configuration file.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static BluestacksConfContent Read() => Read(ConfPath());

    /// <summary>The instances and the adb access of the configuration file at <paramref name="path"/>.</summary>
    public static BluestacksConfContent Read(string? path)
    {
        // An engine that is not installed reads as empty, whereas Write throws.
        if (path == null || !File.Exists(path))
            return new BluestacksConfContent([], null);

        return BluestacksConf.Parse(ReadLines(path));
    }

    /// <summary>
    /// Applies <paramref name="values"/> to the installed engine's
    /// bluestacks.conf, creating keys that were not set before. Every other
    /// line is written back as it was; the file is written as UTF-8 without
    /// a byte order mark and with <c>\n</c> line endings.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static void Write(IReadOnlyDictionary<string, string> values) => Write(ConfPath(), values);

    /// <summary>Applies <paramref name="values"/> to the configuration file at <paramref name="path"/>, as above.</summary>
    public static void Write(string? path, IReadOnlyDictionary<string, string> values)
    {
        if (path == null || !File.Exists(path))
            throw new InvalidOperationException("BlueStacks is not installed: there is no bluestacks.conf.");

        // Reading and writing share one stream opened with full sharing, so a running BlueStacks
        // may keep the file open.
        using var stream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.Read | FileShare.Write | FileShare.Delete);
        var content = string.Concat(
            BluestacksConf.SetValues(ReadLines(stream), values).Select(line => line + "\n"));

        // UTF8Encoding(false) writes no byte order mark.
        var bytes = new System.Text.UTF8Encoding(false).GetBytes(content);
        stream.Position = 0;
        stream.Write(bytes);
        // The file is truncated to the new length, so shorter content leaves no old bytes behind.
        stream.SetLength(bytes.Length);
    }

    /// <summary>
    /// The emulator application, <c>HD-Player.exe</c>, in the directory
    /// BlueStacks is installed in.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static string? PlayerPath()
    {
        var installDir = RegistryValue("InstallDir");
        return string.IsNullOrEmpty(installDir) ? null : Path.Combine(installDir, PlayerFileName);
    }

    [SupportedOSPlatform("windows")]
    private static string? ConfPath()
    {
        var userDefinedDir = RegistryValue("UserDefinedDir");
        // The configuration lives under UserDefinedDir, not InstallDir.
        return string.IsNullOrEmpty(userDefinedDir) ? null : Path.Combine(userDefinedDir, ConfFileName);
    }

    [SupportedOSPlatform("windows")]
    private static string? RegistryValue(string name)
    {
        // The 64-bit registry view is opened explicitly, so a 32-bit process reads the same key.
        using var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
        using var key = localMachine.OpenSubKey(RegistryPath);
        // A missing key, or a value that is not a string, gives null.
        return key?.GetValue(name) as string;
    }

    /// <summary>
    /// The lines of a file, opened so that it can be shared with a running
    /// BlueStacks.
    /// </summary>
    private static List<string> ReadLines(string path)
    {
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete);
        return ReadLines(stream);
    }

    private static List<string> ReadLines(Stream stream)
    {
        var lines = new List<string>();
        // leaveOpen keeps the stream usable for Write afterwards, and a byte order mark, when
        // present, selects the encoding.
        using var reader = new StreamReader(stream, System.Text.Encoding.UTF8, true, 4096, leaveOpen: true);
        while (reader.ReadLine() is { } line)
            lines.Add(line);
        return lines;
    }
}
