namespace SwBot.Daemon.Contracts;

/// <summary>One screenshot call's timing: capture latency and total call latency, in milliseconds.</summary>
public sealed record ScreenshotSampleDto(DateTime AtUtc, double CaptureMs, double TotalMs);
