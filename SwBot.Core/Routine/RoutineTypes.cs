using SwBot.Core.Actions;

namespace SwBot.Core.Routine;

/// <summary>How a thing of the routine comes back: a number of times each game day, or after a wait.</summary>
public enum RoutineCadence { Daily, Interval }

public enum RoutineState { Idle, Scheduled, Due, Done, Off }

/// <summary>Why a due thing is not done.</summary>
public enum RoutineReason { NoEnergy, WasteMode }

/// <summary>The checks the bot makes on a timer between its battles.</summary>
public enum BotCheck { MagicShop, Arena }

/// <summary>A thing the bot does on its own: daily up to Goal times, or again after Interval.</summary>
public sealed record RoutineDuty(EActionType Kind, RoutineCadence Cadence, TimeSpan Interval, int? Goal);

public static class RoutineCatalog
{
    public static IReadOnlyList<RoutineDuty> Duties { get; } =
    [
        new(EActionType.Mail, RoutineCadence.Interval, TimeSpan.FromHours(4), null),
        new(EActionType.Craft, RoutineCadence.Interval, TimeSpan.FromHours(2), null),
        new(EActionType.Mission, RoutineCadence.Daily, TimeSpan.Zero, 1),
        new(EActionType.Summon, RoutineCadence.Daily, TimeSpan.Zero, 1),
        new(EActionType.HydraFriendsSummon, RoutineCadence.Daily, TimeSpan.Zero, 1),
        new(EActionType.Guild, RoutineCadence.Daily, TimeSpan.Zero, 1),
        new(EActionType.WorldBoss, RoutineCadence.Daily, TimeSpan.Zero, 1),
    ];

    /// <summary>The duty of the kind, or null when the kind is not a thing of the routine.</summary>
    public static RoutineDuty? Find(EActionType kind) => Duties.FirstOrDefault(duty => duty.Kind == kind);
}

/// <summary>The routine of a game day.</summary>
public sealed record RoutineInfo(DateTimeOffset DayStart, DateTimeOffset DayEnd, IReadOnlyList<RoutineItemInfo> Items);

public sealed record RoutineItemInfo(
    EActionType Kind, RoutineDuty Duty, RoutineStatus Status, bool IsRunning, bool IsBlocked, bool IsTurnedOn, Guid ActionId);

/// <summary>Where a thing stands: done so many of its goal, waiting until when.</summary>
public sealed record RoutineStatus(RoutineState State, RoutineReason? Reason, int Done, int? Goal, DateTime? NextAtUtc);
