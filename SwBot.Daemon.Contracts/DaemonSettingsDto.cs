/*
 * Record of two listen flags, a read-only address list and Defender exclusion support.
 */
namespace SwBot.Daemon.Contracts;

public sealed record DaemonSettingsDto(
    bool ListenOnNetwork,
    bool ListenAddressIsFixed,
    IReadOnlyList<string> NetworkAddresses,
    bool DefenderExclusionSupported);
