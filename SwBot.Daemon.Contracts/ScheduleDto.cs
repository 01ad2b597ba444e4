/*
 * Immutable records carry a schedule whose rows nest through Children, a partial action request,
 * and the action kinds on offer.
 */
using System.Collections.Generic;

namespace SwBot.Daemon.Contracts;

/// <summary>
/// RepeatCount may be null while RepeatDone always holds a number.
/// </summary>
public sealed record ScheduleRowDto(
    string Id,
    string Kind,
    bool HasSettings,
    FarmArt Art,
    string Title,
    string DungeonName,
    string Stage,
    bool Enabled,
    int StartMinute,
    int EndMinute,
    int DaysMask,
    int? RepeatCount,
    int RepeatDone,
    ScheduleRowState State,
    IReadOnlyList<ScheduleRowDto> Children);

public sealed record ScheduleDto(
    ScheduleRowDto Main,
    IReadOnlyList<ScheduleRowDto> Rows,
    bool Manual = false);

/// <summary>
/// Every field defaults to null, so a request carries only the values a caller sets.
/// </summary>
public sealed record ScheduleActionRequest(
    bool? Enabled = null,
    int? Index = null,
    int? RepeatDone = null);

/// <summary>
/// Manual defaults to false when omitted.
/// </summary>
public sealed record ActionKindDto(
    string Kind,
    string Title,
    FarmArt Art,
    bool Manual = false);
