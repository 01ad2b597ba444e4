/*
 * Tests the daemon's mappers, which convert between DTOs, file text and model objects. Round trips
 * go through ToFile and ParseFile and are compared by their JSON serialization. Other checks cover
 * Validate messages, Defaults that are not empty, Impact counts over sample runes and grinds, rune
 * profile checks and breakdowns, and RTA page mapping. The Rune and S builders come from
 * RuneFilterTests through a static import.
 */
using System.Text.Json;
using SwBot.Core.Actions.Models;
using SwBot.Core.Runes;
using SwBot.Daemon;
using SwBot.Daemon.Contracts;
using SwBot.Model;
using SwBot.Model.Enums;
using static SwBot.Tests.Filters.RuneFilterTests;

namespace SwBot.Tests.Filters;

/// <summary>The filter and profile files through the daemon's mappers, and the rules the mappers hand to the model.</summary>
public class FilterFileTests
{
    /// <summary>
    /// Comparing serialized text checks every nested list by its contents.
    /// </summary>
    private static string Json<T>(T value) => JsonSerializer.Serialize(value);

    /// <summary>
    /// The base DTO is an enabled "Speed" filter for slots 2 and 4, with two sets, two main stats,
    /// a good count of 1, two substat entries, two level bands, the number 60 and two true flags.
    /// </summary>
    private static RuneFilterDto RuneFilter(RuneGrade grade = RuneGrade.Legend, int stars = 6) => new(true, "Speed", stars, [2, 4],
        [RuneSet.Swift, RuneSet.Violent], [RuneStatKind.HpPercent, RuneStatKind.Spd], grade, 1,
        [new(RuneStatKind.Spd, 10, true), new(RuneStatKind.CritRate, 5, false)], [LevelBand.TwelveToFourteen, LevelBand.FifteenToTwenty], 60, true, true);

    [Fact]
    public void Rune_filters_round_trip_through_their_file()
    {
        // The second filter clears its sets and level bands, so the round trip also covers empty
        // lists and the Any grade.
        RuneFiltersDto list = new([RuneFilter(), RuneFilter(RuneGrade.Any, 5) with { Sets = [], Levels = [] }]);
        // Validate returns null for a valid list.
        Assert.Null(RuneFilterMapper.Validate(list));

        var back = RuneFilterMapper.ParseFile(RuneFilterMapper.ToFile(list));

        // A Legend minimum stays Legend, and Any stays Any.
        Assert.Equal(Json(list), Json(back));
        Assert.NotEmpty(RuneFilterMapper.Defaults().Filters);
        // Seven stars is refused with a message that mentions "stars".
        Assert.Contains("stars", RuneFilterMapper.Validate(new([RuneFilter(stars: 7)])));
        // A file whose filter lacks a list is not a file of filters: 400, not a crash.
        Assert.Throws<FormatException>(() => RuneFilterMapper.ParseFile("[{\"Name\":\"x\",\"Slots\":null}]"));
    }

    [Fact]
    public void Rune_filter_impact_counts_kept_predicted_and_only_this()
    {
        // Filter 0 is for slot 2 with no level bands and is not predictive. Filter 1 is the same
        // but keeps the builder's Predictive flag. Filter 2 clears every bound apart from the
        // builder's 6 stars.
        var filters = RuneFilterMapper.ToModel(new RuneFiltersDto([RuneFilter() with { Slots = [2], Levels = [], Predictive = false }, RuneFilter() with { Slots = [2], Levels = [] },
            RuneFilter() with { Slots = [], Sets = [], MainStats = [], SubStats = [], GoodSubStats = 0, Levels = [], MinEfficiency = 0, MinGrade = RuneGrade.Any, Predictive = false }]));
        var good = Rune(12, S(StatType.SpeedFlat, 18), S(StatType.CriticalRate, 9), S(StatType.HpPercent, 5), S(StatType.AttackPercent, 5));
        // The growing rune is at +3 with SPD 5 and is marked Legend as read.
        var growing = Rune(3, S(StatType.SpeedFlat, 5), S(StatType.CriticalRate, 9), S(StatType.HpPercent, 5), S(StatType.AttackPercent, 5));
        growing.Grade = Grade.Legend;
        // The poor rune has one HP flat substat and 4 stars, so it fails even the unbounded third
        // filter.
        var poor = Rune(12, S(StatType.HpFlat, 100));
        poor.Stars = 4;

        var impact = RuneFilterMapper.Impact(filters, [good, growing, poor]);

        // The good and growing runes are kept. The poor rune is the only one sold.
        Assert.Equal((3, 2, 1), (impact.Runes, impact.Kept, impact.Sold));
        // The good rune passes all three filters. The growing rune passes only filter 2 and is
        // predicted by filter 1. So filter 2 counts two runes, filter 1 counts one predicted, and
        // no rune rests on a single filter.
        Assert.Equal(Json(new RuneFilterImpactDto[] { new(1, 0, 0), new(1, 1, 0), new(2, 0, 0) }), Json(impact.Filters));
    }

