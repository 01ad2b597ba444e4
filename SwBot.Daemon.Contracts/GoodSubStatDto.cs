/*
 * Immutable record pairing a rune stat kind with a minimum value and a mandatory flag.
 */
namespace SwBot.Daemon.Contracts;

public sealed record GoodSubStatDto(
    RuneStatKind Stat,
    int MinValue,
    bool Mandatory);
