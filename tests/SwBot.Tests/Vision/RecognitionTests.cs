/*
 * Unit checks on the recognizers' text parsing. Almost every case is a plain string and no image:
 * energy, price, inventory-rune, repeat-battle and reward parsing. The cases include the -1, None
 * and Found=false results returned when the expected words or numbers are missing. A final case
 * checks that a missing image file makes energy recognition throw.
 */
using SwBot.Core.Recognition;
using SwBot.Core.Rewards;
using SwBot.Model.Enums;

namespace SwBot.Tests.Vision;

public class RecognitionTests
{
    [Fact]
    public void NumbersAreReadWithTheirSeparatorsAndSlashes()
    {
        Assert.Equal(87, SEnergyRecognizer.Parse("87 / 120"));
        // Without a slash between the two numbers, energy is not read and the parse gives -1.
        Assert.Equal(-1, SEnergyRecognizer.Parse("87120"));
        // Dot and space thousand separators are dropped, and the number may come before or after
        // the keyword or on its own line.
        Assert.Equal(12345, SPriceRecognizer.Parse("Sell 12.345", "Sell"));
        Assert.Equal(12345, SPriceRecognizer.Parse("12 345 Sell", "Sell"));
        Assert.Equal(900, SPriceRecognizer.Parse("Rune\nSell\n900", "Sell"));
        Assert.Equal(-1, SPriceRecognizer.Parse("Buy 900", "Sell"));
        // A different keyword, or the keyword with no number, gives -1.
        Assert.Equal(-1, SPriceRecognizer.Parse("Sell", "Sell"));
    }

    [Fact]
    public void RuneTextsWithoutLevelOrWithUnknownWordsStillParse()
    {
        // The level is missing from the name and spaces sit inside the parentheses; the innate
        // text is empty and "Glory 3" is not a rune stat.
        var rune = InventoryRuneReading.Parse("Intangible Rune ( 6 )", "CRI Dmg +11%", "", ["DEF +4 %", "Glory 3", "Accuracy +6%"]);
        var unknown = InventoryRuneReading.Parse("Shiny Stone", "", "", []);

        // A name without "+level" gives level 0.
        Assert.Equal((RuneType.Intangible, 6, 0), (rune.RuneType, rune.Slot, rune.Level));
        Assert.Equal((StatType.CriticalDamage, StatType.None), (rune.Main.StatType, rune.OffStat.StatType));
        // "DEF +4 %" is still a percent stat despite the space, and the unknown "Glory 3" line is
        // skipped.
        Assert.Equal([StatType.DefensePercent, StatType.Accuracy], rune.AddStats.Select(s => s.StatType));
        Assert.Equal((RuneType.None, 0, StatType.None), (unknown.RuneType, unknown.Slot, unknown.Main.StatType));
    }

    [Fact]
    public void WindowsWithoutTheirWordsGiveNothingFound()
    {
        var lost = SRepeatBattleResultReader.Parse(["Defeated", "Battle 3/10", "Mana"]);
        var unknown = SRewardRecognizer.Parse("Reward", "Golden Apple", []);
        var none = SRewardRecognizer.Parse("", "", []);

        // "Defeated" marks a lost battle with no done count (-1) and no currency read.
        Assert.Equal((-1, 0, true), (lost.Done, lost.Currency.Count, lost.IsLostBattle));
        // A reward title with an unknown item name is still found, with type None and a count of 1
        // by default.
        Assert.Equal((true, RewardType.None, 1), (unknown.Found, unknown.Type, unknown.Count));
        Assert.Equal((false, 0), (none.Found, none.Count));
        // A screenshot path with no file makes the recognizer throw IOException instead of
        // returning a not-found value.
        Assert.Throws<IOException>(() => SEnergyRecognizer.Recognize(Path.Combine(Path.GetTempPath(), "none.png"), EEnergyScreen.MainScreen));
    }
}
