using GarneRia.Common;
using SwBot.Core.Runes;
using SwBot.Core.Settings;
using SwBot.Model;
using SwBot.Model.Enums;

namespace SwBot.Core.Services;

/// <summary>
/// Which rune filters keep a rune. Passed: the enabled filters the rune passes as it is.
/// Predicted: the enabled predictive filters it does not pass now but would with its best
/// remaining rolls. A rune is kept when any filter is in either list.
/// </summary>
public sealed record RuneVerdict(IReadOnlyList<int> Passed, IReadOnlyList<int> Predicted)
{
    public bool IsKept => Passed.Count > 0 || Predicted.Count > 0;
}

/// <summary>
/// The rune filters of a settings profile, kept as its document "RuneFilters"; a profile that
/// has none starts from the default file shipped beside the program. Without a profile the list
/// only judges runes and cannot be saved.
/// </summary>
public class CRuneFilters(CRuneFilter[] filters, Guid? profile)
{
    public const string DocumentName = "RuneFilters";

    /// <summary>The default filters, a file beside the program.</summary>
    public static string DefaultFiltersPath => Path.Combine(AppContext.BaseDirectory, "DefaultRuneFilters.json");

    public CRuneFilter[] RuneFilters { get; set; } = filters;

    public static CRuneFilters Load(Guid profile) => new(
        ProfileDocuments.Load<CRuneFilter[]>(profile, DocumentName)
        ?? CJsonHelper.Deserialize<CRuneFilter[]>(GetDefaultFiltersString()) ?? [], profile);

    /// <summary>Throws IOException or UnauthorizedAccessException.</summary>
    public void Save() => ProfileDocuments.Save(profile ?? throw new InvalidOperationException("These filters belong to no profile."),
        DocumentName, RuneFilters);

    /// <summary>The text of the default filters file; throws IOException when it can not be read.</summary>
    public static string GetDefaultFiltersString() => File.ReadAllText(DefaultFiltersPath);

    public RuneVerdict Check(Rune rune)
    {
        List<int> passed = [], predicted = [];
        for (var index = 0; index < RuneFilters.Length; index++)
        {
            var filter = RuneFilters[index];
            if (!filter.IsEnabled)
                continue;
            if (Passes(filter, rune, false))
                passed.Add(index);
            else if (filter.IsPredictiveFilter && Passes(filter, rune, true))
                predicted.Add(index);
        }
        return new RuneVerdict(passed, predicted);
    }

    /// <summary>
    /// A substat is good when the rune has it at the filter's value or more; at its best each stat
    /// is reckoned on its own with every remaining roll at the top, and a stat the rune lacks can
    /// come while it has fewer than four substats.
    /// </summary>
    private static bool Passes(CRuneFilter filter, Rune rune, bool best)
    {
        var sets = filter.Types.Where(set => set != RuneType.None).ToList();
        var grade = rune.Grade == Grade.None ? rune.GradeByStats() : rune.Grade;
        if (rune.Stars < filter.Stars
            || (filter.Slots.Length > 0 && !filter.Slots.Contains(rune.Slot))
            || (sets.Count > 0 && !sets.Contains(rune.RuneType))
            || (filter.MainProperties.Length > 0 && !filter.MainProperties.Contains(rune.Main?.StatType ?? StatType.None))
            || (filter.MinimumGrade is >= Grade.Common and <= Grade.Ancient && grade < filter.MinimumGrade)
            || (filter.PowerUpIntervals != EPowerUpIntervals.None && !filter.PowerUpIntervals.HasFlag(BandOf(rune.Level)))
            || (best ? CEfficiencyCalculator.CalculateMaximum(rune) : CEfficiencyCalculator.Calculate(rune)) < filter.MinimumEfficiency)
            return false;

        var stats = CEfficiencyCalculator.SubStats(rune).ToList();
        var procs = best ? CEfficiencyCalculator.RemainingProcs(rune) : 0;
        var room = stats.Count(stat => stat != rune.OffStat) < 4 && procs > 0;
        bool Good(CStat want)
        {
            var roll = procs * CEfficiencyCalculator.MaxRoll(want.Type);
            var have = stats.FirstOrDefault(stat => stat.StatType == want.Type);
            return have != null ? have.Value + (have == rune.OffStat ? 0 : roll) >= want.Value
                : room && want.Type != rune.Main?.StatType && roll >= want.Value;
        }
        var good = filter.Properties.Where(Good).ToList();
        return filter.Properties.Where(want => want.IsMandatory).All(good.Contains) && good.Count >= filter.CountGoodProperties;
    }

    private static EPowerUpIntervals BandOf(int level) => level switch
    {
        <= 5 => EPowerUpIntervals.ZeroToFive,
        <= 11 => EPowerUpIntervals.SixToEleven,
        <= 14 => EPowerUpIntervals.TwelveToFourteen,
        <= 20 => EPowerUpIntervals.FifteenToTwenty,
        _ => EPowerUpIntervals.TwentyOne,
    };
}
