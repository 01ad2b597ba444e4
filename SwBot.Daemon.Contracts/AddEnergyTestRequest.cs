/*
 * Immutable positional record pairing a screenshot id and energy screen with an integer energy
 * value.
 */
namespace SwBot.Daemon.Contracts;

public sealed record AddEnergyTestRequest(
    string ScreenshotId,
    EnergyScreen Screen,
    int Energy);
