/*
 * Immutable records carrying a reward recognition result, a request to add a reward test case from
 * a screenshot, the added test's file, folder and count, and a currency drop's type and count.
 */
namespace SwBot.Daemon.Contracts;

public sealed record RecognizeRewardDto(
    string Engine,
    long ElapsedMs,
    bool Found,
    string Kind,
    string Title,
    string Name,
    int Count,
    string Type,
    string Description,
    RuneDto? Rune,
    string? ScreenshotId,
    IReadOnlyList<string> Types);

public sealed record RewardTestRuneDto(
    RuneSet Set,
    int Slot,
    int Stars,
    int Level,
    RuneTestStatDto Main,
    RuneTestStatDto Innate,
    IReadOnlyList<RuneTestStatDto> Subs);

/// <summary>
/// Name, Type and Rune are nullable, so a request may leave any of them out.
/// </summary>
public sealed record AddRewardTestRequest(
    string ScreenshotId,
    string Kind,
    string? Name,
    int Count,
    string? Type,
    RewardTestRuneDto? Rune);

public sealed record RewardTestAddedDto(string File, string Folder, int Count);

public sealed record CurrencyDropDto(string Type, int Count);
