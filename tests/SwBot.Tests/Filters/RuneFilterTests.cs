/*
 * Tests CRuneFilters.Check on one rune built by Rune(). The base filter keeps that rune, and each
 * refusal changes one property so it breaks exactly one bound. Further tests cover empty bounds,
 * disabled filters, the count of good substats, predictive reach over the remaining rolls, and
 * saving per profile. S and Rune are internal static so that other test classes can build the same
 * runes.
 */
using GarneRia.Common;
using SwBot.Core.Paths;
using SwBot.Core.Services;
using SwBot.Model;
using SwBot.Model.Enums;

namespace SwBot.Tests.Filters;

[Collection("AppPaths")]
public class RuneFilterTests
{
    internal static Stat S(StatType type, int value) => new() { StatType = type, Value = value };

    /// <summary>A 6★ +12 Violent rune of slot 2 with a SPD main, legend by its four substats.</summary>
    internal static Rune Rune(int level = 12, params Stat[] subs) => new()
    {
        RuneType = RuneType.Violent, Stars = 6, Slot = 2, Level = level, Main = S(StatType.SpeedFlat, 42),
        OffStat = S(StatType.Accuracy, 6),
        AddStats = subs.Length > 0 ? [.. subs] : [S(StatType.CriticalRate, 12), S(StatType.HpPercent, 20), S(StatType.AttackPercent, 5), S(StatType.Resistance, 4)],
    };

    /// <summary>
    /// The base filter needs 6 stars, slot 2, the sets None then Violent, an SPD main, at least
    /// Legend, and one good substat. Its stats default to CRI Rate 10 marked true, its level band
    /// is TwelveToFourteen, and it passes 50 along with the predictive flag.
    /// </summary>
    private static CRuneFilter Filter(bool predictive = false, params CStat[] stats) => new(true, "f", 6, [2], [RuneType.None, RuneType.Violent],
        [StatType.SpeedFlat], Grade.Legend, 1, stats.Length > 0 ? stats : [new(StatType.CriticalRate, 10, true)], StatType.None, StatType.None,
        EPowerUpIntervals.TwelveToFourteen, 50, false, predictive);

    /// <summary>
    /// Each entry pairs the assertion message with a change that breaks one bound. Removing a
    /// substat leaves three, which lowers the grade derived from the stats. Level 15 falls outside
    /// the 12 to 14 band, CRI Rate 9 is under 10, and all rolls at 1 bring the efficiency under the
    /// bound.
    /// </summary>
    public static TheoryData<string, Action<Rune>> Refusals => new()
    {
        { "fewer stars", rune => rune.Stars = 5 },
        { "other slot", rune => rune.Slot = 4 },
        { "other set", rune => rune.RuneType = RuneType.Swift },
        { "other main stat", rune => rune.Main.StatType = StatType.HpPercent },
        { "lower grade by its stats", rune => rune.AddStats.RemoveAt(3) },
        { "lower grade as read", rune => rune.Grade = Grade.Hero },
        { "level out of the band", rune => rune.Level = 15 },
        { "mandatory stat too low", rune => rune.AddStats[0].Value = 9 },
        { "mandatory stat missing", rune => rune.AddStats[0].StatType = StatType.CriticalDamage },
        { "efficiency too low", rune => rune.AddStats.ForEach(stat => stat.Value = 1) },
    };

    [Fact]
    public void Keeps_a_rune_that_meets_every_bound()
    {
        // Only filter 0 exists, and it passes the rune, so the rune is kept.
        var verdict = new CRuneFilters([Filter()], null).Check(Rune());
        Assert.Equal([0], verdict.Passed);
        Assert.True(verdict.IsKept);
    }

    [Theory, MemberData(nameof(Refusals))]
    public void Refuses_a_rune_past_one_bound(string why, Action<Rune> change)
    {
        var rune = Rune();
        change(rune);
        Assert.False(new CRuneFilters([Filter()], null).Check(rune).IsKept, why);
    }

