/*
 * Immutable record wrapping a read-only list of MatSampleInfoDto entries in one object.
 */
namespace SwBot.Daemon.Contracts;

public sealed record MatSampleListDto(
    IReadOnlyList<MatSampleInfoDto> Samples);
