namespace SwBot.Daemon.Contracts;

// Tracked event counts for the server day starting on Date.
public sealed record DayStatsDto(
    DateOnly Date,
    int WorldBoss,
    int GuildRival,
    int DimensionHole,
    int GwShopChecks,
    int MagicShopChecks,
    int EventRewardsCollected,
    int EventRewardsExpected,
    DateTime StartsAtUtc,
    DateTime EndsAtUtc);
