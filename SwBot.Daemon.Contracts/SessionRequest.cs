/*
 * Carries one token string as the only field of a session request.
 */
namespace SwBot.Daemon.Contracts;

public sealed record SessionRequest(string Token);
