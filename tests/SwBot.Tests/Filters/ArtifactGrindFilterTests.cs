/*
 * Tests artifact and grind filters and how they are saved in a profile. The artifact test builds a
 * list of filters and checks which indexes pass as one property of the artifact changes. The grind
 * test changes the set, stat and grade of a grind against one filter. The last test points the
 * static AppPaths.SettingsFolder at a fresh temp folder, loads the defaults for a new profile,
 * then saves replacements and reads them back. Joining the "AppPaths" xUnit collection stops these
 * tests from running in parallel with other classes that change that static folder.
 */
using SwBot.Core.Paths;
using SwBot.Core.Runes;
using SwBot.Core.Services;
using SwBot.Model;
using SwBot.Model.Enums;

namespace SwBot.Tests.Filters;

[Collection("AppPaths")]
public class ArtifactGrindFilterTests
{
    /// <summary>
    /// By default the artifact is Fire with an HP% main at Hero grade. Two of its three effects,
    /// CritDmg and LifeDrain, are in the good list of Filter(), and Recovery is not, so it holds
    /// exactly two good effects.
    /// </summary>
    private static CArtifact Artifact(EArtifactType type = EArtifactType.Fire, StatType main = StatType.HpPercent, Grade grade = Grade.Hero) => new()
    {
        Type = type, Main = new Stat { StatType = main }, Grade = grade,
        Properties = [EArtifactProperty.CritDmg, EArtifactProperty.LifeDrain, EArtifactProperty.Recovery],
    };

    /// <summary>
    /// The filter is enabled. It accepts the Fire or Attack flags and an HP% or flat SPD main, and
    /// takes a minimum grade, a required count of good effects and a list of three good effects.
    /// </summary>
    private static CArtifactFilter Filter(Grade minimum = Grade.Grade3ToGrade4, int good = 2) => new(true, "f",
        EArtifactType.Fire | EArtifactType.Attack, [new Stat { StatType = StatType.HpPercent }, new Stat { StatType = StatType.SpeedFlat }],
        minimum, good, [EArtifactProperty.CritDmg, EArtifactProperty.LifeDrain, EArtifactProperty.BombDamage]);

    [Fact]
    public void Artifact_filters_pass_on_kind_main_stat_grade_and_good_effects()
    {
        // A second copy of the default filter, disabled, checks that a disabled filter never
        // passes even when its bounds match.
        CArtifactFilter off = Filter();
        off.IsEnabled = false;
        // Indexes: 0 is the default filter, 1 is disabled, 2 asks for three good effects, 3 has
        // the Grade4ToGrade5 minimum, 4 is Discard, and 5 has no bounds.
        var filters = new CArtifactFilters([Filter(), off, Filter(good: 3), Filter(Grade.Grade4ToGrade5), Filter(Grade.Discard),
            new(true, "any", EArtifactType.None, [], Grade.None, 0, [])], null);

        // The Hero artifact passes 0, 3 and 5. Index 2 fails because only two effects are good,
        // and Discard at index 4 admits none of the grades tried here.
        Assert.Equal([0, 3, 5], filters.PassedIndexes(Artifact()));
        // Water is not among the Fire | Attack flags, so only index 5 passes, since its
        // EArtifactType.None accepts any kind.
        Assert.Equal([5], filters.PassedIndexes(Artifact(type: EArtifactType.Water)));
        Assert.Equal([5], filters.PassedIndexes(Artifact(main: StatType.AttackPercent)));
        Assert.Equal([0, 5], filters.PassedIndexes(Artifact(grade: Grade.Rare)));
        Assert.Equal([5], filters.PassedIndexes(Artifact(grade: Grade.Magic)));
    }

