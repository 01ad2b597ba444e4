using System.ComponentModel;
using System.Text;
using GarneRia.Common;
using GarneRia.Engine.Device.Extensions;

namespace GarneRia.Engine.Device;

/// <summary>
/// ADB through the adb executable: every command runs one adb process and waits for its output.
/// </summary>
public sealed class CAdb : IAdb
{
    /// <summary>How long a command may run when no timeout is given.</summary>
    public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(60);

    private readonly string _adbPath;
    private readonly IProcessManager _processes = new CProcessManager();

    private CAdb(string adbPath)
    {
        _adbPath = adbPath;
    }

    public static IAdb New(string adbPath) => new CAdb(adbPath);

    public string RunCommand(string command) => RunCommand(command, default);

    public string RunCommand(string command, TimeSpan timeout) =>
        Encoding.UTF8.GetString(RunBytes(command, timeout));

    /// <summary>
    /// Standard output of the command as bytes. A command that fails on the device is only logged:
    /// its callers look at what it left (no file, no process). An adb that can not run gives an
    /// <see cref="AdbException"/>, a command that outlives the timeout is killed and gives an
    /// <see cref="AdbTimeoutException"/>.
    /// </summary>
    internal byte[] RunBytes(string command, TimeSpan timeout = default)
    {
        using var process = _processes.CreateProcess(_adbPath, command);
        try
        {
            process.Start();
        }
        catch (Win32Exception e)
        {
            throw new AdbException($"Can not run adb at {_adbPath}: {e.Message}", this, e);
        }

        // Both streams are read at once so that neither pipe fills up and stalls adb.
        var output = Task.Run(() => process.StandardOutput.BaseStream.ToByteArray());
        var error = process.StandardError.ReadToEndAsync();
        if (!process.WaitForExit(timeout == default ? DefaultTimeout : timeout))
        {
            process.Kill(true);
            Log.Error($"adb {command}: timeout", Log.DefaultLogName);
            throw new AdbTimeoutException(command);
        }

        process.WaitForExit();
        if (process.ExitCode != 0)
            Log.Error($"adb {command} failed ({process.ExitCode}): {error.Result.Trim()}", Log.DefaultLogName);
        return output.Result;
    }

    public void Restart()
    {
        StopServer();
        StartServer();
    }

    public void StartServer() => RunCommand("start-server");

    public void StopServer() => RunCommand("kill-server");

    /// <summary>
    /// One device per line of <c>adb devices</c>, skipping its title and the server's notes.
    /// </summary>
    public IReadOnlyList<IDeviceInfo> GetDevices() =>
        RunCommand("devices")
            .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Where(line => !line.StartsWith("List of devices") && !line.StartsWith('*'))
            .Select(line => (IDeviceInfo)new CAdbDeviceInfo(line))
            .ToList();

    public IAdbTargeted Target(string serialNumber) => new CAdbTargeted(this, serialNumber);
}
