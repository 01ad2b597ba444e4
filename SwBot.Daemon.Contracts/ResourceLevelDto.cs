namespace SwBot.Daemon.Contracts;

/// <summary>
/// A resource-health sampler's tier, as the emulator settings panel reads it - Normal, High or
/// Critical. Mirrors the daemon's ResourceLevel.
/// </summary>
public enum ResourceLevelDto
{
    Normal,

    High,

    Critical,
}
