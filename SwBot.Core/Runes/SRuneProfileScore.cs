using SwBot.Model;
using SwBot.Model.Enums;

namespace SwBot.Core.Runes;

/// <summary>A rune's score in its best profile.</summary>
public sealed record RuneScore(string? Profile, double Points, double Percent);

/// <summary>How a rune scores in one profile, stat by stat, now and at its best.</summary>
public sealed record RuneBreakdown(string Profile, double Ideal, double Points, double MaxPoints,
    IEnumerable<StatLine> Now, IEnumerable<StatLine> Max);

/// <summary>
/// The points of a rune in a profile: each stat (innate and substats) brings its weight times its
/// value in top rolls (<see cref="CEfficiencyCalculator.MaxRoll"/>), and the sum is multiplied by
/// the weight of the set and, in an even slot, of the main stat. The ideal is the most a rune can
/// bring: four substats of the best weights with eight top rolls, the four extra on the best, and
/// an innate of the fifth best weight at one top roll. The maximum is the rune after its remaining
/// power-ups: a missing substat comes as the best weighted stat it can take, every other roll
/// goes to the best weighted substat, and with GemSwap the worst substat is then swapped for the
/// best gem (a legend gem's top value) when that scores more. Percent is points over the ideal.
/// </summary>
public static class SRuneProfileScore
{
    private static readonly Dictionary<StatType, int> GemValues = new()
    {
        [StatType.HpFlat] = 580, [StatType.AttackFlat] = 40, [StatType.DefenseFlat] = 40, [StatType.SpeedFlat] = 10,
        [StatType.HpPercent] = 13, [StatType.AttackPercent] = 13, [StatType.DefensePercent] = 13,
        [StatType.CriticalRate] = 9, [StatType.CriticalDamage] = 10, [StatType.Resistance] = 11, [StatType.Accuracy] = 11,
    };

    public static double IdealPoints(CRuneProfile profile)
    {
        var weights = GemValues.Keys.Select(profile.SubstatRatio).OrderDescending().ToArray();
        return weights.Take(4).Sum() + 4 * weights[0] + weights[4];
    }

    public static RuneScore Calculate(Rune rune, IEnumerable<CRuneProfile> profiles) =>
        Best(profiles, profile => Sum(rune, profile, Lines(rune, profile)));

    public static RuneScore CalculateMaximum(Rune rune, IEnumerable<CRuneProfile> profiles) =>
        Best(profiles, profile => Sum(rune, profile, MaxLines(rune, profile)));

    /// <summary>
    /// Only stats the profile weighs are shown. With GemSwap, the worst substat of the rune as it
    /// is carries the gem that would score more than it, if there is one.
    /// </summary>
    public static RuneBreakdown Breakdown(Rune rune, CRuneProfile profile)
    {
        var now = Lines(rune, profile);
        var max = MaxLines(rune, profile);
        if (GemSwap(rune, profile, now) is var (worst, gem))
            now[now.IndexOf(worst)] = worst with { Gem = gem };
        var factor = Factor(rune, profile);
        return new RuneBreakdown(profile.Name, IdealPoints(profile), Sum(rune, profile, now), Sum(rune, profile, max),
            Shown(now, profile, factor), Shown(max, profile, factor));
    }

    private static List<StatLine> Shown(List<StatLine> lines, CRuneProfile profile, double factor) =>
        [.. lines.Where(line => profile.SubstatRatio(line.Stat) > 0)
            .Select(line => line with { Points = line.Points * factor, Gem = line.Gem == null ? null : line.Gem with { Points = line.Gem.Points * factor } })];

    private static RuneScore Best(IEnumerable<CRuneProfile> profiles, Func<CRuneProfile, double> points)
    {
        RuneScore best = new(null, 0, 0);
        foreach (var profile in profiles)
        {
            var ideal = IdealPoints(profile);
            var score = points(profile);
            var percent = ideal > 0 ? score / ideal * 100 : 0;
            if (best.Profile == null || percent > best.Percent)
                best = new RuneScore(profile.Name, score, percent);
        }
        return best;
    }

    private static double Factor(Rune rune, CRuneProfile profile) =>
        profile.SetRatio(rune.RuneType) * (CRuneProfile.EvenSlots.Contains(rune.Slot) ? profile.MainRatio(rune.Main.StatType, rune.Slot) : 1);

    private static double Sum(Rune rune, CRuneProfile profile, List<StatLine> lines) => Factor(rune, profile) * lines.Sum(line => line.Points);

    private static double PointsOf(CRuneProfile profile, StatType stat, int value) =>
        profile.SubstatRatio(stat) * value / CEfficiencyCalculator.MaxRoll(stat);

    /// <summary>The rune's stats, innate first, with their points before the set and main stat weights.</summary>
    private static List<StatLine> Lines(Rune rune, CRuneProfile profile) => Priced(profile, CEfficiencyCalculator.SubStats(rune)
        .Select(stat => new StatLine(stat.StatType, stat == rune.OffStat, StatOrigin.Rune, stat.Value, 0)));

    private static List<StatLine> Priced(CRuneProfile profile, IEnumerable<StatLine> lines) =>
        lines.Select(line => line with { Points = PointsOf(profile, line.Stat, line.Value) }).ToList();

    /// <summary>The best stat the rune can still take, if any.</summary>
    private static StatType? Free(Rune rune, CRuneProfile profile, IEnumerable<StatLine> lines) =>
        GemValues.Keys.Where(stat => stat != rune.Main?.StatType && lines.All(line => line.Stat != stat))
            .OrderByDescending(profile.SubstatRatio).Cast<StatType?>().FirstOrDefault();

    /// <summary>
    /// With GemSwap, the worst substat and the gem scoring most in its place (any stat not on the
    /// rune but that one), when that gem scores more than it.
    /// </summary>
    private static (StatLine Worst, StatGem Gem)? GemSwap(Rune rune, CRuneProfile profile, List<StatLine> lines)
    {
        var worst = profile.GemSwap ? lines.Where(line => !line.Innate).MinBy(line => line.Points) : null;
        var gem = worst == null ? null : GemValues.Where(gem => gem.Key != rune.Main?.StatType && lines.All(line => line == worst || line.Stat != gem.Key))
            .Select(gem => new StatGem(gem.Key, gem.Value, PointsOf(profile, gem.Key, gem.Value))).MaxBy(gem => gem.Points);
        return gem != null && gem.Points > worst!.Points ? (worst, gem) : null;
    }

    private static List<StatLine> MaxLines(Rune rune, CRuneProfile profile)
    {
        var lines = Lines(rune, profile);
        var procs = CEfficiencyCalculator.RemainingProcs(rune);
        for (; procs > 0 && lines.Count(line => !line.Innate) < 4 && Free(rune, profile, lines) is { } stat; procs--)
            lines.Add(new StatLine(stat, false, StatOrigin.Rune, CEfficiencyCalculator.MaxRoll(stat), 0));
        var best = lines.Where(line => !line.Innate).MaxBy(line => profile.SubstatRatio(line.Stat));
        if (best != null && procs > 0)
            lines[lines.IndexOf(best)] = best with { Value = best.Value + procs * CEfficiencyCalculator.MaxRoll(best.Stat) };
        lines = Priced(profile, lines);
        if (GemSwap(rune, profile, lines) is var (worst, gem))
            lines[lines.IndexOf(worst)] = new StatLine(gem.Stat, false, StatOrigin.Gem, gem.Value, gem.Points);
        return lines;
    }
}
