using SwBot.Core.Resources;
using SwBot.Daemon.Contracts;

namespace SwBot.Daemon;

/// <summary>
/// Turns the state the resource monitor holds into the response of the interface,
/// and counts how much each program uses up on its own.
/// </summary>
public static class ResourceMapper
{
    public static ResourcesDto ToDto(ResourceState state)
    {
        // Any level other than Warning or Critical is reported as Normal.
        var level = state.Level switch
        {
            ResourceLevel.Warning => ResourceLevelDto.High,
            ResourceLevel.Critical => ResourceLevelDto.Critical,
            _ => ResourceLevelDto.Normal,
        };

        var last = state.History.Count == 0 ? null : state.History[^1];

        if (last == null)
        {
            // With no sample yet, every amount is zero or null, but the two fractions are still
            // sent as in a full response.
            return new(level, null, 0, 0, 0, 0, 0, null, null,
                Array.Empty<ResourceHolderDto>(), Array.Empty<ResourcePointDto>(),
                ResourceMonitor.WarningFraction, ResourceMonitor.CriticalFraction);
        }

        return new(
            level,
            last.Time.ToUniversalTime(),
            last.CommitBytes,
            last.CommitLimitBytes,
            last.PhysicalFreeBytes,
            last.PhysicalTotalBytes,
            last.SystemBytes,
            state.History.Count <= 1 ? null : last.SystemBytes - state.History[0].SystemBytes,
            state.GrowthGbPerHour,
            last.Processes.Select((process) => new ResourceHolderDto(
                process.Name,
                process.Pid,
                process.CommitBytes,
                process.RamBytes,
                process.Handles,
                GrowthOf(process, state.History),
                process.IsOwn,
                process.Count)).ToList(),
            state.History.Select((sample) => new ResourcePointDto(sample.Time.ToUniversalTime(), sample.CommitBytes))
                .ToList(),
            ResourceMonitor.WarningFraction,
            ResourceMonitor.CriticalFraction);
    }

    /// <summary>
    /// How much has been added since the oldest sample where the program was
    /// already running. Null while it is a newcomer.
    /// </summary>
    private static long? GrowthOf(ProcessUsage process, IReadOnlyList<ResourceSample> history)
    {
        //The latest sample is the one that is already loaded, so there is at
        //least one before it - otherwise no growth is counted on the first pass
        for (var i = 0; i < history.Count - 1; i++)
        {
            // Pid and name must both match, so a reused Pid of another program is not counted as
            // growth.
            var old = history[i].Processes.FirstOrDefault((p) => p.Pid == process.Pid && p.Name == process.Name);
            if (old != null)
                return process.CommitBytes - old.CommitBytes;
        }

        return null;
    }
}
