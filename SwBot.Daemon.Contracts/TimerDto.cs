/*
 * Immutable timer state: optional last-check time in UTC, period in seconds, and an enabled flag.
 */
namespace SwBot.Daemon.Contracts
{
    public sealed record TimerDto(
        DateTime? LastCheckedAtUtc,
        int PeriodSeconds,
        bool Enabled);
}
