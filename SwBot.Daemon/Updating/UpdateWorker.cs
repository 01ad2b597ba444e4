namespace SwBot.Daemon.Updating;

/// <summary>
/// Looks for a newer version a while after the start, then every few hours.
/// </summary>
public sealed class UpdateWorker : BackgroundService
{
    private static readonly TimeSpan FirstCheckDelay = TimeSpan.FromMinutes(1);
    private static readonly TimeSpan Interval = TimeSpan.FromHours(6);

    private readonly AppUpdater _updater;

    public UpdateWorker(AppUpdater updater) => _updater = updater;

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        try
        {
            await Task.Delay(FirstCheckDelay, stoppingToken);
            using var timer = new PeriodicTimer(Interval);
            // CheckAsync reports its own failures in AppUpdater.Current.
            do
                await _updater.CheckAsync(stoppingToken);
            while (await timer.WaitForNextTickAsync(stoppingToken));
        }
        catch (OperationCanceledException)
        {
            // The daemon is stopping.
        }
    }
}
