/*
 * Farm run states, where Stopped is 0, so the default value means stopped.
 */
namespace SwBot.Daemon.Contracts;

public enum FarmStatus
{
    Stopped,

    Running,

    Stopping,
}
