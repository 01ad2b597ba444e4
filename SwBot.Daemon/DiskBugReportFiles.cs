/*
 * Points bug reports at disk: profile settings come from the device settings manager, and logs and
 * Resources.csv from the log directory, with .log appended to each log name.
 */
using GarneRia.Common;
using SwBot.Core.Settings;

namespace SwBot.Daemon;

/// <summary>
/// Where the daemon keeps what a bug report needs.
/// </summary>
public sealed class DiskBugReportFiles : IBugReportFiles
{
    public IReadOnlyDictionary<string, string> Settings(Guid profileId) =>
        CDeviceSettingsManager.Instance.Profiles.Documents(profileId);

    public string LogFile(string logName) =>
        Path.Combine(Log.LogDirectoryPath, logName + ".log");

    public string MainLogName => Log.DefaultLogName;

    public string ResourcesFile =>
        Path.Combine(Log.LogDirectoryPath, "Resources.csv");
}
