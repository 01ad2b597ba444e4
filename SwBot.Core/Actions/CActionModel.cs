namespace SwBot.Core.Actions;

/// <summary>
/// One action of the schedule (or the main farm, or a thing of the routine) with its settings:
/// where it farms (a place kept by name), when it may run and how often.
/// </summary>
public sealed class CActionModel
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public EActionType Kind { get; set; }
    public bool IsTurnedOn { get; set; } = true;

    /// <summary>The name the player gave the action (shown for a DepositWonBid row).</summary>
    public string? Name { get; set; }

    /// <summary>The name of the <see cref="SwBot.Model.Enums.TypeOfFarm"/> or <see cref="SwBot.Model.Enums.Scenario"/> it farms.</summary>
    public string? Location { get; set; }

    public string? Stage { get; set; }

    /// <summary>The window of the day it may run in, in minutes from midnight (local clock).</summary>
    public int StartMinute { get; set; }
    public int EndMinute { get; set; } = 24 * 60;
    public ScheduleDays Days { get; set; } = ScheduleDays.All;

    /// <summary>How many times it runs; null is without end.</summary>
    public int? RepeatCount { get; set; }
    public int RepeatDone { get; set; }

    /// <summary>The actions a compound action runs.</summary>
    public List<CActionModel> Children { get; set; } = [];
}

/// <summary>Days of the week an action may run on: bit (1 &lt;&lt; DayOfWeek).</summary>
[Flags]
public enum ScheduleDays
{
    None = 0,
    Sunday = 1, Monday = 2, Tuesday = 4, Wednesday = 8, Thursday = 16, Friday = 32, Saturday = 64,
    All = 127,
}

public static class SActionModelFactory
{
    /// <summary>A new action of the kind with its default settings: the first place it knows.</summary>
    public static CActionModel Create(EActionType type) =>
        new() { Kind = type, Location = ActionSettings.PlacesOf(type).FirstOrDefault()?.ToString() };
}
