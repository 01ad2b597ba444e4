/*
 * Immutable record carrying a run's outcome: whether it completed, a tap count and its ordered
 * list of step results.
 */
using System.Collections.Generic;

namespace SwBot.Daemon.Contracts;

public sealed record EventPackRunDto(
    bool Completed,
    int Taps,
    IReadOnlyList<EventPackStepResultDto> Steps);
