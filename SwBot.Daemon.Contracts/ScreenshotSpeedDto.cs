namespace SwBot.Daemon.Contracts;

// The daemon's rolling screenshot-timing buffer: the most recent samples, oldest first.
public sealed record ScreenshotSpeedDto(IReadOnlyList<ScreenshotSampleDto> Samples, int Capacity);
