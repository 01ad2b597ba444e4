namespace SwBot.Core.Resources;

/// <summary>
/// How close the memory commit is to its limit.
/// </summary>
public enum ResourceLevel
{
    Ok,
    Warning,
    Critical,
}

/// <summary>
/// The programs of one name, summed; <see cref="Pid"/> is the biggest one's.
/// </summary>
public sealed record ProcessUsage(string Name, int Pid, long CommitBytes, long RamBytes, int Handles, bool IsOwn, int Count);

/// <summary>
/// The memory of the PC at one moment. <see cref="SystemBytes"/> is the commit no program accounts
/// for; <see cref="Processes"/> are the biggest holders, biggest first.
/// </summary>
public sealed record ResourceSample(DateTime Time, long CommitBytes, long CommitLimitBytes, long PhysicalFreeBytes,
    long PhysicalTotalBytes, long SystemBytes, IReadOnlyList<ProcessUsage> Processes);

/// <summary>
/// The level of the last sample, the samples kept (oldest first) and how fast the commit grows over them.
/// </summary>
public sealed record ResourceState(ResourceLevel Level, IReadOnlyList<ResourceSample> History, double? GrowthGbPerHour);
