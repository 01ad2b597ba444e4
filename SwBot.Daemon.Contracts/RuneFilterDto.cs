namespace SwBot.Daemon.Contracts;

/// <summary>One rune filter row.</summary>
public sealed record RuneFilterDto(
    bool Enabled,
    string Name,
    int Stars,
    IReadOnlyList<int> Slots,
    IReadOnlyList<RuneSet> Sets,
    IReadOnlyList<RuneStatKind> MainStats,
    RuneGrade MinGrade,
    int GoodSubStats,
    IReadOnlyList<GoodSubStatDto> SubStats,
    IReadOnlyList<LevelBand> Levels,
    int MinEfficiency,
    bool UseForShop,
    bool Predictive);
