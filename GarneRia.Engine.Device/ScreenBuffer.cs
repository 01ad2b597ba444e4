using System.Diagnostics;
using GarneRia.Common;

namespace GarneRia.Engine.Device;

/// <summary>
/// Buffer of the most recent screenshots of one device.
/// </summary>
/// <remarks>
/// <para>
/// Screenshots are kept in the <c>Temp</c> folder of the device.
/// </para>
/// <para>
/// Holds up to <see cref="Capacity"/> files. The two newest ones are <see cref="Last"/> and
/// <see cref="Previous"/>.
/// </para>
/// <para>
/// The files are written by another process while the oldest ones are deleted by this class.
/// <see cref="Commit"/> therefore waits until a file can be opened again before it is added.
/// </para>
/// </remarks>
public sealed class ScreenBuffer
{
    /// <summary>Folder with the screenshots inside the folder of the device.</summary>
    public const string FolderName = "Temp";

    /// <summary>How many screenshots are kept when the caller does not override it.</summary>
    public const int DefaultCapacity = 150;

    private const string FileMask = "*.png";
    private const int ReadableCheckIntervalMs = 50;

    /// <summary>
    /// How long a file that is still held after it was written is waited for, about a minute.
    /// </summary>
    private const int ReadableCheckTries = 1200;

    private readonly string? _logName;
    private readonly object _lock = new object();
    private readonly List<string> _files = new List<string>();
    private readonly HashSet<string> _names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Opens the buffer, an existing folder keeps its screenshots so they are inspected and then rotated.
    /// </summary>
    /// <param name="deviceFolder">Folder of the device, the buffer lives in its <see cref="FolderName"/> subfolder.</param>
    /// <param name="capacity">How many screenshots the buffer keeps, at least one.</param>
    /// <param name="logName">Log section of the device, used to report slow file releases.</param>
    public ScreenBuffer(string deviceFolder, int capacity = DefaultCapacity, string? logName = null)
    {
        if (capacity < 1)
            throw new ArgumentOutOfRangeException(
                nameof(capacity),
                "The buffer must keep at least one screenshot.");

        _logName = logName;
        Capacity = capacity;
        Folder = Path.Combine(deviceFolder, FolderName);
        Directory.CreateDirectory(Folder);

        foreach (var file in Directory.GetFiles(Folder, FileMask).OrderBy(Path.GetFileName, StringComparer.Ordinal))
        {
            _files.Add(file);
            _names.Add(Path.GetFileName(file));
        }

        Trim();
    }

    /// <summary>How many screenshots the buffer keeps.</summary>
    public int Capacity { get; }

    /// <summary>Folder with the screenshots.</summary>
    public string Folder { get; }

    /// <summary>
    /// The most recent screenshot, null when the buffer is empty.
    /// </summary>
    public string? Last
    {
        get
        {
            lock (_lock)
                return _files.Count == 0 ? null : _files[_files.Count - 1];
        }
    }

    /// <summary>
    /// The screenshot before <see cref="Last"/>, the latest one when only one screenshot exists.
    /// </summary>
    public string? Previous
    {
        get
        {
            lock (_lock)
                return _files.Count == 0 ? null : _files[Math.Max(0, _files.Count - 2)];
        }
    }

    /// <summary>How many screenshots are in the buffer right now.</summary>
    public int Count
    {
        get
        {
            lock (_lock)
                return _files.Count;
        }
    }

    /// <summary>
    /// The most recent screenshots, in the order they were taken. The same files are returned every
    /// time, the caller must not modify them.
    /// </summary>
    public IReadOnlyList<string> Recent(int count)
    {
        lock (_lock)
        {
            return _files.Skip(Math.Max(0, _files.Count - count)).ToList();
        }
    }

    /// <summary>
    /// Reserves the path of the next screenshot.
    /// </summary>
    /// <remarks>
    /// The name carries the time in UTC to the millisecond and gets "_2", "_3" appended while the
    /// buffer or the disk still holds a file with it. File ordering by name is therefore not a
    /// chronological ordering.
    /// </remarks>
    public string NextPath()
    {
        var stamp = DateTime.UtcNow.ToString("yyyyMMdd_HHmmss_fff");
        lock (_lock)
        {
            var name = stamp + ".png";
            var counter = 2;
            while (_names.Contains(name) || File.Exists(Path.Combine(Folder, name)))
            {
                name = stamp + "_" + counter + ".png";
                counter++;
            }

            _names.Add(name);
            return Path.Combine(Folder, name);
        }
    }

    /// <summary>
    /// Adds a screenshot that has been written into the buffer folder and deletes the oldest
    /// screenshots when the buffer is over its capacity.
    /// </summary>
    public void Commit(string path)
    {
        if (!string.Equals(Path.GetDirectoryName(Path.GetFullPath(path)), Path.GetFullPath(Folder), StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException(path + " is not in the folder of the buffer " + Folder + ".", nameof(path));

        WaitUntilReadable(path);

        lock (_lock)
        {
            _files.Add(path);
            _names.Add(Path.GetFileName(path));
            Trim();
        }
    }

    /// <summary>
    /// Waits until the file can be opened for reading again after it was closed by the process that
    /// wrote it.
    /// </summary>
    private void WaitUntilReadable(string path)
    {
        Stopwatch? waited = null;
        Dictionary<int, FileLocker>? observed = null;
        var tries = 0;
        while (true)
        {
            try
            {
                using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                break;
            }
            catch (IOException exception) when (
                exception is not FileNotFoundException and not DirectoryNotFoundException)
            {
                waited ??= Stopwatch.StartNew();
                observed ??= new Dictionary<int, FileLocker>();
                foreach (var locker in FileLockers.Find(path))
                    if (!observed.TryGetValue(locker.ProcessId, out var stored) || stored.Name is null)
                        observed[locker.ProcessId] = locker;

                if (tries >= ReadableCheckTries)
                    throw new IOException(
                        $"The screenshot {path} is still held by {DescribeHolders(observed)} after {ReadableCheckTries * ReadableCheckIntervalMs / 1000} s.",
                        exception);
                Thread.Sleep(ReadableCheckIntervalMs);
                tries++;
            }
        }

        // Only the captures that were actually stuck are worth reporting.
        if (waited is not null)
            Log.Info(
                $"The screenshot {path} was held by {DescribeHolders(observed)} " +
                $"for {waited.ElapsedMilliseconds} ms after it was written.",
                _logName);
    }

    private static string DescribeHolders(Dictionary<int, FileLocker>? holders)
    {
        if (holders is null || holders.Count == 0)
            return "another process (not visible to the Restart Manager, likely an antivirus driver)";
        return string.Join(", ", holders.Values);
    }

    private void Trim()
    {
        while (_files.Count > Capacity)
        {
            var oldest = _files[0];
            _files.RemoveAt(0);
            _names.Remove(Path.GetFileName(oldest));
            try
            {
                File.Delete(oldest);
            }
            catch (IOException)
            {
                // Still being read by whoever looks at an older screenshot, the reader decides what to do.
            }
            catch (UnauthorizedAccessException)
            {
                // The file is read-only or kept by a security tool.
            }
        }
    }
}
