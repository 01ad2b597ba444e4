using System.Collections.Generic;

namespace SwBot.Daemon.Contracts;

/// <summary>
/// One sampled rune: its set, main stat, level, innate stat and substats, carried as
/// <see cref="RuneSampleStatDto"/> values, plus its star count and slot.
/// </summary>
public sealed record RuneSampleDto(
    RuneSet Set,
    RuneStatKind Main,
    int Level,
    RuneSampleStatDto Innate,
    IReadOnlyList<RuneSampleStatDto> Substats,
    int Stars = 6,
    int Slot = 0);

/// <summary>One Stat/Value pair (see <see cref="RuneSampleDto"/>).</summary>
public sealed record RuneSampleStatDto(RuneStatKind Stat, int Value);

/// <summary>
/// Body of a rune check request: the character's <see cref="RuneProfilesDto"/>
/// snapshot and up to <see cref="MaxRunes"/> runes.
/// </summary>
public sealed record RuneProfilesCheckRequest(
    RuneProfilesDto Profiles,
    IReadOnlyList<RuneSampleDto> Runes)
{
    public const int MaxRunes = 500;
}
