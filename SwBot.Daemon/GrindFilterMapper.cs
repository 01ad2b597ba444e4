using GarneRia.Common;
using SwBot.Core.Runes;
using SwBot.Core.Services;
using SwBot.Daemon.Contracts;
using SwBot.Model;
using SwBot.Model.Enums;

namespace SwBot.Daemon;

/// <summary>It turns the list of grind filters, as the bot keeps it, into the contract of the API, and back. Which grinds a set of
/// filters keeps is the bot's decision, in the model.</summary>
internal static class GrindFilterMapper
{
    /// <summary>The most filters the list can hold. The list is validated in full and every grind is tried against every filter, so a
    /// list far larger than anyone keeps is taken as a mistake.</summary>
    public const int MaxFilters = 500;

    /// <summary>The longest name a filter can have.</summary>
    private const int MaxNameLength = 100;

    public static GrindFiltersDto ToDto(IEnumerable<CGrindFilter> filters)
    {
        return new GrindFiltersDto(filters.Select(ToDto).ToList());
    }

    public static GrindFilterDto ToDto(CGrindFilter filter)
    {
        // A type with no set name, and RuneType.None, drop out of Sets; every stat is listed, with
        // no grade where none is saved.
        return new GrindFilterDto(
            Enabled: filter.IsEnabled,
            Name: filter.Name ?? string.Empty,
            Sets: filter.RuneType.Select(SetOf).OfType<RuneSet>().Distinct().OrderBy(set => set).ToList(),
            Grades: Enum.GetValues<RuneStatKind>()
                .Select(stat => new GrindStatGradeDto(stat, MinGradeOf(filter, stat))).ToList(),
            UseForShop: filter.IsUseForShop);
    }

    /// <summary>The set of rune the contract knows under a type, or nothing. A type without a name in the contract becomes nothing.</summary>
    private static RuneSet? SetOf(RuneType type)
    {
        // None is left out because ToModel puts it at the head of every list of types.
        return type != RuneType.None && Enum.TryParse<RuneSet>(type.ToString(), out RuneSet set) && Enum.IsDefined(set) ? set : null;
    }

    /// <summary>The minimum grade a stat must have to keep a grind, from the stat grade of the filter of the bot. A stat that is not saved,
    /// or a grade that the contract does not know of, stands as nothing.</summary>
    private static GrindGrade? MinGradeOf(CGrindFilter filter, RuneStatKind stat)
    {
        StatType type = RuneFilterMapper.StatOf(stat);
        // If the bot's list has a stat twice, the first one counts.
        CStatGrade? grade = filter.StatGrades.FirstOrDefault(item => item.Stat == type);
        // A grade with no contract name reads the same as a stat with no grade.
        return grade == null ? null : GradeOf(grade.MinGrade);
    }

    /// <summary>The grade of the bot, in the contract. A grade the contract has no name for stands as nothing.</summary>
    private static GrindGrade? GradeOf(Grade grade)
    {
        return grade switch
        {
            Grade.Common => GrindGrade.Common,
            Grade.Magic => GrindGrade.Magic,
            Grade.Rare => GrindGrade.Rare,
            Grade.Hero => GrindGrade.Hero,
            Grade.Legend => GrindGrade.Legend,
            Grade.Ancient => GrindGrade.Ancient,
            _ => null
        };
    }

    /// <summary>The grade of the contract, as the bot keeps it. The opposite copy of the one up there.</summary>
    private static Grade GradeOf(GrindGrade? grade)
    {
        // No grade in the contract becomes Grade.None, which ToModel writes for every stat left
        // out.
        return grade switch
        {
            GrindGrade.Common => Grade.Common,
            GrindGrade.Magic => Grade.Magic,
            GrindGrade.Rare => Grade.Rare,
            GrindGrade.Hero => Grade.Hero,
            GrindGrade.Legend => Grade.Legend,
            GrindGrade.Ancient => Grade.Ancient,
            _ => Grade.None
        };
    }

    /// <summary>Tells what is wrong with a list of filters, or nothing.</summary>
    public static string? Validate(GrindFiltersDto? list)
    {
        if (list?.Filters == null)
        {
            return "The list of filters is missing.";
        }

        // The count is checked first, so an oversized list is turned away without checking each
        // filter.
        if (list.Filters.Count > MaxFilters)
        {
            return $"There can be at most {MaxFilters} filters.";
        }

        for (int i = 0; i < list.Filters.Count; i++)
        {
            string? error = Validate(list.Filters[i]);
            if (error != null)
            {
                // Only the first faulty filter is named, counted from 1; a missing name shows as
                // empty brackets.
                return $"Filter {i + 1} ({list.Filters[i]?.Name}): {error}";
            }
        }

        return null;
    }

