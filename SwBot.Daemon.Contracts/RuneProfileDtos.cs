/*
 * Immutable records hold a list of named rune profiles, each pairing substats, per-slot main stats
 * and rune sets with ratios, under shared minimum-percent thresholds.
 */
using System.Collections.Generic;

namespace SwBot.Daemon.Contracts;

public sealed record RuneProfileSetRatioDto(RuneSet Set, double Ratio);

public sealed record RuneProfileDto(
    string Name,
    IReadOnlyList<RuneProfileStatRatioDto> Substats,
    IReadOnlyList<RuneProfileSlotMainDto> SlotMainStats,
    IReadOnlyList<RuneProfileSetRatioDto> Sets,
    bool GemSwap = false);

/// <summary>
/// MinimumPercent must always be supplied, while ShopMinimumPercent falls back to 91 when omitted.
/// </summary>
public sealed record RuneProfilesDto(
    double MinimumPercent,
    IReadOnlyList<RuneProfileDto> Profiles,
    double ShopMinimumPercent = 91);
