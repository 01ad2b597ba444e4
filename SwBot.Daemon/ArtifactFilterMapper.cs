using GarneRia.Common;
using SwBot.Core.Services;
using SwBot.Daemon.Contracts;
using SwBot.Model;
using SwBot.Model.Enums;

namespace SwBot.Daemon;

/// Shapes the profile's artifact filters for the wire, validates and saves edits back to it,
/// and reads and writes the JSON file they come in and go out of. The filters live in the
/// profile now (CArtifactFilters.Load/Save own the translation between settings groups and
/// CArtifactFilter entries), not in a file in the account folder; the JSON file stays as a
/// portable form for sharing filters between accounts.
internal static class ArtifactFilterMapper
{
    /// How many filters a list may hold. None of the presets comes near this, and the
    /// engine never holds more than one list at a time, so a short list is not something
    /// it loses: it is the client that decides which filters those are.
    public const int MaxFilters = 500;

    private const int MaxNameLength = 100;

    /// The most good effects a filter may ask for.
    private const int MaxGoodEffects = 4;

    public static ArtifactFiltersDto ToDto(IEnumerable<CArtifactFilter> filters) =>
        new(filters.Select(ToDto).ToList());

    /// <summary>
    /// Only HP%, ATK% and SPD main stats reach the client; other main stats and repeats are
    /// dropped, and main stats and effects come back sorted.
    /// </summary>
    public static ArtifactFilterDto ToDto(CArtifactFilter filter) => new(
        Enabled: filter.IsEnabled,
        Name: filter.Name ?? string.Empty,
        Kinds: Enum.GetValues<ArtifactKind>().Where(kind => filter.Types.HasFlag(TypeOf(kind))).ToList(),
        MainStats: filter.MainProperties.Select(stat => MainStatOf(stat.StatType)).OfType<ArtifactMainStat>()
            .Distinct().OrderBy(stat => stat).ToList(),
        MinGrade: GradeOf(filter.MinimumGrade),
        GoodEffects: filter.CountGoodProperties,
        Effects: filter.Properties.Select(EffectOf).OfType<ArtifactEffect>().Distinct()
            .OrderBy(effect => effect).ToList());

    // The bot knows one kind of artifact per enum, with the same name
    private static EArtifactType TypeOf(ArtifactKind kind) => Enum.Parse<EArtifactType>(kind.ToString());

    private static ArtifactMainStat? MainStatOf(StatType type) => type switch
    {
        StatType.HpPercent => ArtifactMainStat.Hp,
        StatType.AttackPercent => ArtifactMainStat.Atk,
        StatType.DefensePercent => ArtifactMainStat.Def,
        StatType.SpeedFlat => ArtifactMainStat.Spd,
        _ => null
    };

    /// <summary>
    /// Any stat but Hp, Atk or Def becomes SPD; Validate has already refused values the enum does not
    /// define.
    /// </summary>
    private static StatType StatOf(ArtifactMainStat stat) => stat switch
    {
        ArtifactMainStat.Hp => StatType.HpPercent,
        ArtifactMainStat.Atk => StatType.AttackPercent,
        ArtifactMainStat.Def => StatType.DefensePercent,
        _ => StatType.SpeedFlat
    };

    // The bot has effects the list does not offer, and there are kinds of effect; an effect
    // the list does not offer is left out of that list rather than shown with a name it has not.
    private static ArtifactEffect? EffectOf(EArtifactProperty property) =>
        property != EArtifactProperty.None
        && Enum.TryParse<ArtifactEffect>(property.ToString(), out var effect) && Enum.IsDefined(effect)
            ? effect
            : null;

    /// <summary>
    /// Grades with no matching range, Discard among them, all become Discard.
    /// </summary>
    private static ArtifactGrade GradeOf(Grade grade) => grade switch
    {
        Grade.Grade1ToGrade2 => ArtifactGrade.OneToTwo,
        Grade.Grade2ToGrade3 => ArtifactGrade.TwoToThree,
        Grade.Grade3ToGrade4 => ArtifactGrade.ThreeToFour,
        Grade.Grade4ToGrade5 => ArtifactGrade.FourToFive,
        _ => ArtifactGrade.Discard
    };

    /// <summary>
    /// The reverse of the mapping above, with anything unmatched becoming Discard.
    /// </summary>
    private static Grade GradeOf(ArtifactGrade grade) => grade switch
    {
        ArtifactGrade.OneToTwo => Grade.Grade1ToGrade2,
        ArtifactGrade.TwoToThree => Grade.Grade2ToGrade3,
        ArtifactGrade.ThreeToFour => Grade.Grade3ToGrade4,
        ArtifactGrade.FourToFive => Grade.Grade4ToGrade5,
        _ => Grade.Discard
    };

    /// Why the list may not be saved, or null when it may.
    public static string? Validate(ArtifactFiltersDto? list)
    {
        // A null body and a body without its filter list are reported the same way.
        if (list?.Filters == null) return "The list of filters is missing.";
        if (list.Filters.Count > MaxFilters) return $"There can be at most {MaxFilters} filters.";

        // The whole list, so what the client shows and what the bot reads are the same lists.
        for (var i = 0; i < list.Filters.Count; i++)
        {
            var problem = Validate(list.Filters[i]);
            // Only the first bad filter is reported, numbered from 1 as the user counts them.
            if (problem != null) return $"Filter {i + 1} ({list.Filters[i]?.Name}): {problem}";
        }
        return null;
    }

