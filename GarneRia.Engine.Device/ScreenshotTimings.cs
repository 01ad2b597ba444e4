namespace GarneRia.Engine.Device;

/// <summary>
/// A fixed-size, thread-safe ring of recent screenshot timings.
/// </summary>
public sealed class ScreenshotTimings
{
    /// <summary>How many recent timings are kept by default.</summary>
    public const int DefaultCapacity = 1000;

    private readonly ScreenshotTiming[] _ring;
    private readonly object _lock     = new();
    private int  _next;       // where the next timing is written
    private int  _count;      // how many slots are populated

    public ScreenshotTimings(int capacity = DefaultCapacity)
    {
        if (capacity < 1)
            throw new ArgumentOutOfRangeException(nameof(capacity), "The ring must hold at least one timing.");
        _ring = new ScreenshotTiming[capacity];
    }

    /// <summary>The most recently recorded timing, or <c>null</c> if none yet.</summary>
    public ScreenshotTiming? Last
    {
        get
        {
            lock (_lock)
                return _count > 0 ? _ring[(_next - 1 + _ring.Length) % _ring.Length] : null;
        }
    }

    /// <summary>How many timings are currently held (at most <see cref="Capacity"/>).</summary>
    public int Count
    {
        get { lock (_lock) return _count; }
    }

    /// <summary>The ring's fixed capacity.</summary>
    public int Capacity => _ring.Length;

    /// <summary>Record one capture timing, evicting the oldest once the ring is full.</summary>
    public void Add(ScreenshotTiming timing)
    {
        lock (_lock)
        {
            _ring[_next] = timing;
            _next = (_next + 1) % _ring.Length;
            if (_count < _ring.Length) _count++;
        }
    }

    /// <summary>
    /// Up to the newest <paramref name="count"/> timings, oldest first. Returns a snapshot, so
    /// it is safe to enumerate even while new timings are still being added.
    /// </summary>
    public IReadOnlyList<ScreenshotTiming> Recent(int count)
    {
        lock (_lock)
        {
            var take  = Math.Max(0, Math.Min(count, _count));
            var start = _count - take;            // skip the oldest of the recent window
            return Enumerable.Range(start, take)
                             .Select(i => _ring[(_next - _count + i + _ring.Length * 2) % _ring.Length])
                             .ToList();
        }
    }
}
