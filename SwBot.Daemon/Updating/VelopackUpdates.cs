using Velopack;

namespace SwBot.Daemon.Updating;

/// <summary>
/// <see cref="IAppUpdates"/> through Velopack's <see cref="UpdateManager"/> and the feed at its url.
/// </summary>
public sealed class VelopackUpdates : IAppUpdates
{
    private readonly UpdateManager _manager;
    private UpdateInfo? _found;

    public VelopackUpdates(string url) => _manager = new UpdateManager(url);

    public bool IsInstalled => _manager.IsInstalled;

    public string? CurrentVersion => _manager.CurrentVersion?.ToString();

    public string? PendingVersion => _manager.UpdatePendingRestart?.Version.ToString();

    public async Task<string?> FindAsync(CancellationToken cancellationToken)
    {
        _found = await _manager.CheckForUpdatesAsync().WaitAsync(cancellationToken);
        return _found?.TargetFullRelease.Version.ToString();
    }

    public Task DownloadAsync(Action<int> progress, CancellationToken cancellationToken) =>
        _found is null ? Task.CompletedTask : _manager.DownloadUpdatesAsync(_found, progress, cancellationToken);

    /// <summary>
    /// The versions of the deltas on the way to the target, and the target; the target alone when
    /// the feed offers no deltas.
    /// </summary>
    public Task<IReadOnlyList<string>> VersionsToAsync(string target, CancellationToken cancellationToken)
    {
        var deltas = _found is { } found && found.TargetFullRelease.Version.ToString() == target
            ? found.DeltasToTarget.Select(delta => delta.Version.ToString())
            : [];
        return Task.FromResult<IReadOnlyList<string>>(deltas.Append(target).Distinct().ToList());
    }

    public void ApplyOnExit() => _manager.WaitExitThenApplyUpdates(_manager.UpdatePendingRestart, restart: true);
}
