/*
 * Groups action kinds into separate schedule, compound and main lists.
 */
namespace SwBot.Daemon.Contracts;

public sealed record ActionKindsDto(
    IReadOnlyList<ActionKindDto> Schedule,
    IReadOnlyList<ActionKindDto> Compound,
    IReadOnlyList<ActionKindDto> Main);
