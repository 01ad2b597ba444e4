/*
 * Immutable record whose File and SearchArea may be null, unlike its other members.
 */
namespace SwBot.Daemon.Contracts;

public sealed record MatSampleInfoDto(
    string Name,
    string? File,
    double Threshold,
    MatSampleAreaDto? SearchArea,
    int Width,
    int Height,
    bool Editable);
