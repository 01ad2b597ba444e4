namespace SwBot.Model.Enums;

/// <summary>
/// The level bands a rune filter judges a rune in (a rune's level goes to 15, so the two top
/// bands meet only level 15 or none). None: the filter judges runes of any level.
/// </summary>
[Flags]
public enum EPowerUpIntervals
{
    None = 0,
    ZeroToFive = 1,
    SixToEleven = 2,
    TwelveToFourteen = 4,
    FifteenToTwenty = 8,
    TwentyOne = 16,
}
