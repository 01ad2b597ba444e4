namespace SwBot.Core.Hosting;

/// <summary>How a step of the task log ended; None while it goes on.</summary>
public enum StepStatus
{
    None,
    Succeeded,
    Warning,
    Failed,
}

/// <summary>
/// One step of the task log. <paramref name="ActionId"/> groups the steps of one run of an action;
/// <paramref name="Usn"/> is the number of the last change of the step.
/// </summary>
public sealed record TaskStep(ulong Id, ulong ActionId, string Action, ulong Usn, StepStatus Status, string Message, DateTime Time);

/// <summary>
/// The steps of a bot's work, in memory. Every added or changed step takes the next update number
/// (USN), so a reader that knows the last number it saw gets only what is new or changed.
/// </summary>
public sealed class TaskLog
{
    /// <summary>The most steps kept; the oldest go first.</summary>
    public const int Capacity = 10000;

    private readonly object _lock = new();
    private readonly List<TaskStep> _steps = [];
    private ulong _usn;
    private ulong _lastStepId;
    private ulong _lastActionId;

    /// <summary>Tells this log from an earlier one, whose numbers a reader must forget.</summary>
    public string Epoch { get; } = Guid.NewGuid().ToString("N");

    /// <summary>The number of the last change; 0 while the log is empty.</summary>
    public ulong TopUsn
    {
        get
        {
            lock (_lock) return _usn;
        }
    }

    /// <summary>The id of a new run of an action, for the steps it adds.</summary>
    public ulong NextActionId() => Interlocked.Increment(ref _lastActionId);

    /// <summary>Adds a step of the run <paramref name="actionId"/>.</summary>
    public TaskStep Add(ulong actionId, string action, string message, StepStatus status = StepStatus.None)
    {
        lock (_lock)
        {
            var step = new TaskStep(++_lastStepId, actionId, action, ++_usn, status, message, DateTime.Now);
            _steps.Add(step);
            if (_steps.Count > Capacity)
                _steps.RemoveAt(0);
            return step;
        }
    }

    /// <summary>
    /// Gives the step its end and, when given, another message; false when it is no longer kept.
    /// </summary>
    public bool Update(ulong stepId, StepStatus status, string? message = null)
    {
        lock (_lock)
        {
            var index = _steps.FindIndex(step => step.Id == stepId);
            if (index < 0)
                return false;
            var step = _steps[index];
            _steps[index] = step with { Status = status, Message = message ?? step.Message, Usn = ++_usn };
            return true;
        }
    }

    /// <summary>The steps added or changed after <paramref name="fromUsn"/>, oldest first.</summary>
    public IReadOnlyList<TaskStep> ExportSteps(ulong fromUsn)
    {
        lock (_lock) return _steps.Where(step => step.Usn > fromUsn).ToList();
    }
}
