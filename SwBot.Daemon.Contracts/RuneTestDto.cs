/*
 * AddRuneTestRequest pairs a screenshot id with a rune's set, slot, stars, level and stats;
 * RuneTestAddedDto reports file, folder and count.
 */
namespace SwBot.Daemon.Contracts;

public sealed record RuneTestStatDto(RuneStatKind Stat, int Value);

public sealed record AddRuneTestRequest(
    string ScreenshotId,
    RuneSet Set,
    int Slot,
    int Stars,
    int Level,
    RuneTestStatDto Main,
    RuneTestStatDto Innate,
    IReadOnlyList<RuneTestStatDto> Subs);

public sealed record RuneTestAddedDto(string File, string Folder, int Count);