    [Fact]
    public void Empty_bounds_keep_any_rune_and_disabled_filters_keep_none()
    {
        // This filter asks for one star and has no slot, main stat, grade, substat or level band
        // bounds. Its set list holds only None.
        var any = new CRuneFilter(true, "any", 1, [], [RuneType.None], [], Grade.None, 0, [], StatType.None, StatType.None,
            EPowerUpIntervals.None, 0, false, false);
        var off = Filter();
        off.IsEnabled = false;
        // A +0 rune is outside the TwelveToFourteen band and fails the disabled filter anyway. The
        // filter with no bounds passes it.
        Assert.Equal([0], new CRuneFilters([any, off], null).Check(Rune(level: 0)).Passed);
    }

    [Fact]
    public void Good_substats_count_the_innate_and_need_the_count_asked()
    {
        // The ACC 5 bound is met by the innate ACC 6, HP% 25 is missed by the rune's 20, and CRI
        // Rate 0 is met by 12. That makes two good substats, so a count of 2 keeps the rune and 3
        // refuses it.
        var filter = Filter(false, new(StatType.Accuracy, 5, false), new(StatType.HpPercent, 25, false), new(StatType.CriticalRate, 0, false));
        filter.CountGoodProperties = 2;
        Assert.True(new CRuneFilters([filter], null).Check(Rune()).IsKept);
        filter.CountGoodProperties = 3;
        Assert.False(new CRuneFilters([filter], null).Check(Rune()).IsKept);
    }

    [Fact]
    public void Predictive_filter_keeps_what_the_remaining_rolls_can_reach()
    {
        // At +3 three rolls remain: CRI Rate 5 can reach 23, and a fourth substat can still come.
        var rune = Rune(3, S(StatType.CriticalRate, 5), S(StatType.HpPercent, 6), S(StatType.AttackPercent, 5));
        // With only three substats, the grade is set to Legend as read.
        rune.Grade = Grade.Legend;
        // Reach clears the level band and the efficiency bound, so only reaching the stat values
        // decides the result.
        CRuneFilter Reach(int rate, params CStat[] more) { var f = Filter(true, [new(StatType.CriticalRate, rate, true), .. more]); f.PowerUpIntervals = EPowerUpIntervals.None; f.MinimumEfficiency = 0; return f; }
        // The four filters ask for CRI Rate 23, CRI Rate 24, CRI Rate 5 with CRI Dmg 18, and CRI
        // Rate 5 with ACC 7.
        var filters = new CRuneFilters([Reach(23), Reach(24), Reach(5, new CStat(StatType.CriticalDamage, 18, true)), Reach(5, new CStat(StatType.Accuracy, 7, true))], null);

        var verdict = filters.Check(rune);

        // No filter passes the rune as it is now.
        Assert.Empty(verdict.Passed);
        // The innate never grows, so ACC 6 can not reach 7.
        Assert.Equal([0, 2], verdict.Predicted);
        // The same CRI Rate 23 bound without prediction refuses the rune.
        Assert.False(new CRuneFilters([Filter(false, new CStat(StatType.CriticalRate, 23, true))], null).Check(rune).IsKept);
    }

    [Fact]
    public void Filters_are_kept_in_the_profile_and_the_defaults_ship_as_a_file()
    {
        AppPaths.SettingsFolder = Path.Combine(Path.GetTempPath(), "swbot-tests-" + Guid.NewGuid().ToString("N"));
        var profile = Guid.NewGuid();
        // The defaults text is parsed here so its names can be compared with what a new profile
        // loads.
        var defaults = CJsonHelper.Deserialize<CRuneFilter[]>(CRuneFilters.GetDefaultFiltersString())!;
        Assert.NotEmpty(defaults);
        // A profile with no saved file loads the defaults in the same order.
        Assert.Equal(defaults.Select(f => f.Name), CRuneFilters.Load(profile).RuneFilters.Select(f => f.Name));

        var filters = CRuneFilters.Load(profile);
        filters.RuneFilters = [Filter(true)];
        filters.Save();

        var read = Assert.Single(CRuneFilters.Load(profile).RuneFilters);
        // Stars, grade, level band and the predictive flag all survive the save and load.
        Assert.Equal((6, Grade.Legend, EPowerUpIntervals.TwelveToFourteen, true), (read.Stars, read.MinimumGrade, read.PowerUpIntervals, read.IsPredictiveFilter));
        Assert.Equal(StatType.CriticalRate, Assert.Single(read.Properties).Type);
        // Filters built with a null profile cannot be saved.
        Assert.Throws<InvalidOperationException>(() => new CRuneFilters([], null).Save());
    }
}
