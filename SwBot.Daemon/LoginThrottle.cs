namespace SwBot.Daemon;

/// <summary>
/// How long the daemon holds the next attempt to open a session against bad credentials.
///
/// <para/>Five attempts pass free — a mistyped password is not the brute force — each attempt after
/// that waits twice as long as the last, up to fifteen minutes.
///
/// <para/>The count is the daemon's and resets when it restarts.
/// </summary>
public sealed class LoginThrottle
{
    private readonly TimeProvider _time;
    private const int FreeAttempts = 5;
    private static readonly TimeSpan FirstLock = TimeSpan.FromSeconds(30);
    private static readonly TimeSpan LongestLock = TimeSpan.FromMinutes(15);

    /// <summary>Production, real time. Tests pass their own clock to the other constructor.</summary>
    public LoginThrottle() : this(TimeProvider.System) { }

    private readonly object _lock = new();
    private int _failures;
    private DateTimeOffset _lockedUntil = DateTimeOffset.MinValue;

    public LoginThrottle(TimeProvider time) => _time = time;

    /// <summary>How much longer to hold any attempt; the attempt goes ahead once this is gone.</summary>
    public bool TryEnter(out TimeSpan retryAfter)
    {
        lock (_lock)
        {
            // Negative once the lock has passed. Starting at MinValue lets the first call through.
            retryAfter = _lockedUntil - _time.GetUtcNow();
            if (retryAfter <= TimeSpan.Zero)
            {
                retryAfter = TimeSpan.Zero;
                return true;
            }
            return false;
        }
    }

    public void Failed()
    {
        lock (_lock)
        {
            _failures++;
            // Failures one to four never lock. Earlier locks stay until they expire.
            if (_failures < FreeAttempts)
                return;

            // Fifth failure 30 s, sixth 60 s, seventh 120 s, eighth 240 s, ninth 480 s. From the
            // tenth on, 960 s is capped to 900 s. The exponent cap keeps Math.Pow finite however
            // many failures pile up.
            var delay = FirstLock.TotalSeconds * Math.Pow(2, Math.Min(_failures - FreeAttempts, 20));
            _lockedUntil = _time.GetUtcNow() + TimeSpan.FromSeconds(Math.Min(delay, LongestLock.TotalSeconds));
        }
    }

    public void Succeeded()
    {
        lock (_lock)
        {
            _failures = 0;
            // A success clears both the count and any lock still running.
            _lockedUntil = DateTimeOffset.MinValue;
        }
    }
}