    /// <summary>Tells what is wrong with a filter, or nothing.</summary>
    private static string? Validate(GrindFilterDto? filter)
    {
        if (filter == null)
        {
            return "is empty.";
        }

        // The length counts the name before ToModel trims it.
        if (string.IsNullOrWhiteSpace(filter.Name) || filter.Name.Length > MaxNameLength)
        {
            return $"the name has to be from 1 to {MaxNameLength} characters.";
        }

        // A number that came in from JSON with no name in the enum fails IsDefined.
        if (filter.Sets == null || filter.Sets.Any(set => !Enum.IsDefined(set)))
        {
            return "a set is not one the bot knows.";
        }

        // A stat with a null grade stays allowed and means no grade.
        if (filter.Grades == null ||
            filter.Grades.Any(item => item == null || !Enum.IsDefined(item.Stat)
                || (item.MinGrade != null && !Enum.IsDefined(item.MinGrade.Value))))
        {
            return "a stat or a grade is not one the bot knows.";
        }

        // With a stat in the list twice, which of its grades counts is not clear.
        if (filter.Grades.GroupBy(item => item.Stat).Any(group => group.Count() > 1))
        {
            return "a stat is in the list twice.";
        }

        return null;
    }

    /// <summary>The list of the contract, as the bot keeps it.</summary>
    public static CGrindFilter[] ToModel(GrindFiltersDto list)
    {
        // Validate has to pass first; ToModel reads Name, Sets and Grades without checking for
        // null.
        return list.Filters.Select(ToModel).ToArray();
    }

    /// <summary>A filter of the contract, as the bot keeps it: the sets come after RuneType.None, and every stat is written out, with no
    /// grade where the contract gave none.</summary>
    public static CGrindFilter ToModel(GrindFilterDto filter)
    {
        // Every RuneSet name has to exist in RuneType, or Parse throws. A set given twice is kept
        // once.
        List<RuneType> sets = [RuneType.None, .. filter.Sets.Distinct().Select(set => Enum.Parse<RuneType>(set.ToString()))];

        List<CStatGrade> stats = Enum.GetValues<RuneStatKind>()
            .Select(stat => new CStatGrade(RuneFilterMapper.StatOf(stat),
                GradeOf(filter.Grades.FirstOrDefault(item => item.Stat == stat)?.MinGrade)))
            .ToList();

        return new CGrindFilter(filter.Enabled, filter.Name.Trim(), filter.UseForShop, sets, stats);
    }

    /// <summary>The default list of filters of the bot.</summary>
    public static GrindFiltersDto Defaults()
    {
        return ToDto(CGrindFilters.GetDefaultFilters());
    }

    /// <summary>Reads a file of the bot, a list of CGrindFilter.</summary>
    public static GrindFiltersDto ParseFile(string text)
    {
        CGrindFilter[]? filters;

        try
        {
            // Any read error except running out of memory becomes a FormatException with the cause
            // inside it.
            filters = CJsonHelper.Deserialize<CGrindFilter[]>(text);
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            throw new FormatException("This is not a file of grindstone filters: " + ex.Message, ex);
        }

        // A file that reads as nothing, or a filter without its sets or its stat grades, is the wrong file.
        if (filters == null || filters.Any(filter => filter == null || filter.RuneType == null || filter.StatGrades == null))
        {
            throw new FormatException("This is not a file of grindstone filters.");
        }

        return ToDto(filters);
    }

    /// <summary>The list of filters, written the way the bot writes the file of them.</summary>
    public static string ToFile(GrindFiltersDto list)
    {
        // This goes through ToModel, so the list has to pass Validate first.
        return CJsonHelper.Serialize(ToModel(list));
    }

    /// <summary>The impact of a list of filters on a set of grinds of the past: per filter, how many grinds it keeps and how many only it
    /// keeps, and how many grinds of the whole set no filter keeps. Which filter keeps a grind is the bot's decision, so it is not made
    /// anywhere else.</summary>
    public static GrindFiltersImpactDto Impact(IReadOnlyList<CGrindFilter> filters, IReadOnlyCollection<Grind> grinds)
    {
        int[] keeps = new int[filters.Count];
        int[] onlyThis = new int[filters.Count];
        int kept = 0;

        foreach (Grind grind in grinds)
        {
            // Every filter is tried, not only up to the first match, because onlyThis needs the
            // full count.
            List<int> wanted = Enumerable.Range(0, filters.Count).Where(index => filters[index].IsGoodGrind(grind)).ToList();

            foreach (int index in wanted)
            {
                keeps[index]++;
            }

            if (wanted.Count > 0)
            {
                kept++;
            }

            if (wanted.Count == 1)
            {
                onlyThis[wanted[0]]++;
            }
        }

        // Example: 10 grinds, A keeps 6, B keeps 5, 3 by both: kept is 8, 2 are kept by none, only
        // A is 3, only B is 2.
        return new GrindFiltersImpactDto(grinds.Count, kept, grinds.Count - kept,
            filters.Select((_, index) => new GrindFilterImpactDto(keeps[index], onlyThis[index])).ToList());
    }
}
