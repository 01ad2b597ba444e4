/*
 * Immutable bot status snapshot: magic shop and arena timers, optional energy and luck values,
 * scout state, three storage statuses, and last main-screen scan time.
 */
namespace SwBot.Daemon.Contracts
{
    public sealed record BotStatusDto(
        TimerDto MagicShop,
        TimerDto Arena,
        int? Energy,
        int? AmeliasLuck,
        ScoutStatus Scout,
        StorageStatus Runes,
        StorageStatus Artifacts,
        StorageStatus Grindstones,
        DateTime? LastMainScreenScanAtUtc);
}
