/*
 * Immutable records describing RTA monster tiles as a snapshot plus priority and leader lists with
 * their caps, and request bodies that carry only tile ids.
 */
namespace SwBot.Daemon.Contracts;

/// <summary>
/// PriorityIndex is nullable, so a tile may carry no index.
/// </summary>
public sealed record RtaMonsterTileDto(
    string Id,
    string Png,
    int? PriorityIndex);

public sealed record RtaMonstersDto(
    string Mode,
    DateTimeOffset? TakenAt,
    IReadOnlyList<RtaMonsterTileDto> Snapshot,
    IReadOnlyList<RtaMonsterTileDto> Priority,
    int MaxPriority,
    IReadOnlyList<RtaMonsterTileDto> Leaders,
    int MaxLeaders);

public sealed record RtaMonstersPriorityRequest(IReadOnlyList<string> Ids);

public sealed record RtaMonstersLeadersRequest(IReadOnlyList<string> Ids);
