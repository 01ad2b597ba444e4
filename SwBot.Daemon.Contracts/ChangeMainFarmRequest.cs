/*
 * A request naming, by kind string, the main farm to change to.
 */
namespace SwBot.Daemon.Contracts;

public sealed record ChangeMainFarmRequest(string Kind);
