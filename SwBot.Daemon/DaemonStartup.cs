namespace SwBot.Daemon;

/// <summary>
/// Signs in with the saved login once the daemon starts, off the start thread, so the API answers
/// meanwhile; gives the account back when the daemon stops.
/// </summary>
public sealed class DaemonStartup : BackgroundService
{
    private readonly DaemonSession _session;
    private readonly DaemonRuntime _runtime;
    private readonly ILogger<DaemonStartup> _logger;

    public DaemonStartup(DaemonSession session, DaemonRuntime runtime, ILogger<DaemonStartup> logger)
    {
        _session = session;
        _runtime = runtime;
        _logger = logger;
    }

    protected override Task ExecuteAsync(CancellationToken stoppingToken) => Task.Run(() =>
    {
        try
        {
            _session.StartWithSavedLogin();
        }
        catch (Exception error)
        {
            // Whatever fails, the state leaves Starting.
            _logger.LogError(error, "The daemon could not start.");
            _runtime.SetFailed(error.Message);
        }
    }, CancellationToken.None);

    public override async Task StopAsync(CancellationToken cancellationToken)
    {
        await base.StopAsync(cancellationToken);
        _session.Release();
    }
}
