namespace SwBot.Daemon.Updating;

/// <summary>
/// The installer's updates of this copy of the bot.
/// </summary>
public interface IAppUpdates
{
    /// <summary>Installed by the installer: only then can it update itself.</summary>
    bool IsInstalled { get; }

    string? CurrentVersion { get; }

    /// <summary>The version downloaded and waiting for a restart, if any.</summary>
    string? PendingVersion { get; }

    /// <summary>The newer version the feed offers; null when there is none.</summary>
    Task<string?> FindAsync(CancellationToken cancellationToken);

    /// <summary>Downloads what <see cref="FindAsync"/> found, reporting the percent done.</summary>
    Task DownloadAsync(Action<int> progress, CancellationToken cancellationToken);

    /// <summary>The versions an update to <paramref name="target"/> brings, the target included.</summary>
    Task<IReadOnlyList<string>> VersionsToAsync(string target, CancellationToken cancellationToken);

    /// <summary>Puts the downloaded version in place once this process exits, and starts it.</summary>
    void ApplyOnExit();
}
