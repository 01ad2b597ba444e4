/*
 * Builds the day's schedule for the UI. Catalog routine items are mapped one to one, and timer
 * items for Magic Shop and Arena are appended after them. Rewards are kept only when GameDayRule
 * puts them on the same game day as now, and their counts become the done values of the two
 * timers. Core state and reason enums go through explicit switches that throw on unmapped values,
 * so a new core value needs a case here.
 */
using SwBot.Core.Actions;
using SwBot.Core.FarmControl;
using SwBot.Core.Rewards;
using SwBot.Core.Routine;
using SwBot.Core.Stats;
using SwBot.Daemon.Contracts;
using SwBot.Model.Enums;
using RoutineCadence = SwBot.Daemon.Contracts.RoutineCadence;
using RoutineReason = SwBot.Daemon.Contracts.RoutineReason;

namespace SwBot.Daemon;

/// <summary>Расписание дня из контура Routine — для вкладки «Расписание».</summary>
public static class RoutineMapper
{
    // Ключи пунктов расписания для магазина и арены.
    public const string MagicShop = "MagicShop";
    public const string Arena = "Arena";

    public static RoutineDto ToDto(
        RoutineInfo routine,
        BotStatusInfo status,
        IEnumerable<CRewardModel> rewards,
        GameDayRule rule,
        DateTime nowUtc)
    {
        // The current instant is taken at zero offset before its game day is computed.
        var today = rule.DayOf(new DateTimeOffset(nowUtc, TimeSpan.Zero));
        var collected = rewards.Where(reward => rule.DayOf(reward.DateTime) == today).ToList();

        var items = routine.Items.Select(OfCatalog).ToList();

        // Магазин и арена считают награды тем же правилом игрового дня.
        items.Add(Timed(
            MagicShop,
            FarmArt.MagicShop,
            "Magic Shop",
            status.MagicShop,
            collected.Count(reward => reward.TypeOfFarm == TypeOfFarm.SecretShop && !IsShopNotFound(reward)),
            nowUtc));

        items.Add(Timed(
            Arena,
            FarmArt.Arena,
            "Arena",
            status.Arena,
            collected.Count(reward => reward.TypeOfFarm == TypeOfFarm.PvpArena),
            nowUtc));

        return new RoutineDto(
            routine.DayStart.UtcDateTime,
            routine.DayEnd.UtcDateTime,
            items);
    }

    private static RoutineItemDto OfCatalog(RoutineItemInfo item)
    {
        var status = item.Status;
        var interval = item.Duty.Cadence == SwBot.Core.Routine.RoutineCadence.Interval;

        // Running takes precedence over blocked, and blocked over the catalog state. Blocked also
        // forces the reason to Blocked.
        var state = item.IsRunning
            ? RoutineItemState.Running
            : item.IsBlocked ? RoutineItemState.Blocked : StateOf(status.State);

        var reason = item.IsBlocked ? RoutineReason.Blocked : ReasonOf(status.Reason);

        return new RoutineItemDto(
            item.Kind.ToString(),
            CurrentFarmMapper.ArtOf(item.Kind, null),
            item.Kind.ToDisplayName(),
            interval ? RoutineCadence.Timer : RoutineCadence.Daily,
            item.IsTurnedOn,
            state,
            reason,
            status.Done,
            status.Goal,
            status.NextAtUtc,
            interval ? (int)item.Duty.Interval.TotalSeconds : null,
            // id секции — только когда она есть.
            ActionSettings.SectionsOf(item.Kind, ActionPlacement.Automation).Count > 0
                ? item.ActionId.ToString("N")
                : null);
    }

    // Приводит TimerInfo к тому же виду, что и каталожный пункт.
    private static RoutineItemDto Timed(
        string kind,
        FarmArt art,
        string title,
        TimerInfo timer,
        int done,
        DateTime nowUtc)
    {
        // Null when the timer was never checked.
        var next = timer.LastCheckedAtUtc?.AddSeconds(timer.PeriodSeconds);

        // For a timer that is on: never checked or past due gives Due, otherwise Scheduled. Last
        // check 10:00 with period 3600 gives next 11:00, so the item is Scheduled at 10:30 and Due
        // at 11:00. A timer that is off is always Off.
        var state = timer.IsTurnedOn
            ? next is null || next <= nowUtc ? RoutineItemState.Due : RoutineItemState.Scheduled
            : RoutineItemState.Off;

        // Timer items have no reason, goal or action section id.
        return new RoutineItemDto(
            kind,
            art,
            title,
            RoutineCadence.Timer,
            timer.IsTurnedOn,
            state,
            null,
            done,
            null,
            next,
            timer.PeriodSeconds,
            null);
    }

    private static RoutineItemState StateOf(RoutineState state) => state switch
    {
        RoutineState.Idle => RoutineItemState.Idle,
        RoutineState.Scheduled => RoutineItemState.Scheduled,
        RoutineState.Due => RoutineItemState.Due,
        RoutineState.Done => RoutineItemState.Done,
        RoutineState.Off => RoutineItemState.Off,
        _ => throw new ArgumentOutOfRangeException(nameof(state), state, null),
    };

    private static RoutineReason? ReasonOf(SwBot.Core.Routine.RoutineReason? reason) => reason switch
    {
        null => null,
        SwBot.Core.Routine.RoutineReason.NoEnergy => RoutineReason.NoEnergy,
        SwBot.Core.Routine.RoutineReason.WasteMode => RoutineReason.WasteMode,
        _ => throw new ArgumentOutOfRangeException(nameof(reason), reason, null),
    };

    private static bool IsShopNotFound(CRewardModel reward) =>
        reward.Drops.Any(drop => (int)drop.Type == 9001);
}
