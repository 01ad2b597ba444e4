/*
 * Samples the machine's memory commit in the background: 15 seconds after start, then once per
 * five-minute tick. When the monitor's level is Critical after a sample, the farm of each bot is
 * stopped with a warning and a message naming the commit, the limit and the first listed process.
 * A failed check is logged and the loop waits for the next tick, while cancellation ends the loop
 * quietly.
 */
using GarneRia.Common;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using SwBot.Core.Resources;
using SwBot.Core.Properties;

namespace SwBot.Daemon;

/// <summary>
/// Watches the commit charge every few minutes, while the daemon is running.
///
/// The farming stops at the critical level, not at the warning level.
/// </summary>
public sealed class ResourceMonitorWorker : BackgroundService
{
    private const string LogTitle = "Memory";

    private static readonly TimeSpan FirstSampleDelay = TimeSpan.FromSeconds(15);
    private static readonly TimeSpan Interval = TimeSpan.FromMinutes(5);

    private readonly ResourceMonitor _monitor;
    private readonly DaemonRuntime _runtime;
    private readonly IBots _bots;
    private readonly ILogger _logger;

    public ResourceMonitorWorker(ResourceMonitor monitor, DaemonRuntime runtime, IBots bots,
        ILogger<ResourceMonitorWorker> logger)
    {
        _monitor = monitor;
        _runtime = runtime;
        _bots = bots;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        try
        {
            await Task.Delay(FirstSampleDelay, stoppingToken);

            using var timer = new PeriodicTimer(Interval);

            // A do-while loop runs the first check right after the start delay, not after a full
            // interval.
            do
            {
                try
                {
                    // The check itself is synchronous, so it runs on the thread pool.
                    await Task.Run(Check, stoppingToken);
                }
                catch (Exception e) when (e is not OperationCanceledException)
                {
                    _logger.LogError(e, "The check of the memory failed.");
                }
            } while (await timer.WaitForNextTickAsync(stoppingToken));
        }
        catch (OperationCanceledException) { /* Daemon stopped */ }
    }

    private void Check()
    {
        var sample = _monitor.Sample();
        // A null sample ends the check before the level is read, so nothing is stopped on that
        // tick.
        if (sample == null)
            return;

        if (_monitor.Level == ResourceLevel.Critical)
            StopFarms(sample);
    }

    /// <summary>
    /// Stops the farming of every bot. A bot already stopping is left out.
    /// </summary>
    private void StopFarms(ResourceSample sample)
    {
        var commit = ResourceMonitor.Gb(sample.CommitBytes);
        var limit = ResourceMonitor.Gb(sample.CommitLimitBytes);

        // The first process in the sample's list is named as the biggest, or "?" when the list is
        // empty.
        var biggest = sample.Processes.FirstOrDefault();
        var biggestText = biggest == null ? "?" : $"{biggest.Name} ({ResourceMonitor.Gb(biggest.CommitBytes)} GB)";

        // With no host the loop sees an empty collection, and no farm is stopped.
        foreach (var device in _runtime.Host?.Devices.Devices ?? [])
        {
            var bot = _bots.TryGet(device);

            if (bot == null || bot.Farm.Status == SwBot.Core.Actions.ETaskStatus.Stopping)
                continue;

            Log.Info($"[Memory] Stop the farm of {device.Info.DisplayName}: " +
                     $"the commit is {commit} of {limit} GB.");

            bot.StopFarmWithWarning(LogTitle,
                $"The PC is almost out of memory (commit {commit} of {limit} GB, the most is held by {biggestText}). The farm is stopped. Close programs or restart the emulator.",
                string.Format(SBotMessages.LowMemoryTelegramInformerTxt, device.Info.DisplayName, commit, limit, biggestText));
        }
    }
}
