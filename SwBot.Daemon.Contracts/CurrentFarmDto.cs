/*
 * Immutable record carrying what the current farm shows and its UTC start time.
 */
using System;

namespace SwBot.Daemon.Contracts;

public sealed record CurrentFarmDto(
    FarmArt Art,
    string Title,
    string DungeonName,
    string Stage,
    DateTime StartedAtUtc,
    Interlude Interlude);
