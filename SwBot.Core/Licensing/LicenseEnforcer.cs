using GarneRia.Common;
using SwBot.Model;

namespace SwBot.Core.Licensing;

/// <summary>
/// Keeps the running farms within the licence: those beyond its count of instances are stopped,
/// and all of them once it is over.
/// </summary>
public sealed class LicenseEnforcer : IDisposable
{
    private static readonly TimeSpan Interval = TimeSpan.FromMinutes(5);

    private readonly Func<CLicense?> _license;
    private readonly Func<IReadOnlyList<Action>> _runningFarms;
    private Timer? _timer;

    /// <param name="license">The licence now; asked on every check.</param>
    /// <param name="runningFarms">The stop of each farm that runs, the ones to keep first.</param>
    public LicenseEnforcer(Func<CLicense?> license, Func<IReadOnlyList<Action>> runningFarms)
    {
        _license = license;
        _runningFarms = runningFarms;
    }

    /// <summary>
    /// Raised with how many farms a check stopped.
    /// </summary>
    public event EventHandler<int>? FarmsStopped;

    /// <summary>
    /// Checks every few minutes, the first time a while from now (the host has just read the
    /// licence), until disposed.
    /// </summary>
    public void Start() => _timer ??= new Timer(_ =>
    {
        try
        {
            Enforce();
        }
        catch (Exception error)
        {
            Log.Error(error, "The check of the licence failed.");
        }
    }, null, Interval, Interval);

    /// <summary>
    /// Stops the farms the licence does not allow; returns how many.
    /// </summary>
    public int Enforce()
    {
        var over = _runningFarms().Skip(InstanceLimit.Farms(_license())).ToList();
        foreach (var stop in over)
            stop();
        if (over.Count > 0)
            FarmsStopped?.Invoke(this, over.Count);
        return over.Count;
    }

    public void Dispose() => _timer?.Dispose();
}