    private static string? Validate(ArtifactFilterDto? filter)
    {
        if (filter == null) return "is empty.";
        // The length counts the name as sent, while ToModel saves it trimmed.
        if (string.IsNullOrWhiteSpace(filter.Name) || filter.Name.Length > MaxNameLength)
            return $"the name has to be from 1 to {MaxNameLength} characters.";

        if (filter.Kinds == null || filter.Kinds.Any(kind => !Enum.IsDefined(kind)))
            return "a kind of artifact is not one the bot knows.";
        if (filter.MainStats == null || filter.MainStats.Any(stat => !Enum.IsDefined(stat)))
            return "a main stat is not one the bot knows.";
        if (!Enum.IsDefined(filter.MinGrade)) return "the grade is not one the bot knows.";
        if (filter.Effects == null || filter.Effects.Any(effect => !Enum.IsDefined(effect)))
            return "an effect is not one the bot knows.";

        // From 0 to MaxGoodEffects, so 4 is allowed and 5 is not.
        if (filter.GoodEffects is < 0 or > MaxGoodEffects)
            return $"the number of good effects has to be from 0 to {MaxGoodEffects}.";

        return null;
    }

    public static CArtifactFilter[] ToModel(ArtifactFiltersDto list) =>
        list.Filters.Select(ToModel).ToArray();

    /// <summary>
    /// Expects a filter that passed Validate; a null kinds, main stats or effects list throws here.
    /// </summary>
    public static CArtifactFilter ToModel(ArtifactFilterDto filter) => new(
        isEnabled: filter.Enabled,
        name: filter.Name.Trim(),
        type: filter.Kinds.Distinct().Aggregate(EArtifactType.None, (all, kind) => all | TypeOf(kind)),
        mainProperties: filter.MainStats.Distinct()
            .Select(stat => new Stat { StatType = StatOf(stat) })
            .ToArray(),
        minimumGrade: GradeOf(filter.MinGrade),
        countGoodProperties: filter.GoodEffects,
        properties: filter.Effects.Distinct().Select(effect => Enum.Parse<EArtifactProperty>(effect.ToString()))
            .ToArray());

    /// <summary>
    /// The bot's default list, for resetting a filter set that never had one.
    /// </summary>
    public static ArtifactFiltersDto Defaults() => ToDto(CArtifactFilters.GetDefaultFilters());

    /// <summary>
    /// Reads a filters file into a list to edit and save.
    /// The model the file holds is the one the bot reads, so what the client shows
    /// is the JSON decoded, not something else estimated from it.
    /// </summary>
    public static ArtifactFiltersDto ParseFile(string text)
    {
        CArtifactFilter[]? filters;
        // Any failure to read becomes a FormatException; out of memory is let through instead of
        // being reported as a bad file.
        try { filters = CJsonHelper.Deserialize<CArtifactFilter[]>(text); }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            throw new FormatException("This is not a file of artifact filters: " + ex.Message, ex);
        }

        // `CJsonHelper` returns null for text it cannot read, and a null element, or one
        // without its lists or with a null main stat, would fail later in `ToDto` instead of being reported here.
        if (filters == null || filters.Any(filter => filter == null
            || filter.MainProperties == null || filter.MainProperties.Any(stat => stat == null) || filter.Properties == null))
            throw new FormatException("This is not a file of artifact filters.");

        return ToDto(filters);
    }

    /// <summary>The filters in the shape the file keeps them in.</summary>
    public static string ToFile(ArtifactFiltersDto list) => CJsonHelper.Serialize(ToModel(list));

    /// <summary>
    /// How a list of filters decides which artifacts to keep, over the artifacts an account's storage holds.
    ///
    /// Built with <see cref="CArtifactFilters"/>, the same class the farm actions
    /// ask which artifacts to keep, so the count is theirs and not one estimated
    /// here. Since the filters live in the profile now, the caller hands
    /// them in directly.
    /// </summary>
    public static ArtifactFiltersImpactDto Impact(
        IReadOnlyList<CArtifactFilter> filters, IReadOnlyCollection<CArtifact> artifacts)
    {
        // No profile: the filters are handed in rather than loaded from one.
        var set = new CArtifactFilters(filters.ToArray(), profile: null);

        // keeps counts every artifact a filter passes; onlyThis counts those no other filter
        // passes, which is what dropping that filter alone would discard.
        var keeps = new int[filters.Count];
        // An artifact passed by filters 0 and 2 adds 1 to keeps[0] and keeps[2] and nothing to
        // onlyThis.
        var onlyThis = new int[filters.Count];
        var kept = 0;

        foreach (var artifact in artifacts)
        {
            // An artifact the filters cannot read through is one no filter keeps.
            IReadOnlyList<int> passed;
            try { passed = set.PassedIndexes(artifact); }
            catch (NullReferenceException) { continue; }

            foreach (var index in passed) keeps[index]++;
            // Counted once however many filters pass it, so kept never exceeds the artifacts
            // counted over.
            if (passed.Count > 0) kept++;
            if (passed.Count == 1) onlyThis[passed[0]]++;
        }

        return new ArtifactFiltersImpactDto(
            Artifacts: artifacts.Count,
            Kept: kept,
            NotKept: artifacts.Count - kept,
            Filters: filters.Select((_, index) => new ArtifactFilterImpactDto(keeps[index], onlyThis[index])).ToList());
    }
}
