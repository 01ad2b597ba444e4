namespace SwBot.Daemon.Contracts;

// A band of rune levels a rune filter judges runes in.
public enum LevelBand
{
    ZeroToFive,

    SixToEleven,

    TwelveToFourteen,

    FifteenToTwenty,

    TwentyOne,
}
