/*
 * Immutable record pairing the texts read for a rune with the parsed RuneDto, passed filter names
 * and elapsed time.
 */
namespace SwBot.Daemon.Contracts;

public sealed record IdentifyRuneDto(
    string Engine,
    long ElapsedMs,
    string NameText,
    string MainText,
    string InnateText,
    IReadOnlyList<string> SubTexts,
    RuneDto Rune,
    IReadOnlyList<string> PassedFilters,
    string ScreenshotId);
