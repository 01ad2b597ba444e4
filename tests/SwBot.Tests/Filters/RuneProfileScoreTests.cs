using SwBot.Core.Runes;
using SwBot.Model;
using SwBot.Model.Enums;
using static SwBot.Tests.Filters.RuneFilterTests;

namespace SwBot.Tests.Filters;

public class RuneProfileScoreTests
{
    /// <summary>Slot 1, +15, eight top rolls in four substats and a top innate: the ideal of a profile weighing all at 1.</summary>
    private static Rune Perfect() => new()
    {
        RuneType = RuneType.Swift, Stars = 6, Slot = 1, Level = 15, Main = S(StatType.AttackFlat, 160),
        OffStat = S(StatType.Accuracy, 8),
        AddStats = [S(StatType.SpeedFlat, 30), S(StatType.CriticalRate, 6), S(StatType.CriticalDamage, 7), S(StatType.HpPercent, 8)],
    };

    [Fact]
    public void A_perfect_rune_scores_the_ideal_and_weights_scale_it()
    {
        var all = CRuneProfile.CreateDefault("all");
        Assert.Equal(9, SRuneProfileScore.IdealPoints(all));
        var score = SRuneProfileScore.Calculate(Perfect(), [all]);
        Assert.Equal(("all", 9.0, 100.0), (score.Profile, score.Points, score.Percent));

        // The set weight multiplies, and so does the main stat's weight in an even slot.
        var half = CRuneProfile.CreateDefault("half");
        half.SetRatios[RuneType.Swift] = 0.5;
        var rune = Perfect();
        rune.Slot = 2;
        rune.Main = S(StatType.SpeedFlat, 42);
        half.SlotMainRatios[2][StatType.SpeedFlat] = 0.5;
        Assert.Equal(2.25, SRuneProfileScore.Calculate(rune, [half]).Points, 6);
        // The best profile by percent is told.
        Assert.Equal("all", SRuneProfileScore.Calculate(rune, [half, all]).Profile);
    }

    [Fact]
    public void The_maximum_adds_the_remaining_rolls_and_the_best_gem()
    {
        var profile = CRuneProfile.CreateDefault("p");
        profile.SubstatRatios = new() { [StatType.SpeedFlat] = 1, [StatType.CriticalRate] = 0.5, [StatType.HpPercent] = 0.25, [StatType.CriticalDamage] = 0.1 };
        // +0 with three substats of one top roll: the fourth comes as the best free stat (none weighs
        // more than CRI Dmg), and the three other rolls go to SPD.
        var rune = Perfect();
        rune.Level = 0;
        rune.OffStat = new Stat();
        rune.AddStats = [S(StatType.SpeedFlat, 6), S(StatType.CriticalRate, 6), S(StatType.HpPercent, 8)];

        Assert.Equal(1.75, SRuneProfileScore.Calculate(rune, [profile]).Points, 6);
        Assert.Equal(1.75 + 0.1 + 3, SRuneProfileScore.CalculateMaximum(rune, [profile]).Points, 6);

        // With GemSwap the worst substat gives way to the gem that scores most in its place: the
        // fourth substat comes as Accuracy, so HP% 8 (0.25) is swapped for an HP% gem of 13.
        profile.GemSwap = true;
        profile.SubstatRatios[StatType.Accuracy] = 0.5;
        var breakdown = SRuneProfileScore.Breakdown(rune, profile);
        Assert.Equal(4 + 0.5 + 0.5 + 0.25 * 13 / 8.0, breakdown.MaxPoints, 6);
        var gem = Assert.Single(breakdown.Max, line => line.Origin == StatOrigin.Gem);
        Assert.Equal((StatType.HpPercent, 13), (gem.Stat, gem.Value));
        // Now: the worst substat (HP%) carries the best gem, Accuracy 11.
        var swapped = Assert.Single(breakdown.Now, line => line.Gem != null);
        Assert.Equal((StatType.HpPercent, StatType.Accuracy), (swapped.Stat, swapped.Gem!.Stat));
        Assert.Equal(breakdown.Points, breakdown.Now.Sum(line => line.Points), 6);
    }

    [Fact]
    public void Profiles_file_round_trips_and_refuses_an_empty_text()
    {
        var settings = SRuneProfileDefaults.CreateSettings();
        var read = SRuneProfiles.Deserialize(SRuneProfiles.Serialize(settings));
        Assert.Equal(settings.Profiles.Select(p => p.Name), read.Profiles.Select(p => p.Name));
        Assert.Equal(settings.Profiles[1].SlotMainRatios[4][StatType.CriticalDamage], read.Profiles[1].MainRatio(StatType.CriticalDamage, 4));
        Assert.Equal(settings.MinimumPercent, read.MinimumPercent);
        Assert.Throws<FormatException>(() => SRuneProfiles.Deserialize(" "));
    }
}
