namespace SwBot.Core.Stats;

/// <summary>One day of activity: how many rewards the bot got and how many minutes it worked.</summary>
public sealed record ActivityDay(DateOnly Date, int Runs, int WorkedMinutes);

/// <summary>Cuts the times of the rewards into days of activity.</summary>
public static class ActivityCalculator
{
    /// <summary>A longer gap between two rewards is a break, not work.</summary>
    public static readonly TimeSpan Break = TimeSpan.FromMinutes(15);

    /// <summary>
    /// The days that have rewards, the oldest first. The time between two rewards counts as work when it
    /// is no longer than <see cref="Break"/>, on the day of the later one.
    /// </summary>
    public static IReadOnlyList<ActivityDay> Days(IEnumerable<DateTime> times, GameDayRule rule)
    {
        var sorted = times.Order().ToList();
        var days = new SortedDictionary<DateOnly, (int Runs, TimeSpan Worked)>();
        for (var i = 0; i < sorted.Count; i++)
        {
            var day = rule.DayOf(new DateTimeOffset(sorted[i], TimeSpan.Zero));
            var (runs, worked) = days.GetValueOrDefault(day);
            var gap = i > 0 ? sorted[i] - sorted[i - 1] : TimeSpan.Zero;
            days[day] = (runs + 1, gap <= Break ? worked + gap : worked);
        }
        return days.Select(pair => new ActivityDay(pair.Key, pair.Value.Runs, (int)pair.Value.Worked.TotalMinutes)).ToList();
    }
}
