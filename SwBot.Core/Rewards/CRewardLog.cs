/*
 * Stores one profile's rewards in a shared SQLite table, with every row tagged by the profile id
 * and its time kept in ticks. The constructor creates the table and its index, then loads the last
 * four days into memory. Add copies the reward's screens, inserts the reward as JSON, takes the
 * new Seq and appends the reward to memory. Items and Find read memory first. Every other query
 * reads the database afresh through Query and Read, each call on its own connection.
 */
using System.Text.Json;
using GarneRia.Common;
using Microsoft.Data.Sqlite;
using SwBot.Core.Paths;
using SwBot.Core.Runes;
using SwBot.Core.Settings;
using SwBot.Model;
using SwBot.Model.Enums;

namespace SwBot.Core.Rewards;

/// <summary>
/// The reward log of one settings profile in the SQLite database at <see cref="AppPaths.DatabasePath"/>:
/// a row per reward, numbered by its rowid, the reward kept as JSON. The rewards of the last days are
/// read into memory when the log opens; the screens of a reward are copied beside the database.
/// </summary>
public sealed class CRewardLog : IRewardLog
{
    /// <summary>The days read into memory on opening: enough for the day statistics' three game days.</summary>
    private const int MemoryDays = 4;

    /// <summary>
    /// Guards only the in-memory list; database calls run outside it.
    /// </summary>
    private readonly object _gate = new();
    private readonly List<CRewardModel> _items;
    private readonly string _profile;
    private readonly string _connection;
    private readonly string _screens;

    public CRewardLog(Guid profileId)
    {
        // "N" writes the id as 32 hex digits with no hyphens, the text the Profile column is
        // matched against.
        _profile = profileId.ToString("N");
        var path = Path.GetFullPath(AppPaths.DatabasePath);
        var folder = Path.GetDirectoryName(path)!;
        Directory.CreateDirectory(folder);
        _connection = new SqliteConnectionStringBuilder { DataSource = path }.ToString();
        // Each profile copies its screens into its own folder beside the database.
        _screens = Path.Combine(folder, "RewardScreens", _profile);
        using (var db = Open())
        using (var command = db.CreateCommand())
        {
            // AUTOINCREMENT keeps Seq values from being reused after deletes, and the index serves
            // the Profile and Time filters every query uses.
            command.CommandText =
                "CREATE TABLE IF NOT EXISTS Rewards (Seq INTEGER PRIMARY KEY AUTOINCREMENT, Profile TEXT NOT NULL, Time INTEGER NOT NULL, Reward TEXT NOT NULL);" +
                "CREATE INDEX IF NOT EXISTS RewardsByTime ON Rewards (Profile, Time);";
            command.ExecuteNonQuery();
        }
        _items = Query("Time >= $from", ("$from", Since(MemoryDays)));
    }

    public string Epoch => ProcessEpoch.Value;

    public IReadOnlyList<CRewardModel> Items
    {
        // A copy is returned so callers can enumerate it while Add appends.
        get { lock (_gate) return _items.ToList(); }
    }

    public void Add(CRewardModel reward)
    {
        try
        {
            // Screens are copied before the insert, so the stored JSON already points at the
            // copies.
            KeepScreens(reward);
            using var db = Open();
            using var command = db.CreateCommand();
            command.CommandText = "INSERT INTO Rewards (Profile, Time, Reward) VALUES ($profile, $time, $reward) RETURNING Seq";
            command.Parameters.AddWithValue("$profile", _profile);
            command.Parameters.AddWithValue("$time", reward.DateTime.Ticks);
            command.Parameters.AddWithValue("$reward", JsonSerializer.Serialize(reward, ProfileDocuments.Json));
            // RETURNING gives the new rowid, which is set on the same object that goes into memory
            // below.
            reward.Seq = (long)command.ExecuteScalar()!;
        }
        catch (Exception ex) when (ex is SqliteException or IOException or UnauthorizedAccessException)
        {
            // A reward the database did not take stays in memory unnumbered.
            Log.Error(ex, "The reward was not written to the database.");
        }
        lock (_gate) _items.Add(reward);
    }

    /// <summary>
    /// Pages backwards from a reward: with beforeSeq 120 and days 7, it returns rewards numbered
    /// below 120 from the last seven days; days 0 drops the time bound.
    /// </summary>
    public IReadOnlyList<CRewardModel> Older(long beforeSeq, int days) =>
        Query("Seq < $before AND Time >= $from", ("$before", beforeSeq), ("$from", Since(days)));

