/*
 * Immutable record pairing a nickname with a password for a login request.
 */
namespace SwBot.Daemon.Contracts;

public sealed record LoginRequest(string Nickname, string Password);
