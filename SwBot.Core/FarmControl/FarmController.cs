using GarneRia.Engine.Device;
using SwBot.Core.Actions;
using SwBot.Core.Hosting;
using SwBot.Core.Rewards;
using SwBot.Model.Enums;

namespace SwBot.Core.FarmControl;

/// <summary>
/// The farm of a bot. Started, it runs on a thread of its own, pass after pass: the first due row
/// of the schedule (the due children of a compound row), else the main farm. Each action takes a
/// screenshot, reads a reward on it and counts a repeat of its row. The stop flag is checked
/// between actions; a device error ends the farm.
/// </summary>
public sealed class FarmController : IFarmController
{
    private readonly BotInstance _bot;
    private readonly object _gate = new();
    private CancellationTokenSource? _stop;
    private volatile ETaskStatus _status = ETaskStatus.NotStarted;

    public FarmController(BotInstance bot) => _bot = bot;

    public ETaskStatus Status => _status;

    public CurrentFarmInfo? CurrentFarm { get; private set; }

    public FarmInterlude Interlude { get; private set; }

    /// <summary>The row (or main farm) that runs now.</summary>
    public Guid? ActiveActionId { get; private set; }

    /// <summary>The row whose last run failed.</summary>
    public Guid? FailedActionId { get; private set; }

    public FarmToggleState GetToggleState() => _status switch
    {
        ETaskStatus.Running => FarmToggleState.Running,
        ETaskStatus.Stopping => FarmToggleState.Stopping,
        _ when !_bot.Device.IsConnected => FarmToggleState.NotReady,
        _ when !_bot.Schedule.Main.IsTurnedOn => FarmToggleState.Disabled,
        _ => FarmToggleState.Enabled,
    };

    public void Start(StartOrigin origin)
    {
        lock (_gate)
        {
            if (_status is ETaskStatus.Running or ETaskStatus.Stopping) return;
            _stop = new CancellationTokenSource();
            _bot.Session.Cancellation.Bind(_stop.Token);
            _status = ETaskStatus.Running;
            new Thread(() => Run(_stop.Token)) { IsBackground = true, Name = "Farm of " + _bot.Device.Serial }.Start();
        }
    }

    public void Stop()
    {
        lock (_gate)
        {
            if (_status == ETaskStatus.Running)
            {
                _status = ETaskStatus.Stopping;
                _stop!.Cancel();
            }
            else if (_status == ETaskStatus.NotStarted) _status = ETaskStatus.Stopped;
        }
    }

    private void Run(CancellationToken stop)
    {
        var run = _bot.Log.NextActionId();
        _bot.Log.Add(run, "Farm", "The farm is started.", StepStatus.Succeeded);
        FailedActionId = null;
        try
        {
            while (!stop.IsCancellationRequested)
                Pass();
        }
        catch (OperationCanceledException) { }
        catch (Exception error)
        {
            _bot.Log.Add(run, "Farm", "The farm is stopped: " + error.Message, StepStatus.Failed);
        }
        finally
        {
            lock (_gate)
            {
                // The session's later screenshots and runs are no longer the farm's to cancel.
                _bot.Session.Cancellation.Bind(CancellationToken.None);
                (CurrentFarm, ActiveActionId, Interlude) = (null, null, FarmInterlude.None);
                _status = ETaskStatus.Stopped;
            }
            _bot.Log.Add(run, "Farm", "The farm is stopped.", StepStatus.Succeeded);
        }
    }

    /// <summary>One pass: the first due row, or the main farm when none is due.</summary>
    private void Pass()
    {
        var schedule = _bot.Schedule;
        CActionModel? row;
        List<CActionModel> actions;
        lock (schedule)
        {
            row = schedule.FirstDue(DateTime.Now);
            if (row is null && !schedule.Main.IsTurnedOn)
                throw new InvalidOperationException("No row of the schedule is due and the main farm is off.");
            actions = row is null ? [schedule.Main]
                : row.Kind == EActionType.Compound ? row.Children.Where(child => CSchedule.IsDue(child, DateTime.Now)).ToList()
                : [row];
        }
        Interlude = row is null ? FarmInterlude.Main : FarmInterlude.None;
        foreach (var action in actions)
        {
            RunAction(action, row?.Id ?? action.Id);
            if (row is not null && action != row)
                lock (schedule) action.RepeatDone++;
        }
        if (row is null) return;
        lock (schedule)
        {
            row.RepeatDone++;
            _bot.SaveSchedule();
        }
    }

    private void RunAction(CActionModel action, Guid rowId)
    {
        var farm = CurrentFarmInfo.From(action);
        (CurrentFarm, ActiveActionId) = (farm, rowId);
        var step = _bot.Log.Add(_bot.Log.NextActionId(), action.Kind.ToDisplayName(),
            farm?.Place is { } place ? "Farming " + place + "." : "Running.");
        try
        {
            var screen = _bot.Session.DoScreenshot();
            var reading = SRewardRecognizer.Recognize(screen);
            if (reading.Found)
                _bot.Rewards.Add(new CRewardModel
                {
                    TypeOfFarm = farm?.Place as Scenario? is null ? farm?.Place as TypeOfFarm? ?? ActionSettings.FarmOf(action.Kind) : TypeOfFarm.Scenario,
                    Scenario = farm?.Place as Scenario?,
                    Drops = [Drop(reading, screen)],
                });
            _bot.Log.Update(step.Id, StepStatus.Succeeded, reading.Found ? $"Reward: {reading.Name} x{reading.Count}." : null);
            _bot.RecordRoutine(action.Kind, true);
        }
        catch (OperationCanceledException)
        {
            _bot.Log.Update(step.Id, StepStatus.Warning, "Stopped.");
            throw;
        }
        catch (Exception error)
        {
            FailedActionId = rowId;
            _bot.Log.Update(step.Id, StepStatus.Failed, error.Message);
            _bot.RecordRoutine(action.Kind, false);
            throw;
        }
        _bot.Session.ActionWait(DeviceSession.DefaultWaitMs);
    }

    /// <summary>The drop read on the screen; a rune no rune filter of the bot keeps is sold, a kept one names the filters that keep it.</summary>
    private CRewardDrop Drop(RewardRecognition reading, string screen)
    {
        var drop = new CRewardDrop { Type = reading.Type, Count = reading.Count, Rune = reading.Rune, ScreenPath = screen };
        if (reading.Rune is null) return drop;
        var filters = _bot.RuneFilters;
        var verdict = filters.Check(reading.Rune);
        drop.IsSold = !verdict.IsKept;
        drop.NameFilter = verdict.Passed.Concat(verdict.Predicted).Select(index => filters.RuneFilters[index].Name).ToList();
        return drop;
    }
}