    [Fact]
    public void Grind_filters_keep_a_listed_set_with_the_stat_at_its_grade()
    {
        // The set list starts with None and adds Violent and Swift. SPD needs at least Hero, and
        // HP% is listed with Grade.None.
        var filter = new CGrindFilter(true, "g", false, [RuneType.None, RuneType.Violent, RuneType.Swift],
            [new(StatType.SpeedFlat, Grade.Hero), new(StatType.HpPercent, Grade.None)]);
        // Every grind that has a stat gets the value 4. Passing null builds a grind with no stat.
        Grind Of(RuneType set, StatType? stat, Grade grade) => new() { Type = set, Stat = stat is { } s ? new Stat { StatType = s, Value = 4 } : null, Grade = grade };

        Assert.True(filter.IsGoodGrind(Of(RuneType.Swift, StatType.SpeedFlat, Grade.Hero)));
        // Ancient passes a Hero minimum, and Rare on the next line does not.
        Assert.True(filter.IsGoodGrind(Of(RuneType.Violent, StatType.SpeedFlat, Grade.Ancient)));
        Assert.False(filter.IsGoodGrind(Of(RuneType.Swift, StatType.SpeedFlat, Grade.Rare)));
        Assert.False(filter.IsGoodGrind(Of(RuneType.Energy, StatType.SpeedFlat, Grade.Legend)));
        // HP% is listed with Grade.None and is refused even at Legend, so that entry keeps
        // nothing.
        Assert.False(filter.IsGoodGrind(Of(RuneType.Swift, StatType.HpPercent, Grade.Legend)));
        // CRI Rate is missing from StatGrades, and the next line's grind has no stat at all. Both
        // are refused.
        Assert.False(filter.IsGoodGrind(Of(RuneType.Swift, StatType.CriticalRate, Grade.Legend)));
        Assert.False(filter.IsGoodGrind(Of(RuneType.Swift, null, Grade.Legend)));
        // Only the leading None: any set.
        filter.RuneType = [RuneType.None];
        Assert.True(filter.IsGoodGrind(Of(RuneType.Energy, StatType.SpeedFlat, Grade.Legend)));
        // With the filter disabled, the same grind fails.
        filter.IsEnabled = false;
        Assert.False(filter.IsGoodGrind(Of(RuneType.Energy, StatType.SpeedFlat, Grade.Legend)));
    }

    [Fact]
    public void Artifact_and_grind_filters_start_from_the_defaults_and_are_kept_in_the_profile()
    {
        // A new folder for each run means Load finds no saved file and Save never writes to real
        // settings.
        AppPaths.SettingsFolder = Path.Combine(Path.GetTempPath(), "swbot-tests-" + Guid.NewGuid().ToString("N"));
        var profile = Guid.NewGuid();
        var artifacts = CArtifactFilters.Load(profile);
        var grinds = CGrindFilters.Load(profile);
        // A profile with no saved file comes back with the same number of filters as the defaults.
        Assert.Equal(CArtifactFilters.GetDefaultFilters().Length, artifacts.ArtifactFilters.Length);
        Assert.Equal(CGrindFilters.GetDefaultFilters().Length, grinds.GrindFilters.Length);

        artifacts.ArtifactFilters = [Filter(Grade.Grade2ToGrade3)];
        artifacts.Save();
        grinds.GrindFilters = [new(true, "g", true, [RuneType.None, RuneType.Will], [new(StatType.Accuracy, Grade.Rare)])];
        grinds.Save();

        // Load reads the saved file again, so these asserts check what was written to disk.
        var artifact = Assert.Single(CArtifactFilters.Load(profile).ArtifactFilters);
        Assert.Equal((EArtifactType.Fire | EArtifactType.Attack, Grade.Grade2ToGrade3), (artifact.Types, artifact.MinimumGrade));
        // The main stat list keeps its order, HP% then SPD.
        Assert.Equal([StatType.HpPercent, StatType.SpeedFlat], artifact.MainProperties.Select(stat => stat.StatType));
        var grind = Assert.Single(CGrindFilters.Load(profile).GrindFilters);
        Assert.Equal([RuneType.None, RuneType.Will], grind.RuneType);
        Assert.Equal((StatType.Accuracy, Grade.Rare), (grind.StatGrades[0].Stat, grind.StatGrades[0].MinGrade));
    }
}
