/*
 * Immutable record pairing a profile's ideal, current and maximum point totals with per-stat point
 * lists.
 */
using System.Collections.Generic;

namespace SwBot.Daemon.Contracts;

public sealed record RuneBreakdownDto(
    string Profile,
    double Ideal,
    double Points,
    double MaxPoints,
    IReadOnlyList<StatPointsDto> Now,
    IReadOnlyList<StatPointsDto> Max);
