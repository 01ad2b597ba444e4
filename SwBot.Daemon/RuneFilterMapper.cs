/*
 * Converts rune filters between the model type CRuneFilter and the daemon's DTO records, checks
 * incoming DTO lists, reads and writes the JSON filter file, and counts how a filter list treats a
 * set of runes. ToDto drops or normalizes values the DTO cannot express, while ToModel trusts its
 * input. So Validate has to pass before ToModel or ToFile runs. ParseFile rejects null structures
 * before ToDto reads them. Impact runs a CRuneFilters checker over every rune and tallies results
 * per filter position.
 */
using GarneRia.Common;
using SwBot.Core.Services;
using SwBot.Core.Settings;
using SwBot.Daemon.Contracts;
using SwBot.Model;
using SwBot.Model.Enums;

namespace SwBot.Daemon;

internal static class RuneFilterMapper
{
	public const int MaxFilters = 500;

	private const int MaxNameLength = 100;
	private const int MaxMandatory = 4;

	private const int MaxSubStatValue = 2000;

	/// <summary>
	/// Each row pairs a band with its interval flag. LevelsOf reads the table from flags to bands,
	/// and ToModel reads it from bands to flags, so both directions use the same pairs in the same
	/// order.
	/// </summary>
	private static readonly (LevelBand Band, EPowerUpIntervals Intervals)[] Levels =
	[
		(LevelBand.ZeroToFive, EPowerUpIntervals.ZeroToFive),
		(LevelBand.SixToEleven, EPowerUpIntervals.SixToEleven),
		(LevelBand.TwelveToFourteen, EPowerUpIntervals.TwelveToFourteen),
		(LevelBand.FifteenToTwenty, EPowerUpIntervals.FifteenToTwenty),
		(LevelBand.TwentyOne, EPowerUpIntervals.TwentyOne),
	];

	public static RuneFiltersDto ToDto(IEnumerable<CRuneFilter> filters) =>
		new(filters.Select(ToDto).ToList());

	/// <summary>
	/// Lossy on purpose in each list. Slots outside 1 to 6 are dropped, and the rest are
	/// deduplicated and sorted, so Slots [6, 2, 2, 9] become [2, 6]. Sets and main stats that map
	/// to nothing are dropped, deduplicated and sorted. Substats of unmapped types are dropped but
	/// not deduplicated.
	/// </summary>
	public static RuneFilterDto ToDto(CRuneFilter filter) => new(
		filter.IsEnabled,
		filter.Name ?? string.Empty,
		filter.Stars,
		filter.Slots.Where(slot => slot is >= 1 and <= 6).Distinct().OrderBy(slot => slot).ToList(),
		filter.Types.Select(SetOf).OfType<RuneSet>().Distinct().OrderBy(set => set).ToList(),
		filter.MainProperties.Select(StatOf).OfType<RuneStatKind>().Distinct().OrderBy(stat => stat).ToList(),
		GradeOf(filter.MinimumGrade),
		filter.CountGoodProperties,
		filter.Properties.Select(SubStatOf).OfType<GoodSubStatDto>().ToList(),
		LevelsOf(filter.PowerUpIntervals),
		filter.MinimumEfficiency,
		filter.IsUseForShop,
		filter.IsPredictiveFilter);

	/// <summary>
	/// Matches by enum name. None is excluded explicitly. The IsDefined check guards an undefined
	/// RuneType, whose ToString is a number that TryParse would accept as a numeric RuneSet.
	/// </summary>
	private static RuneSet? SetOf(RuneType type) =>
		type != RuneType.None && Enum.TryParse(type.ToString(), out RuneSet set) && Enum.IsDefined(set) ? set : null;

	private static GoodSubStatDto? SubStatOf(CStat stat)
	{
		RuneStatKind? kind = StatOf(stat.Type);
		return kind is null ? null : new GoodSubStatDto(kind.Value, stat.Value, stat.IsMandatory);
	}

