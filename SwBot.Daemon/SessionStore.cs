/*
 * Keeps sign-in sessions in a JSON file beside the daemon, keyed by a SHA-256 hash of each random
 * id, so the file and the dictionary never hold the id itself. Create hands the raw id out once;
 * Check, Revoke and RevokeAll hash the id they are given to find its entry. A session lives 30
 * days from its last renewal, and Check renews it at most once an hour, so checks in between write
 * nothing. One lock guards the dictionary, and each change that is kept is written with Save.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace SwBot.Daemon;

public sealed class SessionStore
{
    public const string FileName = "daemon.sessions.json";

    /// <summary>
    /// The lifetime counts from RenewedAt, not CreatedAt, so a session renewed on day 29 lasts
    /// until day 59.
    /// </summary>
    public static readonly TimeSpan Lifetime = TimeSpan.FromDays(30);
    public static readonly TimeSpan RenewAfter = TimeSpan.FromHours(1);

    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    private readonly object _lock = new();
    private readonly Dictionary<string, Entry> _entries = new();
    private readonly string _path;
    private readonly TimeProvider _time;

    public SessionStore(string directory) : this(directory, TimeProvider.System)
    {
    }

    public SessionStore(string directory, TimeProvider time)
    {
        _path = Path.Combine(directory, FileName);
        _time = time;
        Load();
    }

    /// <summary>
    /// Pruning here drops expired entries from memory only; the file loses them at the next Save.
    /// </summary>
    public int Count
    {
        get
        {
            lock (_lock)
            {
                Prune();
                return _entries.Count;
            }
        }
    }

    public string Create()
    {
        // 32 random bytes give 44 Base64 characters ending in one '='. Trimming it and swapping
        // '+' and '/' leaves a 43-character URL-safe id that can go in a cookie as is.
        string id = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        DateTimeOffset now = _time.GetUtcNow();

        lock (_lock)
        {
            Prune();
            string hash = HashOf(id);
            _entries[hash] = new Entry(hash, now, now);
            Save();
        }

        return id;
    }

    public SessionCheck Check(string? id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return SessionCheck.Invalid;
        }

        // The hash is taken before the lock because it touches no shared state.
        string hash = HashOf(id);

        lock (_lock)
        {
            if (!_entries.TryGetValue(hash, out Entry entry))
            {
                return SessionCheck.Invalid;
            }

            DateTimeOffset now = _time.GetUtcNow();

            // The comparison is >=, so an entry exactly 30 days past its renewal is already
            // invalid and is removed.
            if (now >= entry.RenewedAt + Lifetime)
            {
                _entries.Remove(hash);
                Save();
                return SessionCheck.Invalid;
            }

            // Renewed at 10:00, a check at 10:59 is Valid with no write, while a check at 11:00
            // moves RenewedAt to 11:00, saves, and returns Renewed so the caller can reissue the
            // cookie.
            if (now - entry.RenewedAt < RenewAfter)
            {
                return SessionCheck.Valid;
            }

            _entries[hash] = entry with { RenewedAt = now };
            Save();
            return SessionCheck.Renewed;
        }
    }

    public void Revoke(string? id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return;
        }

        lock (_lock)
        {
            if (_entries.Remove(HashOf(id)))
            {
                Save();
            }
        }
    }

    public void RevokeAll(string? exceptId = null)
    {
        lock (_lock)
        {
            // With no exception id, keep is null and every entry is removed. The file is saved
            // even when nothing was removed.
            string? keep = string.IsNullOrEmpty(exceptId) ? null : HashOf(exceptId);

            foreach (string hash in _entries.Keys.Where(hash => hash != keep).ToList())
            {
                _entries.Remove(hash);
            }

            Save();
        }
    }

    /// <summary>
    /// The hash is standard Base64 and may contain '+' or '/'. That is fine because it serves only
    /// as a key and in the file.
    /// </summary>
    private static string HashOf(string id) => Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(id)));

    private void Prune()
    {
        DateTimeOffset now = _time.GetUtcNow();

        // The expired entries are copied to a list first because removing from the dictionary
        // while enumerating its values would throw.
        foreach (Entry entry in _entries.Values.Where(entry => now >= entry.RenewedAt + Lifetime).ToList())
        {
            _entries.Remove(entry.Hash);
        }
    }

    private void Load()
    {
        try
        {
            // A missing file raises FileNotFoundException, an IOException, and leaves the store
            // empty. A file holding JSON null deserializes to null.
            List<Entry>? entries = JsonSerializer.Deserialize<List<Entry>>(File.ReadAllText(_path), Json);

            if (entries is null)
            {
                return;
            }

            // Entries without a hash are skipped. For duplicate hashes, the last one in the file
            // wins.
            foreach (Entry entry in entries.Where(entry => !string.IsNullOrEmpty(entry.Hash)))
            {
                _entries[entry.Hash] = entry;
            }

            Prune();
        }
        catch (Exception exception) when (exception is IOException or JsonException or UnauthorizedAccessException)
        {
            // No sessions yet, or they cannot be read.
        }
    }

    private void Save()
    {
        // A unique temporary name keeps concurrent writers from sharing a file. The move with
        // overwrite replaces the sessions file in one step.
        string temporary = $"{_path}.{Guid.NewGuid():N}.tmp";

        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            File.WriteAllText(temporary, JsonSerializer.Serialize(_entries.Values.ToList(), Json));

            if (!OperatingSystem.IsWindows())
            {
                // Outside Windows, owner-only read and write are set before the move, so the
                // sessions file never appears with wider access.
                File.SetUnixFileMode(temporary, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            }

            File.Move(temporary, _path, overwrite: true);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // A failed write is swallowed after the temporary file is removed. The in-memory
            // change stays, and the file keeps its older content.
            try
            {
                File.Delete(temporary);
            }
            catch (Exception cleanup) when (cleanup is IOException or UnauthorizedAccessException)
            {
            }
        }
    }

    private sealed record Entry(string Hash, DateTimeOffset CreatedAt, DateTimeOffset RenewedAt);
}
