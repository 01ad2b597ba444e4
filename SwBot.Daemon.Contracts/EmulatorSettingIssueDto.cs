/*
 * Immutable record pairing an EmulatorSetting with two strings, Actual and Required.
 */
namespace SwBot.Daemon.Contracts;

public sealed record EmulatorSettingIssueDto(
    EmulatorSetting Setting,
    string Actual,
    string Required);
