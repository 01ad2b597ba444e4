using SwBot.Core.Runes;
using SwBot.Model;
using SwBot.Model.Enums;

namespace SwBot.Core.Rewards;

/// <summary>One thing a reward brought, with the screen it was read from.</summary>
public class CRewardDrop
{
    public RewardType Type { get; set; }

    public int Count { get; set; }

    /// <summary>The rune of a rune drop.</summary>
    public Rune? Rune { get; set; }

    /// <summary>The gem of a grindstone or enchanted gem drop.</summary>
    public Grind? Grind { get; set; }

    /// <summary>The artifact of an artifact drop.</summary>
    public CArtifact? Artifact { get; set; }

    /// <summary>Whether the bot sold the drop (a rune no filter kept).</summary>
    public bool IsSold { get; set; }

    /// <summary>The screenshot file the drop was read from; the log keeps a copy of its own.</summary>
    public string? ScreenPath { get; set; }

    /// <summary>The names of the filters that kept the drop.</summary>
    public IReadOnlyCollection<string>? NameFilter { get; set; }

    public int? SellPrice { get; set; }

    public int? PowerUpCost { get; set; }

    public int? BuyPrice { get; set; }
}