	/// <summary>
	/// StatType values outside these eleven, such as None, give null, so ToDto drops them instead
	/// of failing.
	/// </summary>
	internal static RuneStatKind? StatOf(StatType type) => type switch
	{
		StatType.AttackPercent => RuneStatKind.AtkPercent,
		StatType.AttackFlat => RuneStatKind.Atk,
		StatType.DefensePercent => RuneStatKind.DefPercent,
		StatType.DefenseFlat => RuneStatKind.Def,
		StatType.HpPercent => RuneStatKind.HpPercent,
		StatType.HpFlat => RuneStatKind.Hp,
		StatType.SpeedFlat => RuneStatKind.Spd,
		StatType.Accuracy => RuneStatKind.Accuracy,
		StatType.Resistance => RuneStatKind.Resistance,
		StatType.CriticalRate => RuneStatKind.CritRate,
		StatType.CriticalDamage => RuneStatKind.CritDmg,
		_ => null,
	};

	/// <summary>
	/// The reverse mapping throws instead of returning a default, because Validate is expected to
	/// have rejected undefined kinds first.
	/// </summary>
	internal static StatType StatOf(RuneStatKind kind) => kind switch
	{
		RuneStatKind.AtkPercent => StatType.AttackPercent,
		RuneStatKind.Atk => StatType.AttackFlat,
		RuneStatKind.DefPercent => StatType.DefensePercent,
		RuneStatKind.Def => StatType.DefenseFlat,
		RuneStatKind.HpPercent => StatType.HpPercent,
		RuneStatKind.Hp => StatType.HpFlat,
		RuneStatKind.Spd => StatType.SpeedFlat,
		RuneStatKind.Accuracy => StatType.Accuracy,
		RuneStatKind.Resistance => StatType.Resistance,
		RuneStatKind.CritRate => StatType.CriticalRate,
		RuneStatKind.CritDmg => StatType.CriticalDamage,
		_ => throw new ArgumentOutOfRangeException(nameof(kind), kind, null),
	};

	/// <summary>
	/// Any grade not listed (None, Ancient) becomes Any, and Any maps back to None.
	/// </summary>
	internal static RuneGrade GradeOf(Grade grade) => grade switch
	{
		Grade.Common => RuneGrade.Common,
		Grade.Magic => RuneGrade.Magic,
		Grade.Rare => RuneGrade.Rare,
		Grade.Hero => RuneGrade.Hero,
		Grade.Legend => RuneGrade.Legend,
		_ => RuneGrade.Any,
	};

	/// <summary>
	/// Any and every unlisted value become Grade.None.
	/// </summary>
	private static Grade GradeOf(RuneGrade grade) => grade switch
	{
		RuneGrade.Common => Grade.Common,
		RuneGrade.Magic => Grade.Magic,
		RuneGrade.Rare => Grade.Rare,
		RuneGrade.Hero => Grade.Hero,
		RuneGrade.Legend => Grade.Legend,
		_ => Grade.None,
	};

	/// <summary>
	/// HasFlag needs every bit of the row's flag to be set. Intervals of ZeroToFive | TwentyOne
	/// give [ZeroToFive, TwentyOne], in table order rather than flag order.
	/// </summary>
	private static IReadOnlyList<LevelBand> LevelsOf(EPowerUpIntervals intervals) =>
		[.. Levels.Where(level => intervals.HasFlag(level.Intervals)).Select(level => level.Band)];

	/// <summary>
	/// Returns the first problem found as a message, or null when the whole list is acceptable.
	/// Checking stops at the first failing filter.
	/// </summary>
	public static string? Validate(RuneFiltersDto? list)
	{
		if (list?.Filters is not { } filters)
		{
			return "The list of filters is missing.";
		}
		if (filters.Count > MaxFilters)
		{
			return $"There can be at most {MaxFilters} filters.";
		}

		for (int position = 0; position < filters.Count; position++)
		{
			string? problem = Validate(filters[position]);
			if (problem is not null)
			{
				// The position is shown 1-based. A null filter or name shows as empty parentheses.
				return $"Filter {position + 1} ({filters[position]?.Name}): {problem}";
			}
		}
		return null;
	}

