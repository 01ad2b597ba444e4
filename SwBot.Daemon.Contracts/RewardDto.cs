namespace SwBot.Daemon.Contracts;

/// <summary>
/// One reward event: its credit line plus any battle verdict and the drops it
/// brought.
/// </summary>
public sealed record RewardDto(
    long Seq,
    System.DateTime Time,
    RewardResult Result,
    bool IsBattle,
    FarmArt Art,
    string? Place,
    string? Stage,
    System.Collections.Generic.IReadOnlyList<DropDto> Drops,
    int Screens);

/// <summary>A page of the reward log within one epoch.</summary>
public sealed record RewardPageDto(
    string Epoch,
    long TopSeq,
    System.Collections.Generic.IReadOnlyList<RewardDto> Rewards);
