/*
 * Immutable records for grind filters and their effect: a filter list holds named, switchable
 * filters built from rune sets and per-stat minimum grades, and an impact summary pairs grind
 * counts with per-filter impact entries.
 */
using System.Collections.Generic;

namespace SwBot.Daemon.Contracts;

public sealed record GrindStatGradeDto(
    RuneStatKind Stat,
    GrindGrade? MinGrade);

public sealed record GrindFilterDto(
    bool Enabled,
    string Name,
    IReadOnlyList<RuneSet> Sets,
    IReadOnlyList<GrindStatGradeDto> Grades,
    bool UseForShop);

public sealed record GrindFiltersDto(
    IReadOnlyList<GrindFilterDto> Filters);

public sealed record GrindFilterImpactDto(
    int Keeps,
    int OnlyThis);

public sealed record GrindFiltersImpactDto(
    int Grinds,
    int Kept,
    int NotKept,
    IReadOnlyList<GrindFilterImpactDto> Filters);
