using SwBot.Model;
using SwBot.Model.Enums;

namespace SwBot.Core.Runes;

/// <summary>
/// A rune's efficiency in percent: the main stat counts 1, every substat and the innate stat
/// count their value over five top rolls of a 6★ rune, and the sum is over 2.8, what a 6★ rune
/// with every roll at the top reaches (1 + an innate of one roll + eight rolls of substats).
/// </summary>
public static class CEfficiencyCalculator
{
    /// <summary>The power-up levels that add a substat or a roll to one.</summary>
    private static readonly int[] ProcLevels = [3, 6, 9, 12];

    private static readonly Dictionary<StatType, int> MaxRolls = new()
    {
        [StatType.HpFlat] = 375, [StatType.AttackFlat] = 20, [StatType.DefenseFlat] = 20, [StatType.SpeedFlat] = 6,
        [StatType.HpPercent] = 8, [StatType.AttackPercent] = 8, [StatType.DefensePercent] = 8,
        [StatType.CriticalRate] = 6, [StatType.CriticalDamage] = 7, [StatType.Resistance] = 8, [StatType.Accuracy] = 8,
    };

    /// <summary>The top roll of the stat on a 6★ rune; 0 for None.</summary>
    public static int MaxRoll(StatType stat) => MaxRolls.GetValueOrDefault(stat);

    /// <summary>The power-ups still to come that add a substat or a roll.</summary>
    public static int RemainingProcs(Rune rune) => ProcLevels.Count(level => level > rune.Level);

    /// <summary>The innate stat and the substats that are there.</summary>
    public static IEnumerable<Stat> SubStats(Rune rune) =>
        new[] { rune.OffStat }.Concat(rune.AddStats ?? []).Where(stat => stat != null && MaxRoll(stat.StatType) > 0);

    public static double Calculate(Rune rune) =>
        (1 + SubStats(rune).Sum(stat => stat.Value / (5.0 * MaxRoll(stat.StatType)))) / 2.8 * 100;

    /// <summary>The efficiency once every remaining power-up has added a top roll.</summary>
    public static double CalculateMaximum(Rune rune) => Calculate(rune) + RemainingProcs(rune) * 0.2 / 2.8 * 100;
}
