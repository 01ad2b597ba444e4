/*
 * Same shape as the energy result: file and folder strings plus an integer count.
 */
namespace SwBot.Daemon.Contracts;

public sealed record PriceTestAddedDto(
    string File,
    string Folder,
    int Count);
