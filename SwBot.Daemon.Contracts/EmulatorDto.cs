/*
 * Immutable positional record with value equality; AdbPort and DeviceId are nullable, and
 * SettingIssues holds EmulatorSettingIssueDto entries.
 */
namespace SwBot.Daemon.Contracts;

public sealed record EmulatorDto(
    string Id,
    EmulatorKind Kind,
    string Name,
    string InstanceName,
    int? AdbPort,
    bool IsRunning,
    string? DeviceId,
    IReadOnlyList<EmulatorSettingIssueDto> SettingIssues,
    bool AdbOff);
