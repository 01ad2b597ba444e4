namespace SwBot.Daemon.Contracts;

/// <summary>
/// One calendar day of recorded activity for an instance: the runs count and the total worked minutes.
/// </summary>
public sealed record ActivityDayDto(DateOnly Date, int Runs, int WorkedMinutes);

/// <summary>
/// One day's window: the day, its UTC bounds, and the rewards recorded within it.
/// </summary>
public sealed record ActivityDayDetailsDto(
	DateOnly Date,
	DateTimeOffset StartUtc,
	DateTimeOffset EndUtc,
	IReadOnlyList<RewardDto> Rewards);
