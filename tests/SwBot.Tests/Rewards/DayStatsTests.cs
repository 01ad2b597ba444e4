/*
 * Checks the day statistics and activity calculations against fixed instants. A stub clock pins
 * "now", and GameDayRule decides where each game day begins. The At helper builds rewards that are
 * grouped into per-day rows. DayStatsCalculator.Last returns the last N game days, newest first.
 * ActivityCalculator.Days turns reward times into per-day reward counts and minutes of work.
 */
using SwBot.Core.Rewards;
using SwBot.Core.Settings;
using SwBot.Core.Stats;
using SwBot.Model.Enums;

namespace SwBot.Tests.Rewards;

public sealed class DayStatsTests
{
    /// <summary>
    /// Returns a fixed UTC instant, so the last N days are counted back from a known moment instead
    /// of the real clock.
    /// </summary>
    private sealed class Clock(DateTimeOffset now) : TimeProvider
    {
        public override DateTimeOffset GetUtcNow() => now;
    }

    /// <summary>
    /// Built from settings in server-time mode; the first test asserts that under this rule a
    /// date's day starts at 00:00 UTC.
    /// </summary>
    private static readonly GameDayRule Server = GameDayRule.From(new CMainSettings { GameDayMode = GameDayMode.ServerTime });
    private static readonly DateTime Today = new(2026, 3, 10, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// One reward with one drop of count 1, by default a won battle that dropped mana, so each call
    /// names only what the test varies.
    /// </summary>
    private static CRewardModel At(DateTime time, TypeOfFarm place, BattleResult? result = BattleResult.Win, RewardType drop = RewardType.Mana) =>
        new() { DateTime = time, TypeOfFarm = place, Result = result, Drops = [new CRewardDrop { Type = drop, Count = 1 }] };

    [Fact]
    public void A_reward_just_before_the_days_start_counts_on_the_day_before()
    {
        // Guards the premise the offsets below rely on: the game day of 10 March starts exactly at
        // midnight UTC.
        Assert.Equal(Today, Server.StartOf(DateOnly.FromDateTime(Today)).UtcDateTime);
        var rewards = new[] { At(Today.AddSeconds(-1), TypeOfFarm.World_Boss), At(Today, TypeOfFarm.World_Boss), At(Today.AddSeconds(1), TypeOfFarm.World_Boss) };

        var stats = DayStatsCalculator.Last(rewards, 3, Server, new Clock(Today.AddHours(5)), _ => 0, GameDayRule.Events);

        Assert.Equal([new DateOnly(2026, 3, 10), new DateOnly(2026, 3, 9), new DateOnly(2026, 3, 8)], stats.Select(day => day.Date));
        // 23:59:59 falls on the 9th, while 00:00:00 and 00:00:01 both fall on the 10th, giving 2
        // and 1; the 8th has none but still gets a row.
        Assert.Equal([2, 1, 0], stats.Select(day => day.WorldBoss));
    }

    [Fact]
    public void Each_kind_of_reward_counts_in_its_column()
    {
        var noon = Today.AddHours(12);
        var rewards = new[]
        {
            At(noon, TypeOfFarm.Guild), At(noon, TypeOfFarm.Guild, null, RewardType.ShopScreen),
            At(noon, TypeOfFarm.Predator), At(noon, TypeOfFarm.HallOfAscensionItems), At(noon, TypeOfFarm.Giant),
            At(noon, TypeOfFarm.SecretShop, null, RewardType.ShopScreen), At(noon, TypeOfFarm.Event, null),
            new CRewardModel { DateTime = noon, Result = BattleResult.Win },
        };

        // The fifth argument maps each date to a value, here its day of the month, and the
        // expected record's last field, 10, is what it returns.
        var day = DayStatsCalculator.Last(rewards, 1, Server, new Clock(noon), date => date.Day, GameDayRule.Events).Single();

        // One row for the single requested day; the reward with no place and no drops and those
        // with a null result or a shop-screen drop are all given, so the counts fix how each is
        // placed.
        Assert.Equal(new DayStats(new DateOnly(2026, 3, 10), 0, 1, 2, 1, 1, 1, 10), day);
    }

    [Fact]
    public void Work_is_the_time_between_rewards_without_the_breaks()
    {
        // Rewards at 10:00, 10:05, 10:12, 11:00 and 11:03 on the 10th, then 23:57 on the 9th and
        // 00:02 on the 10th appended after them, so input order is not chronological.
        var times = new[] { 0, 5, 12, 60, 63 }.Select(minute => Today.AddHours(10).AddMinutes(minute))
            .Append(Today.AddMinutes(-3)).Append(Today.AddMinutes(2));

        // On the 10th the gaps 5, 5, 7 and 3 minutes count, giving 20, while the 48-minute gap
        // from 10:12 to 11:00 and the gap from 00:02 to 10:00 are left out as breaks.
        var days = ActivityCalculator.Days(times, GameDayRule.Events);

        // 23:57 then 00:02 the next day: the 5 minutes count on the later day.
        Assert.Equal([new ActivityDay(new DateOnly(2026, 3, 9), 1, 0), new ActivityDay(new DateOnly(2026, 3, 10), 6, 5 + 5 + 7 + 3)], days);
    }
}
