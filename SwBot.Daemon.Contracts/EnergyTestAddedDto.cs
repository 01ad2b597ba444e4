/*
 * Immutable result holding file and folder strings plus an integer count, all set at construction.
 */
namespace SwBot.Daemon.Contracts;

public sealed record EnergyTestAddedDto(
    string File,
    string Folder,
    int Count);
