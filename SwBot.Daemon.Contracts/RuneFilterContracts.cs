/*
 * Immutable records carry rune filter impact counts and rune profile stat ratios, including ratios
 * tied to a slot's main stat.
 */
using System.Collections.Generic;

namespace SwBot.Daemon.Contracts;

public sealed record RuneFilterImpactDto(int Keeps, int Predicts, int OnlyThis);

/// <summary>
/// Overall rune, kept and sold totals sit beside the list of per-filter impact records.
/// </summary>
public sealed record RuneFiltersImpactDto(
    int Runes,
    int Kept,
    int Sold,
    IReadOnlyList<RuneFilterImpactDto> Filters);

public sealed record RuneProfileStatRatioDto(RuneStatKind Stat, double Ratio);

public sealed record RuneProfileSlotMainDto(int Slot, RuneStatKind Stat, double Ratio);