	private static string? Validate(RuneFilterDto filter)
	{
		if (filter is null)
		{
			return "is empty.";
		}
		// The length is checked before the trim in ToModel, so the stored name can be shorter than
		// the one checked.
		if (string.IsNullOrWhiteSpace(filter.Name) || filter.Name.Length > MaxNameLength)
		{
			return $"the name has to be from 1 to {MaxNameLength} characters.";
		}
		if (filter.Stars is < 1 or > 6)
		{
			return "the number of stars has to be from 1 to 6.";
		}
		if (filter.Predictive && filter.Stars < 5)
		{
			return "a predictive filter needs 5 stars or more (the prediction has no numbers for fewer).";
		}
		if (filter.Slots is null || filter.Slots.Any(slot => slot is < 1 or > 6))
		{
			return "the slots have to be from 1 to 6.";
		}
		if (filter.Sets is null || filter.Sets.Any(set => !Enum.IsDefined(set)))
		{
			return "a set is not one the bot knows.";
		}
		if (filter.MainStats is null || filter.MainStats.Any(stat => !Enum.IsDefined(stat)))
		{
			return "a main stat is not one the bot knows.";
		}
		if (!Enum.IsDefined(filter.MinGrade))
		{
			return "the grade is not one the bot knows.";
		}
		if (filter.Levels is null || filter.Levels.Any(level => !Enum.IsDefined(level)))
		{
			return "a level is not one the bot knows.";
		}
		// The bounds are inclusive, so 0 and 200 both pass.
		if (filter.MinEfficiency is < 0 or > 200)
		{
			return "the efficiency has to be from 0 to 200.";
		}
		if (filter.SubStats is null || filter.SubStats.Any(stat => stat is null || !Enum.IsDefined(stat.Stat)))
		{
			return "a substat is not one the bot knows.";
		}
		// This depends on the null entries already being rejected above.
		if (filter.SubStats.GroupBy(stat => stat.Stat).Any(group => group.Count() > 1))
		{
			return "a substat is in the list twice.";
		}
		// The bounds are inclusive, so a value of exactly MaxSubStatValue is allowed.
		if (filter.SubStats.Any(stat => stat.MinValue is < 0 or > MaxSubStatValue))
		{
			return $"the value of a substat has to be from 0 to {MaxSubStatValue}.";
		}
		// These last checks work together. With 3 mandatory substats, GoodSubStats must be 3 or 4.
		// With 5 mandatory substats, the filter fails before GoodSubStats is looked at.
		int mandatory = filter.SubStats.Count(stat => stat.Mandatory);
		if (mandatory > MaxMandatory)
		{
			return $"at most {MaxMandatory} substats can be mandatory.";
		}
		if (filter.GoodSubStats is < 0 or > MaxMandatory)
		{
			return $"the number of good substats has to be from 0 to {MaxMandatory}.";
		}
		if (filter.GoodSubStats < mandatory)
		{
			return "the number of good substats can not be smaller than the number of mandatory ones.";
		}
		return null;
	}

	public static CRuneFilter[] ToModel(RuneFiltersDto list) =>
		[.. list.Filters.Select(ToModel)];

