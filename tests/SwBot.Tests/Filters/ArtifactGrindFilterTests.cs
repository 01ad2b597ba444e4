using SwBot.Core.Runes;
using SwBot.Core.Services;
using SwBot.Model;
using SwBot.Model.Enums;

namespace SwBot.Tests.Filters;

public class ArtifactGrindFilterTests
{
    private static CArtifact Artifact(EArtifactType type = EArtifactType.Fire, StatType main = StatType.HpPercent, Grade grade = Grade.Hero) => new()
    {
        Type = type, Main = new Stat { StatType = main }, Grade = grade,
        Properties = [EArtifactProperty.CritDmg, EArtifactProperty.LifeDrain, EArtifactProperty.Recovery],
    };

    private static CArtifactFilter Filter(Grade minimum = Grade.Grade3ToGrade4, int good = 2) => new(true, "f",
        EArtifactType.Fire | EArtifactType.Attack, [new Stat { StatType = StatType.HpPercent }, new Stat { StatType = StatType.SpeedFlat }],
        minimum, good, [EArtifactProperty.CritDmg, EArtifactProperty.LifeDrain, EArtifactProperty.BombDamage]);

    [Fact]
    public void Artifact_filters_pass_on_kind_main_stat_grade_and_good_effects()
    {
        CArtifactFilter off = Filter();
        off.IsEnabled = false;
        var filters = new CArtifactFilters([Filter(), off, Filter(good: 3), Filter(Grade.Grade4ToGrade5), Filter(Grade.Discard),
            new(true, "any", EArtifactType.None, [], Grade.None, 0, [])], null);

        Assert.Equal([0, 3, 5], filters.PassedIndexes(Artifact()));
        Assert.Equal([5], filters.PassedIndexes(Artifact(type: EArtifactType.Water)));
        Assert.Equal([5], filters.PassedIndexes(Artifact(main: StatType.AttackPercent)));
        Assert.Equal([0, 5], filters.PassedIndexes(Artifact(grade: Grade.Rare)));
        Assert.Equal([5], filters.PassedIndexes(Artifact(grade: Grade.Magic)));
    }

    [Fact]
    public void Grind_filters_keep_a_listed_set_with_the_stat_at_its_grade()
    {
        var filter = new CGrindFilter(true, "g", false, [RuneType.None, RuneType.Violent, RuneType.Swift],
            [new(StatType.SpeedFlat, Grade.Hero), new(StatType.HpPercent, Grade.None)]);
        Grind Of(RuneType set, StatType? stat, Grade grade) => new() { Type = set, Stat = stat is { } s ? new Stat { StatType = s, Value = 4 } : null, Grade = grade };

        Assert.True(filter.IsGoodGrind(Of(RuneType.Swift, StatType.SpeedFlat, Grade.Hero)));
        Assert.True(filter.IsGoodGrind(Of(RuneType.Violent, StatType.SpeedFlat, Grade.Ancient)));
        Assert.False(filter.IsGoodGrind(Of(RuneType.Swift, StatType.SpeedFlat, Grade.Rare)));
        Assert.False(filter.IsGoodGrind(Of(RuneType.Energy, StatType.SpeedFlat, Grade.Legend)));
        Assert.False(filter.IsGoodGrind(Of(RuneType.Swift, StatType.HpPercent, Grade.Legend)));
        Assert.False(filter.IsGoodGrind(Of(RuneType.Swift, StatType.CriticalRate, Grade.Legend)));
        Assert.False(filter.IsGoodGrind(Of(RuneType.Swift, null, Grade.Legend)));
        // Only the leading None: any set.
        filter.RuneType = [RuneType.None];
        Assert.True(filter.IsGoodGrind(Of(RuneType.Energy, StatType.SpeedFlat, Grade.Legend)));
        filter.IsEnabled = false;
        Assert.False(filter.IsGoodGrind(Of(RuneType.Energy, StatType.SpeedFlat, Grade.Legend)));
    }
}
