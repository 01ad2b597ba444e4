using System.Text.Json;
using SwBot.Daemon.Contracts;

namespace SwBot.Daemon.Updating;

/// <summary>
/// Finds, downloads and hands a newer version over, while the bot keeps running.
/// Everything it does reports itself through <see cref="Current"/>.
/// </summary>
public sealed class AppUpdater
{
    /// <summary>
    /// Allows one check at a time. WaitAsync(0) returns at once instead of queueing a second check.
    /// </summary>
    private readonly SemaphoreSlim _checking = new(1, 1);
    private readonly IAppUpdates _updates;
    private readonly ILogger<AppUpdater> _logger;
    private readonly string? _attemptFile;
    private readonly bool _lastApplyFailed;
    private readonly object _lock = new();
    private UpdateDto _current;

    public AppUpdater(IAppUpdates updates, ILogger<AppUpdater> logger, string? attemptFile = null)
    {
        _updates = updates;
        _logger = logger;
        _attemptFile = attemptFile;

        // The note is taken before anything can overwrite it: a note whose starting version is
        // still the running one is the sign that the put-in-place did not work.
        _lastApplyFailed = updates.IsInstalled && TakeFailedAttempt();
        // When the application is not installed the state stays Unsupported, because CheckAsync
        // returns early. _lastApplyFailed is carried into every later state.
        _current = new UpdateDto(updates.IsInstalled ? UpdateState.UpToDate : UpdateState.Unsupported, null, 0, null, _lastApplyFailed);
    }

    public UpdateDto Current { get { lock (_lock) { return _current; } } }
    public bool IsReady => Current.State == UpdateState.Ready;

    /// <summary>
    /// Looks for a newer version and, when there is one, downloads it. Stops at Ready with
    /// the build downloaded; calling it again while a check is running does nothing.
    /// </summary>
    public async Task CheckAsync(CancellationToken cancellationToken = default)
    {
        // Without an installed application there is nothing to put in place.
        if (!_updates.IsInstalled || !await _checking.WaitAsync(0, cancellationToken))
        {
            return;
        }

        // Taken first, so a failure can restore a Ready build that was already downloaded.
        UpdateDto before = Current;

        try
        {
            string? pending = _updates.PendingVersion;
            string? version = await _updates.FindAsync(cancellationToken);

            if (version is null)
            {
                if (pending is not null)
                {
                    // A build is already downloaded: it is still ready.
                    Set(UpdateState.Ready, pending);
                    return;
                }

                Set(UpdateState.UpToDate);
                return;
            }

            // The version is already downloaded, or was already reported Ready, so it is not
            // downloaded again.
            if (version == pending || (before is { State: UpdateState.Ready } && before.Version == version))
            {
                Set(UpdateState.Ready, version);
                return;
            }

            _logger.LogInformation("A newer version {Version} is found, downloading it.", version);
            Set(UpdateState.Downloading, version);

            // Progress is clamped to 0–100 whatever the download reports.
            await _updates.DownloadAsync(percent => Set(UpdateState.Downloading, version, Math.Clamp(percent, 0, 100)), cancellationToken);

            _logger.LogInformation("The version {Version} is downloaded, it is put in place when the bot restarts.", version);
            Set(UpdateState.Ready, version);
        }
        catch (OperationCanceledException)
        {
            // Cancellation propagates and is not reported as Failed.
            throw;
        }
        catch (Exception exception)
        {
            _logger.LogWarning(exception, "The check for a newer version failed.");

            // A failed check does not take away a build already downloaded and waiting;
            // only when there is none is the problem reported.
            if (before.State == UpdateState.Ready)
            {
                Set(UpdateState.Ready, before.Version);
                return;
            }

            // Failed carries no version, so VersionsToUpdateAsync then returns an empty list.
            Set(UpdateState.Failed, null, 0, exception.Message);
        }
        finally
        {
            _checking.Release();
        }
    }

    /// <summary>What is new since the running version up to the one the updater found; empty when none was found.</summary>
    public async Task<IReadOnlyList<string>> VersionsToUpdateAsync(CancellationToken cancellationToken = default)
    {
        // The version is null in the Idle, UpToDate and Failed states, which gives an empty list.
        string? target = Current.Version;

        return target is null ? Array.Empty<string>() : await _updates.VersionsToAsync(target, cancellationToken);
    }

    /// <summary>
    /// Hands a downloaded version over: writes a note of the hand-over and has the new
    /// version put in place when the bot exits.
    /// </summary>
    public void ApplyOnExit()
    {
        _logger.LogInformation("Handing over to the updater.");
        // The note is written before the hand-over so the next start can compare versions. If it
        // cannot be written, this is only logged and the hand-over still goes ahead.
        WriteAttempt();
        _updates.ApplyOnExit();
    }

    private void WriteAttempt()
    {
        if (_attemptFile is null)
        {
            return;
        }

        try
        {
            File.WriteAllText(_attemptFile, JsonSerializer.Serialize(new Attempt(_updates.CurrentVersion, Current.Version)));
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            _logger.LogWarning(exception, "The note of the hand-over to the updater could not be written.");
        }
    }

    private bool TakeFailedAttempt()
    {
        if (_attemptFile is null || !File.Exists(_attemptFile))
        {
            return false;
        }

        try
        {
            Attempt? attempt = JsonSerializer.Deserialize<Attempt>(File.ReadAllText(_attemptFile));
            // The note is removed once read, so a failed hand-over is reported only on the first
            // start after it.
            File.Delete(_attemptFile);

            // Example: From "1.2.0" while the bot still runs "1.2.0" means the update did not
            // take; running "1.3.0" means it did.
            bool failed = attempt?.From is not null && attempt.From == _updates.CurrentVersion;

            if (failed)
            {
                _logger.LogWarning("The update to {Target} was not put in place: the bot starts on {From} again.", attempt!.Target, attempt.From);
            }
            else
            {
                _logger.LogInformation("The update to {Target} was put in place.", attempt?.Target);
            }

            return failed;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException)
        {
            _logger.LogWarning(exception, "The note of the last hand-over to the updater could not be read.");
            return false;
        }
    }

    /// <summary>
    /// The progress callback and API readers may use other threads, so _current is only swapped
    /// under _lock. Each call replaces the whole record: progress defaults to 0 and the message to
    /// null.
    /// </summary>
    private void Set(UpdateState state, string? version = null, int progress = 0, string? message = null)
    {
        lock (_lock)
        {
            _current = new UpdateDto(state, version, progress, message, _lastApplyFailed);
        }
    }

    /// <summary>
    /// What a hand-over was for, for the next start to compare with what it really runs.
    /// </summary>
    private sealed record Attempt(string From, string Target);
}
