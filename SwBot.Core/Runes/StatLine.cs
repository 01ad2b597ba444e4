using SwBot.Model.Enums;

namespace SwBot.Core.Runes;

/// <summary>Where a stat of a scored rune comes from.</summary>
public enum StatOrigin
{
    Rune,
    Gem,
}

/// <summary>A gem that would score more than the substat it replaces.</summary>
public sealed record StatGem(StatType Stat, int Value, double Points);

/// <summary>One stat of a rune and the points it brings a profile.</summary>
public sealed record StatLine(StatType Stat, bool Innate, StatOrigin Origin, int Value, double Points, StatGem? Gem = null);
