using System.Text.Json;

namespace SwBot.Daemon;

/// <summary>
/// The daemon's own settings, kept in <c>daemon.settings.json</c> of its directory.
/// </summary>
public sealed class DaemonSettings
{
    public const string FileName = "daemon.settings.json";

    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    private readonly object _lock = new();
    private readonly string _path;

    private DaemonSettings(string path, bool listenOnNetwork)
    {
        _path = path;
        ListenOnNetwork = listenOnNetwork;
    }

    /// <summary>Answers other PCs of the network too, not only this one.</summary>
    public bool ListenOnNetwork { get; private set; }

    /// <summary>Raised after a setting changed and was saved.</summary>
    public event EventHandler? Changed;

    /// <summary>
    /// The settings saved in <paramref name="directory"/>; defaults when there are none or they can't be read.
    /// </summary>
    public static DaemonSettings Load(string directory)
    {
        var path = Path.Combine(directory, FileName);
        try
        {
            return new(path, JsonSerializer.Deserialize<Stored>(File.ReadAllText(path), Json)?.ListenOnNetwork ?? false);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or JsonException)
        {
            return new(path, false);
        }
    }

    /// <summary>
    /// Saves the values given (null leaves one as it is) and raises <see cref="Changed"/> if any
    /// changed. A failed save throws and changes nothing.
    /// </summary>
    public void Update(bool? listenOnNetwork)
    {
        lock (_lock)
        {
            if (listenOnNetwork is not { } value || value == ListenOnNetwork)
                return;

            // Written whole beside the file and moved over it, so a reader never sees half of it.
            var temporary = $"{_path}.{Guid.NewGuid():N}.tmp";
            try
            {
                File.WriteAllText(temporary, JsonSerializer.Serialize(new Stored(value), Json));
                File.Move(temporary, _path, overwrite: true);
            }
            finally
            {
                File.Delete(temporary);
            }
            ListenOnNetwork = value;
        }
        Changed?.Invoke(this, EventArgs.Empty);
    }

    private sealed record Stored(bool ListenOnNetwork);
}
