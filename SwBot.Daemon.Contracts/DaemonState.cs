namespace SwBot.Daemon.Contracts;

/// <summary>What the daemon is doing — drives the web UI's header.</summary>
public enum DaemonState
{
    Starting,
    NeedsLogin,
    Running,
    Failed,
}
