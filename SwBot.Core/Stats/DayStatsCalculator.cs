using SwBot.Core.Rewards;
using SwBot.Model.Enums;

namespace SwBot.Core.Stats;

/// <summary>What the bot did in one game day, counted by its rewards.</summary>
public sealed record DayStats(
    DateOnly Date, int WorldBoss, int GuildRival, int DimensionHole, int GwShopChecks, int MagicShopChecks,
    int EventRewardsCollected, int EventRewardsExpected);

/// <summary>Counts the rewards of the last game days.</summary>
public static class DayStatsCalculator
{
    /// <summary>
    /// The last <paramref name="count"/> game days by <paramref name="rule"/>, today first. Battles of the
    /// guild are its rival battles, guild rewards with a shop screen its shop checks. Event rewards count
    /// on their day by <paramref name="eventsRule"/>; <paramref name="expected"/> tells how many a day has.
    /// </summary>
    public static IReadOnlyList<DayStats> Last(IEnumerable<CRewardModel> rewards, int count, GameDayRule rule,
        TimeProvider time, Func<DateOnly, int> expected, GameDayRule eventsRule)
    {
        var list = rewards.Where(reward => reward.TypeOfFarm != null).ToList();
        var today = rule.DayOf(time.GetUtcNow());
        return Enumerable.Range(0, count).Select(back =>
        {
            var day = today.AddDays(-back);
            var of = list.Where(reward => rule.DayOf(reward.DateTime) == day).ToList();
            int Count(Func<CRewardModel, bool> which) => of.Count(which);
            return new DayStats(day,
                Count(reward => reward.TypeOfFarm == TypeOfFarm.World_Boss),
                Count(reward => reward.TypeOfFarm == TypeOfFarm.Guild && reward.Result != null),
                Count(reward => reward.TypeOfFarm!.Value.IsDimensionHole()),
                Count(reward => reward.TypeOfFarm == TypeOfFarm.Guild && reward.Drops.Any(drop => drop.Type == RewardType.ShopScreen)),
                Count(reward => reward.TypeOfFarm is TypeOfFarm.SecretShop or TypeOfFarm.Magic_Shop),
                list.Count(reward => reward.TypeOfFarm == TypeOfFarm.Event && eventsRule.DayOf(reward.DateTime) == day),
                expected(day));
        }).ToList();
    }
}