    public IReadOnlyList<Rune> Runes(int days) => DropsOf(days).Select(drop => drop.Rune).OfType<Rune>().ToList();

    public IReadOnlyList<CArtifact> Artifacts(int days) => DropsOf(days).Select(drop => drop.Artifact).OfType<CArtifact>().ToList();

    public IReadOnlyList<Grind> Grinds(int days) =>
        DropsOf(days).Where(drop => drop.Type.IsGrind()).Select(drop => drop.Grind).OfType<Grind>().ToList();

    public CRewardModel? Find(long seq)
    {
        lock (_gate)
        {
            // Memory is searched first, so a reward the database refused can still be found here.
            if (_items.Find(item => item.Seq == seq) is { } item)
                return item;
        }
        // AUTOINCREMENT numbers start at 1, so a Seq of zero or less is not looked up in the
        // database.
        return seq > 0 ? Query("Seq = $seq", ("$seq", seq)).FirstOrDefault() : null;
    }

    /// <summary>
    /// Stored ticks are read back as UTC times, oldest first.
    /// </summary>
    public IReadOnlyList<DateTime> Times(int days) =>
        Read("SELECT Time FROM Rewards WHERE Profile = $profile AND Time >= $from ORDER BY Time, Seq",
            reader => new DateTime(reader.GetInt64(0), DateTimeKind.Utc), ("$from", Since(days)));

    /// <summary>
    /// The range includes fromUtc and excludes toUtc.
    /// </summary>
    public IReadOnlyList<CRewardModel> Between(DateTime fromUtc, DateTime toUtc) =>
        Query("Time >= $from AND Time < $to", ("$from", fromUtc.Ticks), ("$to", toUtc.Ticks));

    private IEnumerable<CRewardDrop> DropsOf(int days) => Query("Time >= $from", ("$from", Since(days))).SelectMany(reward => reward.Drops);

    /// <summary>Copies every screen of the reward that lies elsewhere into the log's folder and points its drops at the copy.</summary>
    private void KeepScreens(CRewardModel reward)
    {
        // Distinct copies a screen shared by several drops only once, so all those drops point at
        // one copy.
        foreach (var path in reward.Drops.Select(drop => drop.ScreenPath).Distinct().ToList())
        {
            // A screen already in the profile's folder is skipped, so adding the same reward again
            // makes no second copy.
            if (string.IsNullOrEmpty(path) || !File.Exists(path) || Path.GetDirectoryName(Path.GetFullPath(path)) == _screens)
                continue;
            Directory.CreateDirectory(_screens);
            // A new Guid names the copy, so screens with the same file name do not overwrite each
            // other.
            var kept = Path.Combine(_screens, Guid.NewGuid().ToString("N") + Path.GetExtension(path));
            File.Copy(path, kept);
            foreach (var drop in reward.Drops.Where(drop => drop.ScreenPath == path))
                drop.ScreenPath = kept;
        }
    }

    /// <summary>The start of the last days in ticks; 0 days = from the beginning.</summary>
    private static long Since(int days) => days > 0 ? DateTime.UtcNow.AddDays(-days).Ticks : 0;

    /// <summary>
    /// The where text becomes part of the SQL, while its values are bound as parameters; Read
    /// always binds $profile.
    /// </summary>
    private List<CRewardModel> Query(string where, params (string Name, object Value)[] values) =>
        Read($"SELECT Seq, Reward FROM Rewards WHERE Profile = $profile AND {where} ORDER BY Time, Seq", reader =>
        {
            var reward = JsonSerializer.Deserialize<CRewardModel>(reader.GetString(1), ProfileDocuments.Json)!;
            // Seq comes from the row, not from the JSON.
            reward.Seq = reader.GetInt64(0);
            return reward;
        }, values);

    private List<T> Read<T>(string sql, Func<SqliteDataReader, T> row, params (string Name, object Value)[] values)
    {
        using var db = Open();
        using var command = db.CreateCommand();
        command.CommandText = sql;
        command.Parameters.AddWithValue("$profile", _profile);
        foreach (var (name, value) in values)
            command.Parameters.AddWithValue(name, value);
        using var reader = command.ExecuteReader();
        var list = new List<T>();
        while (reader.Read())
            list.Add(row(reader));
        return list;
    }

    /// <summary>
    /// The caller owns the opened connection and disposes it.
    /// </summary>
    private SqliteConnection Open()
    {
        var db = new SqliteConnection(_connection);
        db.Open();
        return db;
    }
}
