using System.Globalization;

namespace SwBot.Core.Resources;

/// <summary>
/// Samples the memory commit against its limit, keeps the last samples and writes each to a CSV
/// file. The commit at <see cref="WarningFraction"/> of the limit is a warning, at
/// <see cref="CriticalFraction"/> it is critical.
/// </summary>
public sealed class ResourceMonitor
{
    public const double WarningFraction = 0.85;
    public const double CriticalFraction = 0.95;

    private const string Header = "Time,CommitBytes,CommitLimitBytes,PhysicalFreeBytes,PhysicalTotalBytes,SystemBytes,Level,Biggest";

    private readonly object _lock = new();
    private readonly Func<ResourceSample?> _probe;
    private readonly string _csv;
    private readonly Action<string> _log;
    private readonly long _maxCsvBytes;
    private readonly int _historyLength;
    private readonly List<ResourceSample> _history = new();

    /// <param name="maxCsvBytes">Past this size the CSV keeps only its newer half.</param>
    /// <param name="historyLength">How many samples <see cref="State"/> keeps.</param>
    public ResourceMonitor(Func<ResourceSample?> probe, string csv, Action<string> log, long maxCsvBytes, int historyLength)
    {
        _probe = probe;
        _csv = csv;
        _log = log;
        _maxCsvBytes = maxCsvBytes;
        _historyLength = historyLength;
    }

    public ResourceLevel Level { get; private set; }

    public ResourceState State
    {
        get
        {
            lock (_lock)
            {
                double? growth = _history.Count < 2 || _history[^1].Time <= _history[0].Time ? null
                    : Gb(_history[^1].CommitBytes - _history[0].CommitBytes) / (_history[^1].Time - _history[0].Time).TotalHours;
                return new(Level, _history.ToList(), growth);
            }
        }
    }

    /// <summary>Bytes as gigabytes, to one decimal.</summary>
    public static double Gb(long bytes) => Math.Round(bytes / (1024.0 * 1024 * 1024), 1);

    /// <summary>
    /// Takes a sample, or null when this PC gives none. A change of level is logged.
    /// </summary>
    public ResourceSample? Sample()
    {
        var sample = _probe();
        if (sample is null)
            return null;

        lock (_lock)
        {
            _history.Add(sample);
            if (_history.Count > _historyLength)
                _history.RemoveRange(0, _history.Count - _historyLength);

            var fraction = sample.CommitLimitBytes <= 0 ? 0 : (double)sample.CommitBytes / sample.CommitLimitBytes;
            var level = fraction >= CriticalFraction ? ResourceLevel.Critical
                : fraction >= WarningFraction ? ResourceLevel.Warning
                : ResourceLevel.Ok;
            if (level != Level)
                _log($"[Memory] {level}: the commit is {Gb(sample.CommitBytes)} of {Gb(sample.CommitLimitBytes)} GB.");
            Level = level;
            Write(sample);
        }
        return sample;
    }

    private void Write(ResourceSample sample)
    {
        var biggest = sample.Processes.FirstOrDefault();
        var line = string.Join(',', sample.Time.ToString("s", CultureInfo.InvariantCulture), sample.CommitBytes,
            sample.CommitLimitBytes, sample.PhysicalFreeBytes, sample.PhysicalTotalBytes, sample.SystemBytes, Level,
            biggest is null ? "" : $"{biggest.Name} {biggest.CommitBytes}");
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_csv)!);
            if (File.Exists(_csv) && new FileInfo(_csv).Length > _maxCsvBytes)
            {
                var lines = File.ReadAllLines(_csv);
                File.WriteAllLines(_csv, lines.Skip(1 + lines.Length / 2).Prepend(Header));
            }
            if (!File.Exists(_csv))
                File.WriteAllText(_csv, Header + Environment.NewLine);
            File.AppendAllText(_csv, line + Environment.NewLine);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            _log("[Memory] The history can not be written: " + error.Message);
        }
    }
}
