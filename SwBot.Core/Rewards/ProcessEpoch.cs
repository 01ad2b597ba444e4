namespace SwBot.Core.Rewards;

/// <summary>
/// Names this run of the program: the reward pages carry it, so a client that sees it change knows
/// that the numbers it read before belong to another run and reads the log again.
/// </summary>
public static class ProcessEpoch
{
    public static string Value { get; } = Guid.NewGuid().ToString("N");
}
