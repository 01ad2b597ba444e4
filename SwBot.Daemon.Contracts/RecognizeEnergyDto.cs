/*
 * Energy recognition result holding an engine string, elapsed time as a long, the screen, the
 * energy value and a screenshot id.
 */
namespace SwBot.Daemon.Contracts;

public sealed record RecognizeEnergyDto(
    string Engine,
    long ElapsedMs,
    EnergyScreen Screen,
    int Energy,
    string ScreenshotId);