	/// <summary>
	/// Sets get RuneType.None as a first entry, and SetOf removes it again in ToDto, so a round
	/// trip keeps the set list unchanged. Levels are OR-ed into one flag value, and an empty list
	/// gives EPowerUpIntervals.None. Substats are not deduplicated here, because Validate rejects
	/// duplicates.
	/// </summary>
	public static CRuneFilter ToModel(RuneFilterDto filter) => new(
		filter.Enabled,
		filter.Name.Trim(),
		filter.Stars,
		[.. filter.Slots.Distinct().OrderBy(slot => slot)],
		[RuneType.None, .. filter.Sets.Distinct().Select(set => Enum.Parse<RuneType>(set.ToString()))],
		[.. filter.MainStats.Distinct().Select(StatOf)],
		GradeOf(filter.MinGrade),
		filter.GoodSubStats,
		[.. filter.SubStats.Select(stat => new CStat(StatOf(stat.Stat), stat.MinValue, stat.Mandatory))],
		StatType.None,
		StatType.None,
		filter.Levels.Distinct().Aggregate(EPowerUpIntervals.None, (all, band) => all | Levels.First(level => level.Band == band).Intervals),
		filter.MinEfficiency,
		filter.UseForShop,
		filter.Predictive);

	/// <summary>
	/// Sends the built-in default filter text through the same parsing and checks as a user file.
	/// </summary>
	public static RuneFiltersDto Defaults() => ParseFile(CRuneFilters.GetDefaultFiltersString());

	/// <summary>
	/// Every deserialization failure except OutOfMemoryException is rethrown as a FormatException
	/// that keeps the original message and inner exception. Callers therefore handle a single
	/// exception type for bad files.
	/// </summary>
	public static RuneFiltersDto ParseFile(string? text)
	{
		CRuneFilter[]? filters;
		try
		{
			filters = CJsonHelper.Deserialize<CRuneFilter[]>(text);
		}
		catch (Exception ex) when (ex is not OutOfMemoryException)
		{
			throw new FormatException("This is not a file of rune filters: " + ex.Message, ex);
		}

		// A JSON null, a null entry in the array, or a filter with a null list or substat, is
		// rejected here, before the mapper reads any field.
		if (filters is null || filters.Any(filter => filter?.Slots is null || filter.Types is null || filter.MainProperties is null
			|| filter.Properties is null || filter.Properties.Any(stat => stat is null)))
		{
			throw new FormatException("This is not a file of rune filters.");
		}
		return ToDto(filters);
	}

	/// <summary>
	/// Expects a list that has passed Validate, because ToModel reads every list without null
	/// checks.
	/// </summary>
	public static string ToFile(RuneFiltersDto list) => CJsonHelper.Serialize(ToModel(list));

	/// <summary>
	/// Keeps, predictions and onlyThis are counted per filter. Kept and discarded totals are
	/// counted over all runes.
	/// </summary>
	public static RuneFiltersImpactDto Impact(IReadOnlyList<CRuneFilter> filters, IReadOnlyCollection<Rune> runes)
	{
		// The verdict indices are positions in filters, so every counter array has one slot per
		// filter, in the same order.
		CRuneFilters checker = new([.. filters], null);
		int[] keeps = new int[filters.Count];
		int[] predicts = new int[filters.Count];
		int[] onlyThis = new int[filters.Count];
		int kept = 0;
		foreach (Rune rune in runes)
		{
			RuneVerdict verdict = checker.Check(rune);
			foreach (int index in verdict.Passed)
			{
				keeps[index]++;
			}
			foreach (int index in verdict.Predicted)
			{
				predicts[index]++;
			}
			if (verdict.IsKept)
			{
				kept++;
			}
			// A rune counts for onlyThis only when exactly one filter kept or predicted it.
			// Example: Passed [3] and Predicted [] add one to onlyThis[3], but Passed [3] and
			// Predicted [5] add nothing.
			if (verdict.Passed.Count + verdict.Predicted.Count == 1)
			{
				onlyThis[verdict.Passed.Count == 1 ? verdict.Passed[0] : verdict.Predicted[0]]++;
			}
		}

		// Discarded is the total minus kept. A rune counts as kept only when verdict.IsKept is
		// true, whatever the per-filter counters show.
		return new(
			runes.Count,
			kept,
			runes.Count - kept,
			[.. filters.Select((_, position) => new RuneFilterImpactDto(keeps[position], predicts[position], onlyThis[position]))]);
	}
}
