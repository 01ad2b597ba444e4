namespace SwBot.Daemon.Contracts;

/// <summary>
/// The day window and the items the checklist renders.
/// </summary>
public sealed record RoutineDto(
    System.DateTime DayStartsAtUtc,
    System.DateTime DayEndsAtUtc,
    System.Collections.Generic.IReadOnlyList<RoutineItemDto> Items);

/// <summary>
/// One checklist item.
/// </summary>
public sealed record RoutineItemDto(
    string Kind,
    FarmArt Art,
    string Title,
    RoutineCadence Cadence,
    bool Enabled,
    RoutineItemState State,
    RoutineReason? Reason,
    int Done,
    int? Goal,
    System.DateTime? NextAtUtc,
    int? PeriodSeconds,
    string SettingsId);

/// <summary>
/// Request that changes a routine item - just the enable flag.
/// </summary>
public sealed record RoutineItemRequest(bool Enabled);
