using GarneRia.Common;
using Microsoft.Extensions.Hosting;
using SwBot.Core.EventPacks;

namespace SwBot.Daemon;

/// <summary>It pulls the event packs from their source once an hour, and once shortly after the daemon starts (so a fresh install does
/// not have to wait an hour for the first copy).</summary>
public sealed class EventPackSyncWorker : BackgroundService
{
    private static readonly TimeSpan FirstSyncDelay = TimeSpan.FromSeconds(30);
    private static readonly TimeSpan SyncInterval = TimeSpan.FromHours(1);

    private readonly CEventPackSync _sync;

    public EventPackSyncWorker(CEventPackStore store)
    {
        _sync = new CEventPackSync(store, new CHttpEventPackFeed(), null, message => Log.Info(message));
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        try
        {
            // Stopping during the first delay throws OperationCanceledException, which the outer
            // catch takes as a normal stop.
            await Task.Delay(FirstSyncDelay, stoppingToken);

            using PeriodicTimer timer = new(SyncInterval);

            // The first sync runs right after the delay, and the timer starts only after it, so
            // later syncs come an hour apart.
            do
            {
                try
                {
                    // The token only keeps the sync from starting; a sync already running is not
                    // stopped by it.
                    await Task.Run(() => _sync.Run(), stoppingToken);
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    // A failed sync is only logged, so the loop goes on and tries again at the
                    // next hour.
                    Log.Error(ex, "The sync of the event packs failed.");
                }
            }
            while (await timer.WaitForNextTickAsync(stoppingToken));
        }
        catch (OperationCanceledException)
        {
            // The daemon is stopping.
        }
    }
}
