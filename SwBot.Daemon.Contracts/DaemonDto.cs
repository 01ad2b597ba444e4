/*
 * Immutable record bundling daemon version, state, message, optional account, start time, optional
 * license and update details, and a developer flag.
 */
namespace SwBot.Daemon.Contracts;

public sealed record DaemonDto(
    string Version,
    DaemonState State,
    string Message,
    string? Account,
    DateTime StartedAtUtc,
    LicenseDto? License,
    UpdateDto? Update,
    bool Developer);
