namespace SwBot.Daemon.Contracts;

// A result log event's status: none | succeeded | warning | failed.
public enum LogStatus
{
    None,

    Succeeded,

    Warning,

    Failed,
}
