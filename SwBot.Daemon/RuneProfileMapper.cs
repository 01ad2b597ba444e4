/*
 * Converts rune profile settings between the daemon's wire records and the bot's model, checks
 * incoming profile lists and rune samples, and scores samples against profiles. Each Validate
 * returns the first problem it finds as a message, or null when there is none. ToModel, Check and
 * Breakdown dereference their input without null checks, so they rely on the matching Validate
 * having passed first. ParseFile and ToFile go through SRuneProfiles to and from the file text.
 * Check converts the list once, computes each profile's ideal points once, and then scores every
 * sample against each profile on its own, both as it is now and at maximum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SwBot.Core.Runes;
using SwBot.Daemon.Contracts;
using SwBot.Model;
using SwBot.Model.Enums;

namespace SwBot.Daemon;

/// <summary>Carries the profiles between the wire and the bot's own model, and checks them.</summary>
internal static class RuneProfileMapper
{
    /// <summary>The most profiles there can be.</summary>
    public const int MaxProfiles = 100;

    /// <summary>
    /// The name length is measured after trimming, so a name of 100 letters followed by spaces
    /// still passes.
    /// </summary>
    private const int MaxNameLength = 100;
    /// <summary>
    /// This is the upper bound, inclusive, for every substat value and innate value of a sample.
    /// </summary>
    private const int MaxStatValue = 2000;
    private const int MaxLevel = 15;

    /// <summary>The profiles, as they go to the page.</summary>
    public static RuneProfilesDto ToDto(CRuneProfileSettings settings)
    {
        return new RuneProfilesDto(
            MinimumPercent: settings.MinimumPercent,
            Profiles: settings.Profiles.Select(ToDto).ToList(),
            ShopMinimumPercent: settings.ShopMinimumPercent);
    }

    /// <summary>One profile, as it goes to the page.</summary>
    public static RuneProfileDto ToDto(CRuneProfile profile)
    {
        // The page always gets a full grid: every RuneStatKind, every RuneSet, and every pair of
        // an even slot with a main stat that slot allows. Each ratio is read from the profile, so
        // kinds the profile never set still appear.
        return new RuneProfileDto(
            Name: profile.Name ?? string.Empty,
            Substats: Enum.GetValues<RuneStatKind>()
                .Select(stat => new RuneProfileStatRatioDto(stat, profile.SubstatRatio(RuneFilterMapper.StatOf(stat))))
                .ToList(),
            SlotMainStats: CRuneProfile.EvenSlots
                .SelectMany(slot => CRuneProfile.MainStatsOfSlot(slot)
                    .Select(type => new RuneProfileSlotMainDto(
                        Slot: slot,
                        Stat: RuneFilterMapper.StatOf(type).Value,
                        Ratio: profile.MainRatio(type, slot))))
                .ToList(),
            Sets: Enum.GetValues<RuneSet>()
                .Select(set => new RuneProfileSetRatioDto(set, profile.SetRatio(SetOf(set))))
                .ToList(),
            GemSwap: profile.GemSwap);
    }

    /// <summary>
    /// This maps by member name, so each RuneSet member needs a RuneType member spelled the same;
    /// otherwise Enum.Parse throws ArgumentException.
    /// </summary>
    private static RuneType SetOf(RuneSet set) => Enum.Parse<RuneType>(set.ToString());

    /// <summary>What is wrong with the list as it came - or <c>null</c> if there is nothing.</summary>
    public static string? Validate(RuneProfilesDto? list)
    {
        // A null list and a list whose Profiles is null are both rejected here.
        if (list?.Profiles == null)
        {
            return "The list of profiles is missing.";
        }

        // NaN is tested on its own because every comparison with NaN is false, so the two range
        // checks alone would let it through.
        if (double.IsNaN(list.MinimumPercent) || list.MinimumPercent < 1 || list.MinimumPercent > 100)
        {
            return "The minimum percent has to be from 1 to 100.";
        }

        if (double.IsNaN(list.ShopMinimumPercent) || list.ShopMinimumPercent < 1 || list.ShopMinimumPercent > 100)
        {
            return "The minimum percent for the shop has to be from 1 to 100.";
        }

        // The count is checked before the profiles, so at most 100 profiles are ever validated one
        // by one.
        if (list.Profiles.Count > MaxProfiles)
        {
            return $"There can be at most {MaxProfiles} profiles.";
        }

        for (var index = 0; index < list.Profiles.Count; index++)
        {
            // The first failing profile ends validation. Its number counts from 1, so index 0 is
            // reported as "Profile 1 (name): ...", and a null name shows as nothing.
            var problem = Validate(list.Profiles[index]);
            if (problem != null)
            {
                return $"Profile {index + 1} ({list.Profiles[index]?.Name}): {problem}";
            }
        }

        // This only runs once every profile has passed, so Name is non-null here. Names are
        // trimmed and compared ignoring case, so " Speed" and "speed" count as the same name.
        var duplicate = list.Profiles
            .GroupBy(profile => profile.Name.Trim(), StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault(group => group.Count() > 1)?.Key;
        if (duplicate != null)
        {
            return $"There are two profiles named '{duplicate}': the names have to differ.";
        }

        return null;
    }

    /// <summary>
    /// The order of the checks matters: later lambdas read item.Stat or item.Set, which is only
    /// safe after null items have been rejected above them.
    /// </summary>
    private static string? Validate(RuneProfileDto? profile)
    {
        if (profile == null)
        {
            return "is empty.";
        }

        // A whitespace-only name is rejected like an empty one.
        if (string.IsNullOrWhiteSpace(profile.Name) || profile.Name.Trim().Length > MaxNameLength)
        {
            return $"the name has to be from 1 to {MaxNameLength} characters.";
        }

        if (profile.Substats == null || profile.SlotMainStats == null || profile.Sets == null)
        {
            return "the weights are missing.";
        }

        if (profile.Substats.Any(item => item == null || !Enum.IsDefined(item.Stat)))
        {
            return "a stat is not one the bot knows.";
        }

        if (profile.Sets.Any(item => item == null || !Enum.IsDefined(item.Set)))
        {
            return "a set is not one the bot knows.";
        }

        // A stat or set may be left out of the list, because ToModel only writes the entries it is
        // given, but it may not appear twice.
        if (profile.Substats.GroupBy(item => item.Stat).Any(group => group.Count() > 1)
            || profile.Sets.GroupBy(item => item.Set).Any(group => group.Count() > 1))
        {
            return "a stat or a set is in the list twice.";
        }

        if (profile.Substats.Any(item => !IsRatio(item.Ratio)) || profile.Sets.Any(item => !IsRatio(item.Ratio)))
        {
            return "the weights have to be numbers from 0 to 1.";
        }

        return Validate(profile.SlotMainStats);
    }

    private static string? Validate(IReadOnlyList<RuneProfileSlotMainDto?> slotMains)
    {
        // The || short-circuits, so MainStatsOfSlot is only asked about slots already found in
        // EvenSlots. Odd slots and out-of-range slots fail the check.
        if (slotMains.Any(item => item == null
            || !Enum.IsDefined(item.Stat)
            || !CRuneProfile.EvenSlots.Contains(item.Slot)
            || !CRuneProfile.MainStatsOfSlot(item.Slot).Contains(RuneFilterMapper.StatOf(item.Stat))))
        {
            return "a main stat is not one its slot can have.";
        }

        // Duplicates are keyed on the (Slot, Stat) pair, so the same stat may appear once in each
        // slot.
        if (slotMains.GroupBy(item => (item.Slot, item.Stat)).Any(group => group.Count() > 1))
        {
            return "a main stat of a slot is in the list twice.";
        }

        if (slotMains.Any(item => !IsRatio(item.Ratio)))
        {
            return "the weights have to be numbers from 0 to 1.";
        }

        return null;
    }

    /// <summary>
    /// Both ends are inclusive, so 0 and 1 are allowed, and NaN is rejected explicitly.
    /// </summary>
    private static bool IsRatio(double value) => !double.IsNaN(value) && value >= 0 && value <= 1;

    /// <summary>The profiles, as the game has them.</summary>
    public static CRuneProfileSettings ToModel(RuneProfilesDto list)
    {
        return new CRuneProfileSettings
        {
            MinimumPercent = list.MinimumPercent,
            ShopMinimumPercent = list.ShopMinimumPercent,
            Profiles = list.Profiles.Select(ToModel).ToList(),
        };
    }

    /// <summary>One profile, as the game has it.</summary>
    public static CRuneProfile ToModel(RuneProfileDto profile)
    {
        // The model starts from CreateDefault with the trimmed name, and then only the ratios
        // listed in the record overwrite its values.
        var model = CRuneProfile.CreateDefault(profile.Name.Trim());
        model.GemSwap = profile.GemSwap;

        foreach (var substat in profile.Substats)
        {
            model.SubstatRatios[RuneFilterMapper.StatOf(substat.Stat)] = substat.Ratio;
        }

        foreach (var set in profile.Sets)
        {
            model.SetRatios[SetOf(set.Set)] = set.Ratio;
        }

        foreach (var slotMain in profile.SlotMainStats)
        {
            // A slot with no dictionary yet gets a new one before its first main-stat ratio is
            // stored.
            if (!model.SlotMainRatios.TryGetValue(slotMain.Slot, out var ratios))
            {
                model.SlotMainRatios[slotMain.Slot] = ratios = new Dictionary<StatType, double>();
            }

            ratios[RuneFilterMapper.StatOf(slotMain.Stat)] = slotMain.Ratio;
        }

        return model;
    }

    /// <summary>The profiles a farmer starts from.</summary>
    public static RuneProfilesDto Defaults() => ToDto(SRuneProfileDefaults.CreateSettings());

    /// <summary>The profiles, the way a farmer file keeps them.</summary>
    public static RuneProfilesDto ParseFile(string? text)
    {
        CRuneProfileSettings settings;
        try
        {
            settings = SRuneProfiles.Deserialize(text);
        }
        catch (Exception exception) when (exception is not OutOfMemoryException)
        {
            // Any failure to read the text except OutOfMemoryException becomes a FormatException.
            // It keeps the first message and the inner exception.
            throw new FormatException("This is not a file of rune profiles: " + exception.Message, exception);
        }

        // Deserialized settings can have null parts. ToDto would call methods on each profile, so
        // such a file is refused before conversion.
        if (settings.Profiles == null
            || settings.Profiles.Any(profile => profile == null
                || profile.SubstatRatios == null
                || profile.SlotMainRatios == null
                || profile.SetRatios == null))
        {
            throw new FormatException("This is not a file of rune profiles.");
        }

        return ToDto(settings);
    }

    /// <summary>The profiles, the way a farmer's file keeps them.</summary>
    public static string ToFile(RuneProfilesDto list) => SRuneProfiles.Serialize(ToModel(list));

    /// <summary>What is wrong with the sample as it came - or <c>null</c> if there is nothing.</summary>
    public static string? Validate(RuneSampleDto? rune)
    {
        if (rune == null)
        {
            return "The rune is missing.";
        }

        if (!Enum.IsDefined(rune.Set) || !Enum.IsDefined(rune.Main))
        {
            return "The set or the main stat is not one the bot knows.";
        }

        if (rune.Stars < 1 || rune.Stars > 6)
        {
            return "The stars have to be from 1 to 6.";
        }

        // A slot of 0 is accepted and means the slot is not told, so the range is 0 to 6 rather
        // than 1 to 6.
        if (rune.Slot < 0 || rune.Slot > 6)
        {
            return "The slot has to be from 1 to 6 (0 if it is not told).";
        }

        if (rune.Level < 0 || rune.Level > MaxLevel)
        {
            return $"The level has to be from 0 to {MaxLevel}.";
        }

        // More than four substats, or a null list of substats, gives the same message.
        if (rune.Substats == null || rune.Substats.Count > 4)
        {
            return "A rune has at most four substats.";
        }

        // Copying into a new list lets the innate be added without changing the sample. Because
        // the innate joins the same lines, a stat that is both innate and a substat is caught as a
        // duplicate.
        var lines = rune.Substats.ToList();
        if (lines.Any(stat => stat == null))
        {
            return "A substat is empty.";
        }

        if (rune.Innate != null)
        {
            lines.Add(rune.Innate);
        }

        if (lines.Any(stat => !Enum.IsDefined(stat.Stat) || stat.Value < 0 || stat.Value > MaxStatValue))
        {
            return $"A stat has to be one the bot knows, with a value from 0 to {MaxStatValue}.";
        }

        if (lines.GroupBy(stat => stat.Stat).Any(group => group.Count() > 1))
        {
            return "A stat is on the rune twice.";
        }

        return null;
    }

    /// <summary>The rune, as the game has it.</summary>
    private static Rune ToModel(RuneSampleDto sample)
    {
        // The sample's substats keep their order. Main gets only its stat type and no value.
        var stats = sample.Substats.Select(stat => new Stat
        {
            StatType = RuneFilterMapper.StatOf(stat.Stat),
            Value = stat.Value,
        }).ToList();

        // A rune with fewer than four substats gets empty ones.
        while (stats.Count < 4)
        {
            stats.Add(new Stat { StatType = StatType.None, Value = 0 });
        }

        // A sample without an innate gets an OffStat of type None instead of null.
        return new Rune
        {
            RuneType = SetOf(sample.Set),
            Stars = sample.Stars,
            Slot = sample.Slot,
            Level = sample.Level,
            Main = new Stat { StatType = RuneFilterMapper.StatOf(sample.Main) },
            OffStat = sample.Innate == null
                ? new Stat { StatType = StatType.None }
                : new Stat { StatType = RuneFilterMapper.StatOf(sample.Innate.Stat), Value = sample.Innate.Value },
            AddStats = stats,
        };
    }

    /// <summary>What is wrong with the check as it came - or <c>null</c> if there is nothing.</summary>
    public static string? Validate(RuneProfilesCheckRequest? request)
    {
        if (request == null)
        {
            return "The request is missing.";
        }

        var problem = Validate(request.Profiles);
        if (problem != null)
        {
            return problem;
        }

        if (request.Runes == null)
        {
            return "The runes are missing.";
        }

        // This limit of 500 runes per request is separate from MaxProfiles.
        if (request.Runes.Count > 500)
        {
            return "At most 500 runes can be checked at once.";
        }

        // Runes are numbered from 1 in the message, and the first bad rune ends validation.
        for (var index = 0; index < request.Runes.Count; index++)
        {
            problem = Validate(request.Runes[index]);
            if (problem != null)
            {
                return $"The rune {index + 1}: {problem}";
            }
        }

        return null;
    }

    /// <summary>Whether the profiles would buy or sell the runes.</summary>
    public static RuneProfilesCheckDto Check(RuneProfilesDto list, IReadOnlyList<RuneSampleDto> samples)
    {
        var settings = ToModel(list);
        // The ideals array has the same order as settings.Profiles, so the index inside the Select
        // below picks the matching profile's ideal.
        var ideals = settings.Profiles.Select(SRuneProfileScore.IdealPoints).ToArray();

        var checks = samples.Select(sample =>
        {
            var rune = ToModel(sample);

            var scores = settings.Profiles.Select((profile, index) =>
            {
                // Each profile is scored alone, by passing it in a one-element collection, so each
                // row shows only that profile's points and percent.
                var score = SRuneProfileScore.Calculate(rune, [profile]);
                var maximum = SRuneProfileScore.CalculateMaximum(rune, [profile]);

                // Passes and PassesAtMax both compare against MinimumPercent; ShopMinimumPercent
                // is not used here.
                return new RuneProfileScoreDto(
                    Name: profile.Name,
                    Points: score.Points,
                    Ideal: ideals[index],
                    Percent: score.Percent,
                    Passes: score.Percent >= settings.MinimumPercent,
                    MaxPoints: maximum.Points,
                    MaxPercent: maximum.Percent,
                    PassesAtMax: maximum.Percent >= settings.MinimumPercent);
            }).ToList();

            // Good means at least one profile passes now. PowerUp is set only when none passes now
            // but some profile passes at maximum. For example, with a minimum of 60, a profile at
            // 50 now and 65 at maximum gives PowerUp, while one at 70 now gives Good.
            var passes = scores.Any(score => score.Passes);

            return new RuneCheckDto(
                Good: passes,
                PowerUp: !passes && scores.Any(score => score.PassesAtMax),
                Profiles: scores);
        }).ToList();

        return new RuneProfilesCheckDto(settings.MinimumPercent, checks);
    }

    /// <summary>What is wrong with an explanation's request - or <c>null</c> if there is nothing.</summary>
    public static string? Validate(RuneBreakdownRequest? request)
    {
        if (request == null)
        {
            return "The request is missing.";
        }

        // The ?? checks the rune only after the profiles pass, so only the first problem is
        // reported.
        var problem = Validate(request.Profiles) ?? Validate(request.Rune);
        if (problem != null)
        {
            return problem;
        }

        // Names are matched trimmed and ignoring case, so the Breakdown below is sure to find its
        // profile.
        if (!request.Profiles.Profiles.Any(profile => IsNamed(profile, request.Profile)))
        {
            return $"There is no profile named '{request.Profile}'.";
        }

        return null;
    }

    /// <summary>
    /// A null name never matches, because the trimmed profile name is never null after validation.
    /// </summary>
    private static bool IsNamed(RuneProfileDto profile, string? name)
        => string.Equals(profile.Name.Trim(), name?.Trim(), StringComparison.OrdinalIgnoreCase);

    /// <summary>The explanation, as the page shows it - how the rune scores against one profile.</summary>
    public static RuneBreakdownDto Breakdown(RuneProfilesDto list, RuneSampleDto sample, string profileName)
    {
        var settings = ToModel(list);
        // The model names were already trimmed by ToModel, so only the requested name is trimmed
        // here. First throws InvalidOperationException if nothing matches.
        var profile = settings.Profiles.First(item => string.Equals(item.Name, profileName?.Trim(), StringComparison.OrdinalIgnoreCase));
        var breakdown = SRuneProfileScore.Breakdown(ToModel(sample), profile);

        return new RuneBreakdownDto(
            Profile: breakdown.Profile,
            Ideal: breakdown.Ideal,
            Points: breakdown.Points,
            MaxPoints: breakdown.MaxPoints,
            Now: breakdown.Now.Select(ToDto).ToList(),
            Max: breakdown.Max.Select(ToDto).ToList());
    }

    private static StatPointsDto ToDto(StatLine line)
    {
        // Stats with no wire kind, such as None, throw here rather than being sent to the page.
        var stat = RuneFilterMapper.StatOf(line.Stat)
            ?? throw new InvalidOperationException($"The stat {line.Stat} has no points.");

        return new StatPointsDto(
            stat,
            line.Innate,
            line.Origin == StatOrigin.Gem ? RuneStatOrigin.NewStat : RuneStatOrigin.Rune,
            line.Value,
            line.Points,
            line.Gem == null ? null : new GemSwapDto(
                RuneFilterMapper.StatOf(line.Gem.Stat) ?? throw new InvalidOperationException($"The stat {line.Gem.Stat} has no points."),
                line.Gem.Value,
                line.Gem.Points));
    }

    /// <summary>Whether the profiles would buy or sell the rune.</summary>
    public static RuneCheckDto Check(RuneProfilesDto list, RuneSampleDto sample)
        => Check(list, [sample]).Runes[0];
}
