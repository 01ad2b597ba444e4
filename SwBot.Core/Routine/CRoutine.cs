using SwBot.Core.Actions;
using SwBot.Core.FarmControl;
using SwBot.Core.Settings;
using SwBot.Core.Stats;

namespace SwBot.Core.Routine;

/// <summary>
/// The state of the routine of a profile (the document "routine"): each thing's switch, its count
/// of the game day or the time it was last done, and when the Magic Shop and the arena were checked.
/// </summary>
public sealed class CRoutine
{
    public const string DocumentName = "routine";

    public Dictionary<EActionType, Entry> Items { get; set; } = [];
    public DateTime? MagicShopCheckedAtUtc { get; set; }
    public DateTime? ArenaCheckedAtUtc { get; set; }

    public sealed class Entry
    {
        public bool IsTurnedOn { get; set; } = true;

        /// <summary>How many times it was done on <see cref="Day"/>.</summary>
        public int Done { get; set; }
        public DateOnly? Day { get; set; }
        public DateTime? LastAtUtc { get; set; }

        /// <summary>Made due by hand: due whatever its count or wait says.</summary>
        public bool IsDue { get; set; }

        /// <summary>Its last run failed.</summary>
        public bool Failed { get; set; }

        /// <summary>The settings it runs with.</summary>
        public CActionModel? Action { get; set; }
    }

    public static CRoutine Load(Guid profileId) => ProfileDocuments.Load<CRoutine>(profileId, DocumentName) ?? new CRoutine();

    private Entry EntryOf(EActionType kind)
    {
        if (!Items.TryGetValue(kind, out var entry)) Items[kind] = entry = new Entry();
        entry.Action ??= SActionModelFactory.Create(kind);
        return entry;
    }

    /// <summary>The settings of the thing of the routine with that action id.</summary>
    public CActionModel? FindAction(Guid actionId) =>
        RoutineCatalog.Duties.Select(duty => EntryOf(duty.Kind).Action).FirstOrDefault(action => action!.Id == actionId);

    /// <summary>False when the kind is not a thing of the routine.</summary>
    public bool SetEnabled(EActionType kind, bool on)
    {
        if (RoutineCatalog.Find(kind) is null) return false;
        EntryOf(kind).IsTurnedOn = on;
        return true;
    }

    /// <summary>The wait of a thing on a timer starts over, as if it was done just now.</summary>
    public void Restart(EActionType kind, DateTime nowUtc)
    {
        var entry = EntryOf(kind);
        entry.LastAtUtc = nowUtc;
        entry.IsDue = false;
    }

    public void MakeDue(EActionType kind) => EntryOf(kind).IsDue = true;

    /// <summary>Done: the goal of the day is reached. Not done: the count goes back to zero and it is due.</summary>
    public void MarkDone(EActionType kind, bool done, DateOnly today)
    {
        var entry = EntryOf(kind);
        entry.Day = today;
        entry.Done = done ? RoutineCatalog.Find(kind)?.Goal ?? 1 : 0;
        entry.IsDue = !done;
    }

    /// <summary>
    /// The farm did a thing of the kind (when it is one of the routine): one more for the day, its wait starts over.
    /// False, and nothing changes, when the kind is not a thing of the routine.
    /// </summary>
    public bool Record(EActionType kind, bool succeeded, DateTime nowUtc, DateOnly today)
    {
        if (RoutineCatalog.Find(kind) is null) return false;
        var entry = EntryOf(kind);
        entry.Failed = !succeeded;
        if (!succeeded) return true;
        entry.Done = (entry.Day == today ? entry.Done : 0) + 1;
        entry.Day = today;
        entry.LastAtUtc = nowUtc;
        entry.IsDue = false;
        return true;
    }

    public void ResetTimer(BotCheck check, DateTime nowUtc) => SetChecked(check, nowUtc);

    /// <summary>The check is due at once.</summary>
    public void ExpireTimer(BotCheck check) => SetChecked(check, null);

    private void SetChecked(BotCheck check, DateTime? at)
    {
        if (check == BotCheck.MagicShop) MagicShopCheckedAtUtc = at;
        else ArenaCheckedAtUtc = at;
    }

    public BotStatusInfo Status(CCheckOptions magicShop, CCheckOptions arena) => new(
        new TimerInfo(MagicShopCheckedAtUtc, magicShop.PeriodSeconds, magicShop.IsTurnOn),
        new TimerInfo(ArenaCheckedAtUtc, arena.PeriodSeconds, arena.IsTurnOn));

    /// <summary>The routine of the game day of nowUtc; running is the kind the farm runs now.</summary>
    public RoutineInfo Read(GameDayRule rule, DateTime nowUtc, EActionType? running)
    {
        var today = rule.DayOf(new DateTimeOffset(nowUtc, TimeSpan.Zero));
        var dayEnd = rule.StartOf(today.AddDays(1));
        return new RoutineInfo(rule.StartOf(today), dayEnd, RoutineCatalog.Duties.Select(duty =>
        {
            var entry = EntryOf(duty.Kind);
            var done = entry.Day == today ? entry.Done : 0;
            var status = duty.Cadence == RoutineCadence.Daily
                ? !entry.IsDue && done >= duty.Goal
                    ? new RoutineStatus(RoutineState.Done, null, done, duty.Goal, dayEnd.UtcDateTime)
                    : new RoutineStatus(RoutineState.Due, null, done, duty.Goal, nowUtc)
                : !entry.IsDue && entry.LastAtUtc + duty.Interval is { } next && next > nowUtc
                    ? new RoutineStatus(RoutineState.Scheduled, null, done, null, next)
                    : new RoutineStatus(RoutineState.Due, null, done, null, nowUtc);
            if (!entry.IsTurnedOn) status = status with { State = RoutineState.Off, NextAtUtc = null };
            return new RoutineItemInfo(duty.Kind, duty, status, running == duty.Kind, entry.Failed, entry.IsTurnedOn, entry.Action!.Id);
        }).ToList());
    }
}
