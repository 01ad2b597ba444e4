using SwBot.Core.Settings;

namespace SwBot.Core.Stats;

/// <summary>
/// Where a day begins: at <see cref="Start"/> after midnight of a clock (this computer's or the
/// game server's). Daily goals, day statistics and activity cut the time into days by such a rule.
/// </summary>
public sealed class GameDayRule
{
    private GameDayRule(TimeZoneInfo zone, TimeSpan start)
    {
        Zone = zone;
        Start = start;
    }

    /// <summary>The clock the days follow.</summary>
    public TimeZoneInfo Zone { get; }

    /// <summary>How long after that clock's midnight a day begins.</summary>
    public TimeSpan Start { get; }

    /// <summary>Days by the clock of this computer, from midnight.</summary>
    public static GameDayRule LocalTime() => new(TimeZoneInfo.Local, TimeSpan.Zero);

    /// <summary>The days of the game's server and its events: from midnight UTC.</summary>
    public static GameDayRule Events { get; } = new(TimeZoneInfo.Utc, TimeSpan.Zero);

    /// <summary>The days the main settings of a profile choose (<see cref="CMainSettings.GameDayMode"/>).</summary>
    public static GameDayRule From(CMainSettings main) =>
        main.GameDayMode == GameDayMode.ServerTime ? Events : LocalTime();

    /// <summary>The day a moment belongs to.</summary>
    public DateOnly DayOf(DateTimeOffset moment) =>
        DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(moment, Zone).DateTime - Start);

    /// <summary>The moment a day begins.</summary>
    public DateTimeOffset StartOf(DateOnly day)
    {
        var clock = day.ToDateTime(TimeOnly.MinValue) + Start;
        return new DateTimeOffset(clock, Zone.GetUtcOffset(clock));
    }
}
