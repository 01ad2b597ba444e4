using SwBot.Core.Actions;
using SwBot.Core.Settings;

namespace SwBot.Core.FarmControl;

/// <summary>
/// The schedule of a profile (the document "schedule"): the rows the farm takes in order while they
/// are due, and the main farm it runs when none is.
/// </summary>
public sealed class CSchedule
{
    public const string DocumentName = "schedule";

    /// <summary>The main farm; a new profile farms the first of the main kinds.</summary>
    public CActionModel Main { get; set; } = SActionModelFactory.Create(ActionCatalog.MainActionTypes[0]);

    public List<CActionModel> Rows { get; set; } = [];

    public static CSchedule Load(Guid profileId) => ProfileDocuments.Load<CSchedule>(profileId, DocumentName) ?? new CSchedule();

    /// <summary>The action with that id (the main farm, a row or a row's child) and the list it is in (null for the main farm).</summary>
    public (CActionModel Action, List<CActionModel>? List)? Find(Guid id)
    {
        if (Main.Id == id) return (Main, null);
        foreach (var row in Rows)
        {
            if (row.Id == id) return (row, Rows);
            if (row.Children.FirstOrDefault(child => child.Id == id) is { } child) return (child, row.Children);
        }
        return null;
    }

    /// <summary>
    /// The first row that is due at the local time: turned on, inside its window and days, with
    /// repeats left; a compound row only while one of its children is due.
    /// </summary>
    public CActionModel? FirstDue(DateTime localNow) => Rows.FirstOrDefault(row => IsDue(row, localNow));

    public static bool IsDue(CActionModel row, DateTime localNow) =>
        row.IsTurnedOn && InWindow(row, localNow) && (row.RepeatCount is null || row.RepeatDone < row.RepeatCount)
        && (row.Kind != EActionType.Compound || row.Children.Any(child => IsDue(child, localNow)));

    /// <summary>On one of its days and inside its window; a window whose end is before its start goes over midnight.</summary>
    public static bool InWindow(CActionModel row, DateTime localNow)
    {
        if (!row.Days.HasFlag((ScheduleDays)(1 << (int)localNow.DayOfWeek))) return false;
        var minute = (int)localNow.TimeOfDay.TotalMinutes;
        return row.StartMinute <= row.EndMinute
            ? minute >= row.StartMinute && minute < row.EndMinute
            : minute >= row.StartMinute || minute < row.EndMinute;
    }

    /// <summary>How the schedule stands at the local time, with the action the farm runs now and the one that failed last.</summary>
    public ScheduleInfo Read(DateTime localNow, Guid? activeId, Guid? failedId)
    {
        var next = activeId is null ? FirstDue(localNow)?.Id : null;
        ScheduleRowInfo Info(CActionModel action, bool isRow) => new(
            action.Id,
            CurrentFarmInfo.From(action) ?? new CurrentFarmInfo(action.Kind, null, null, DateTime.UtcNow),
            action.Name, action.IsTurnedOn,
            TimeSpan.FromMinutes(action.StartMinute), TimeSpan.FromMinutes(action.EndMinute), action.Days,
            action.RepeatCount, action.RepeatDone,
            !isRow ? (action.Id == activeId ? ScheduleRowState.Active : ScheduleRowState.Idle) : StateOf(action),
            action.Children.Select(child => Info(child, true)).ToList());
        ScheduleRowState StateOf(CActionModel row) =>
            row.Id == activeId ? ScheduleRowState.Active
            : row.Id == failedId ? ScheduleRowState.Failed
            : !row.IsTurnedOn ? ScheduleRowState.Idle
            : row.RepeatCount is { } count && row.RepeatDone >= count ? ScheduleRowState.Done
            : row.Id == next ? ScheduleRowState.Next
            : IsDue(row, localNow) ? ScheduleRowState.Paused
            : ScheduleRowState.Waiting;
        return new ScheduleInfo(Info(Main, false), Rows.Select(row => Info(row, true)).ToList(), ActionCatalog.IsManual(Main.Kind));
    }
}

/// <summary>The schedule as the player sees it.</summary>
public sealed record ScheduleInfo(ScheduleRowInfo Main, IReadOnlyList<ScheduleRowInfo> Rows, bool IsManual);

public sealed record ScheduleRowInfo(
    Guid Id, CurrentFarmInfo Farm, string? Name, bool IsTurnedOn, TimeSpan Start, TimeSpan End, ScheduleDays Days,
    int? RepeatCount, int RepeatDone, ScheduleRowState State, IReadOnlyList<ScheduleRowInfo> Children);

/// <summary>
/// Where a row stands: off (Idle), outside its window (Waiting), the one the farm takes next,
/// running, due behind another (Paused), out of repeats (Done), or failed on its last run.
/// </summary>
public enum ScheduleRowState { Idle, Waiting, Next, Active, Paused, Done, Failed }

/// <summary>A check the bot makes on a timer.</summary>
public sealed record TimerInfo(DateTime? LastCheckedAtUtc, int PeriodSeconds, bool IsTurnedOn);

/// <summary>What the bot knows of its checks on a timer.</summary>
public sealed record BotStatusInfo(TimerInfo MagicShop, TimerInfo Arena);