    [Fact]
    public void Artifact_and_grind_filters_round_trip_through_their_files()
    {
        ArtifactFiltersDto artifacts = new([new(true, "A", [ArtifactKind.Support, ArtifactKind.Fire], [ArtifactMainStat.Atk, ArtifactMainStat.Def, ArtifactMainStat.Spd],
            ArtifactGrade.ThreeToFour, 2, [ArtifactEffect.CritDmg, ArtifactEffect.LifeDrain])]);
        Assert.Equal(Json(artifacts), Json(ArtifactFilterMapper.ParseFile(ArtifactFilterMapper.ToFile(artifacts))));

        // Every RuneStatKind is listed, but only Spd and Atk get a grade. The round trip therefore
        // also carries the null grades.
        GrindFiltersDto grinds = new([new(true, "G", [RuneSet.Will], [.. Enum.GetValues<RuneStatKind>()
            .Select(stat => new GrindStatGradeDto(stat, stat == RuneStatKind.Spd ? GrindGrade.Ancient : stat == RuneStatKind.Atk ? GrindGrade.Magic : null))], false)]);
        Assert.Equal(Json(grinds), Json(GrindFilterMapper.ParseFile(GrindFilterMapper.ToFile(grinds))));
        Assert.NotEmpty(ArtifactFilterMapper.Defaults().Filters);
        Assert.NotEmpty(GrindFilterMapper.Defaults().Filters);

        // Both grinds are Will SPD. The Ancient one meets the Ancient minimum, and the Legend one
        // is not kept.
        var kept = GrindFilterMapper.Impact(GrindFilterMapper.ToModel(grinds), [
            new Grind { Type = RuneType.Will, Stat = S(StatType.SpeedFlat, 5), Grade = Grade.Ancient },
            new Grind { Type = RuneType.Will, Stat = S(StatType.SpeedFlat, 5), Grade = Grade.Legend }]);
        Assert.Equal((2, 1, 1), (kept.Grinds, kept.Kept, kept.NotKept));
    }

    [Fact]
    public void Rune_profiles_round_trip_and_check_runes_now_and_at_their_best()
    {
        var profiles = RuneProfileMapper.Defaults();
        Assert.Equal(Json(profiles), Json(RuneProfileMapper.ParseFile(RuneProfileMapper.ToFile(profiles))));
        // A null entry in the profile list becomes a FormatException, not a crash.
        Assert.Throws<FormatException>(() => RuneProfileMapper.ParseFile("{\"Profiles\":[null]}"));

        RuneSampleStatDto Sub(RuneStatKind stat, int value) => new(stat, value);
        RuneSampleDto[] runes =
        [
            new(RuneSet.Swift, RuneStatKind.Atk, 15, Sub(RuneStatKind.Accuracy, 8), [Sub(RuneStatKind.Spd, 30), Sub(RuneStatKind.CritRate, 6), Sub(RuneStatKind.CritDmg, 7), Sub(RuneStatKind.HpPercent, 8)], 6, 1),
            new(RuneSet.Swift, RuneStatKind.Atk, 0, null, [Sub(RuneStatKind.Spd, 6), Sub(RuneStatKind.CritRate, 6), Sub(RuneStatKind.HpPercent, 8)], 6, 1),
            new(RuneSet.Swift, RuneStatKind.Atk, 15, null, [Sub(RuneStatKind.Hp, 100)], 6, 1),
        ];
        // The check uses the default profiles with MinimumPercent raised to 70.
        RuneProfilesCheckRequest request = new(profiles with { MinimumPercent = 70 }, runes);
        Assert.Null(RuneProfileMapper.Validate(request));

        var check = RuneProfileMapper.Check(request.Profiles, runes);

        // The first rune is good now. The second is not good yet but can get there with its
        // remaining rolls. The third is neither.
        Assert.Equal([(true, false), (false, true), (false, false)], check.Runes.Select(rune => (rune.Good, rune.PowerUp)));
        // The first rune scores 100 percent in its best profile, compared to six decimal places.
        Assert.Equal(100, check.Runes[0].Profiles.Max(profile => profile.Percent), 6);
        // The profile name is found despite the different case and the surrounding spaces, and it
        // is reported as "Speed".
        var breakdown = RuneProfileMapper.Breakdown(profiles, runes[1], " speed ");
        Assert.Equal("Speed", breakdown.Profile);
        // The +0 rune still has rolls to come, so its maximum is above its current points.
        Assert.True(breakdown.MaxPoints > breakdown.Points);
        Assert.Contains(breakdown.Now, line => line.Stat == RuneStatKind.Spd && line.Origin == RuneStatOrigin.Rune);
    }

    [Fact]
    public void Rta_page_marks_the_snapshot_tiles_picked_first_and_modes_are_names()
    {
        RtaMonsterTile a = new("a", [1]), b = new("b", [2]);
        // The snapshot holds a and b, and b is both the first pick and the leader.
        var dto = RtaMonstersMapper.ToDto(ERtaMode.SpecialLeague, new([a, b], [b], [b], new DateTime(2026, 5, 1)));
        // A tile that is not in the priority list gets null, and b gets its position 0.
        Assert.Equal([null, 0], dto.Snapshot.Select(tile => tile.PriorityIndex));
        // The mode is written as its enum name. For SpecialLeague the page allows up to 10 picks
        // and 5 leaders.
        Assert.Equal(("SpecialLeague", 10, 5), (dto.Mode, dto.MaxPriority, dto.MaxLeaders));
        // Mode names are parsed without regard to case. Numeric text is refused and returns null.
        Assert.Equal(ERtaMode.RankingBattle, RtaMonstersMapper.ParseMode("rankingbattle"));
        Assert.Null(RtaMonstersMapper.ParseMode("1"));
    }
}
