using System.Collections.Generic;

namespace SwBot.Daemon.Contracts;

/// <summary>One profile's score for a single rune — everything a UI needs to show the
/// per-stat point breakdown without re-scoring.</summary>
public sealed record RuneProfileScoreDto(
    string Name,
    double Points,
    double Ideal,
    double Percent,
    bool Passes,
    double MaxPoints,
    double MaxPercent,
    bool PassesAtMax);

/// <summary>Every profile's score for one rune, plus the low/high bar verdicts. What an install
/// screen uses to rank one rune against the loaded profiles.</summary>
public sealed record RuneCheckDto(
    bool Good,
    bool PowerUp,
    IReadOnlyList<RuneProfileScoreDto> Profiles);

/// <summary>Every rune scored against every loaded profile — the dashboard's single read.
/// <c>Runes</c> keeps the order of the runes in the request.</summary>
public sealed record RuneProfilesCheckDto(
    double MinimumPercent,
    IReadOnlyList<RuneCheckDto> Runes);

/// <summary>The best swap for one stat: allow killing the worst sub with that exact stat type at
/// this value — a regular roll when smaller than the worst sub (the install UI's <c>(S)</c> mark),
/// a gem otherwise. <c>Points</c> is the profile's score for that stat at the swapped value.</summary>
public sealed record GemSwapDto(RuneStatKind Stat, int Value, double Points);

/// <summary>One stat's contribution to a rune's profile score, broken down by source: the
/// innate stat only (never enhanced), the worst sub (enhanced to 15), or the best gem swap
/// applicable to this stat type. Stats the profile doesn't care about are omitted — scorers
/// skip them entirely. Innate and sub rows with 0 points still appear as long as the profile
/// assigns the stat weight, so the UI can show "contributes nothing right now" rather than
/// a missing row; gems only appear when they actually beat the relevant sub.</summary>
public sealed record StatPointsDto(
    RuneStatKind Stat,
    bool Innate,
    RuneStatOrigin Origin,
    int Value,
    double Points,
    GemSwapDto? Gem);

/// <summary>Ask for one rune's per-profile score breakdown. <c>Profile</c> names the one
/// profile (case-insensitive) the rune is scored against.
/// <c>Rune</c> is input-only — point the daemon at the same JSON the install UI dumps
/// (<c>runeset.Rune[slot-1]</c>) to compute the exact same breakdown.</summary>
public sealed record RuneBreakdownRequest(
    RuneProfilesDto Profiles,
    RuneSampleDto Rune,
    string Profile);
