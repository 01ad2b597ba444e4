namespace SwBot.Core.EventPacks;

/// <summary>
/// An event pack: the card of an event to open on the screen, then the rewards to take in it,
/// each found by a sample picture of the pack. Valid from and to a day when these are set.
/// </summary>
public sealed class CEventPack
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public DateTime? ValidFrom { get; set; }
    public DateTime? ValidTo { get; set; }
    public CEventPackTarget EventCard { get; set; } = new();

    /// <summary>How long to wait after the card is tapped, before the rewards are looked for.</summary>
    public int OpenWaitMs { get; set; }

    public List<CEventPackTarget> Rewards { get; set; } = [];

    /// <summary>Whether the pack is valid on the day (the time of day plays no part).</summary>
    public bool IsValidOn(DateTime day) =>
        (ValidFrom is null || ValidFrom.Value.Date <= day.Date) && (ValidTo is null || ValidTo.Value.Date >= day.Date);
}

/// <summary>One thing to tap: the sample file that finds it, and where to tap from its centre.</summary>
public sealed class CEventPackTarget
{
    public string? Sample { get; set; }
    public int ClickDx { get; set; }
    public int ClickDy { get; set; }
}

/// <summary>The part of the screen a sample is looked for in.</summary>
public sealed class CEventPackArea
{
    public int X { get; set; }
    public int Y { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
}

/// <summary>A pack or a sample the store can not take; the message says why.</summary>
public sealed class EventPackException(string message) : Exception(message);
