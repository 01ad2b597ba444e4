/*
 * Immutable record for a grind gem whose stat and grade may be null.
 */
namespace SwBot.Daemon.Contracts;

public sealed record GrindGemDto(
    string Set,
    RuneStatDto? Stat,
    GrindGrade? Grade);
