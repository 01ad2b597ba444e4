using System.Text.Json;
using SwBot.Daemon.Contracts;

namespace SwBot.Daemon;

/// <summary>
/// Where the daemon advertises itself and stays unique.
///
/// <c>daemon.json</c> is the daemon's port, token, PID and version: written and deleted by the
/// daemon, read by the thin client. <c>daemon.lock</c> is the single-instance mutex, a lock on a
/// file whose existence is not the claim: the OS lets go of it when the process dies, however it
/// dies, which a PID file cannot promise.
/// </summary>
public sealed class DaemonFiles : IDisposable
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true
    };

    private const string LockName = "daemon.lock";

    private readonly string _directory;
    private readonly FileStream _lock;

    private DaemonFiles(string directory, FileStream lockStream)
    {
        _directory = directory;
        _lock = lockStream;
    }

    /// <summary>
    /// Claims the daemon's single-instance lock in <paramref name="directory"/>, or returns null if
    /// another daemon already holds it.
    ///
    /// <c>DeleteOnClose</c> also matters on Unix, where deleting a file some process still has open
    /// succeeds, which would put two "locks" on two different inodes and let a second daemon through.
    /// </summary>
    public static DaemonFiles? TryLock(string directory)
    {
        // Created first, so the lock file can be opened on a fresh machine.
        Directory.CreateDirectory(directory);
        try
        {
            // FileShare.None makes any second open throw IOException, which is read below as
            // another daemon holding the lock. The stream stays open for the daemon's whole life,
            // and disposing it is what lets the claim go.
            var lockStream = new FileStream(Path.Combine(directory, LockName),
                FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, 1,
                FileOptions.DeleteOnClose);
            return new(directory, lockStream);
        }
        catch (IOException)
        {
            return null;
        }
    }

    /// <summary>
    /// daemon.json from <paramref name="directory"/>, or null if there is none or it can not be read.
    /// Both of those mean "there is no daemon to talk to", which is the only fact the callers act on.
    /// </summary>
    public static DaemonInfo? Read(string directory)
    {
        try
        {
            var file = Path.Combine(directory, "daemon.json");
            // A missing file or directory surfaces as an IOException. A file holding the JSON
            // literal null also yields null.
            return JsonSerializer.Deserialize<DaemonInfo>(File.ReadAllText(file), Json);
        }
        catch (Exception error) when (error is IOException or JsonException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    /// <summary>
    /// The message a user gets when the bot is already running under their account.
    /// </summary>
    public static string DescribeRunning(string directory)
    {
        var running = Read(directory);
        return running is null
            ? "Another daemon is already running for this user."
            : $"Another daemon is already running for this user (pid {running.Pid}, http://127.0.0.1:{running.Port}). Stop it first.";
    }

    /// <summary>
    /// Writes daemon.json atomically: the thin client may read it at any moment.
    /// </summary>
    public void Write(DaemonInfo info)
    {
        var file = Path.Combine(_directory, "daemon.json");
        // A unique temporary name per write, so two writers never share one temporary file. The
        // final move swaps it in whole.
        var temporary = file + "." + Guid.NewGuid().ToString("N") + ".tmp";
        File.WriteAllText(temporary, JsonSerializer.Serialize(info, Json));
        // Only its own user ever needs to read it; on Windows the location already does that job.
        if (!OperatingSystem.IsWindows())
            File.SetUnixFileMode(temporary, UnixFileMode.UserRead | UnixFileMode.UserWrite);
        // Overwrite is needed: a daemon.json left by a daemon that died without Dispose would
        // otherwise make the move throw.
        File.Move(temporary, file, true);
    }

    public void Dispose()
    {
        try
        {
            // Deleted before the lock is released, so a daemon that claims the lock next never
            // finds this one's file. File.Delete does not throw on a missing file, and an
            // IOException is swallowed so the lock is still released.
            File.Delete(Path.Combine(_directory, "daemon.json"));
        }
        catch (IOException)
        {
        }

        _lock.Dispose();
    }
}
