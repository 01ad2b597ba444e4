/*
 * Record holding a port, token, Pid and version, plus a constant FileName string.
 */
namespace SwBot.Daemon.Contracts;

public sealed record DaemonInfo(int Port, string Token, int Pid, string Version)
{
    public const string FileName = "daemon.json";
}
