/*
 * Immutable rune record where the innate stat, both efficiencies and profile points may be null,
 * and ProfilePoints defaults to null when omitted.
 */
using System.Collections.Generic;

namespace SwBot.Daemon.Contracts;

public sealed record RuneDto(
    string Set,
    int Slot,
    int Stars,
    int Level,
    RuneStatDto Main,
    RuneStatDto? Innate,
    IReadOnlyList<RuneStatDto> Subs,
    double? Efficiency,
    double? MaxEfficiency,
    RuneGrade Grade,
    RuneProfilePointsDto? ProfilePoints = null);
