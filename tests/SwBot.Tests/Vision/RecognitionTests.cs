using OpenCvSharp;
using SwBot.Core.Device;
using SwBot.Core.Hosting;
using SwBot.Core.Recognition;
using SwBot.Core.Rewards;
using SwBot.Model.Enums;
using SwBot.Tests.Hosting;

namespace SwBot.Tests.Vision;

public class RecognitionTests
{
    [Fact]
    public void EnergyPriceAndGloryAreReadFromTheirPlacesOnADrawnScreen()
    {
        using var screens = new Screens();
        string shot = screens.Draw(("87/120", 560, 50), ("Glory x 25", 500, 300), ("Sell 12,345", 500, 500));
        string blank = screens.Draw();

        Assert.Equal(87, SEnergyRecognizer.Recognize(shot, EEnergyScreen.MainScreen));
        Assert.Equal(12345, SPriceRecognizer.Recognize(shot, EPriceScreen.RuneDrop));
        Assert.Equal(25, SCurrencyRecognizer.RecognizeArenaGlory(shot)?.Count);
        Assert.Null(SCurrencyRecognizer.RecognizeArenaGlory(blank));
        Assert.Throws<IOException>(() => SEnergyRecognizer.Recognize(Path.Combine(screens.Folder, "none.png"), EEnergyScreen.MainScreen));
    }

    [Fact]
    public void RewardWindowAndRepeatBattleAreReadFromDrawnScreens()
    {
        using var screens = new Screens();
        var item = SRewardRecognizer.Recognize(screens.Draw(("Reward", 560, 130), ("Mystical Scroll x3", 360, 200), ("Summons a monster", 360, 280)));
        var battle = SRepeatBattleResultReader.Recognize(screens.Draw(("Repeat Battle 10/10", 400, 150), ("Mana 12,000", 400, 300), ("Crystal 3", 400, 380)));

        Assert.Equal((true, "Item", "Reward", "Mystical Scroll", 3, RewardType.MysticalScroll, "Summons a monster"),
            (item.Found, item.Kind, item.Title, item.Name, item.Count, item.Type, item.Description));
        Assert.Equal(10, battle.Done);
        Assert.Equal("Mana 12000, Crystal 3", string.Join(", ", battle.Currency.Select(d => $"{d.Type} {d.Count}")));
        Assert.False(battle.IsLostBattle);
    }

    [Fact]
    public void TheBotReadsTheInventoryRuneOfItsLastScreenshot()
    {
        using var screens = new Screens();
        var devices = new FakeDevices();
        devices.Found.Add(FakeDevices.Device("a"));
        var bot = new BotInstance(new DeviceManager(new SwDeviceHost(devices, devices), devices).Start().Single(), Guid.NewGuid());
        Assert.Null(bot.ReadInventoryRune());

        string shot = screens.Draw(("+12 Swift Rune (2)", 670, 180), ("SPD +15", 670, 240), ("HP +120", 670, 290),
            ("ATK +5%", 670, 340), ("CRI Rate +4%", 670, 390));
        using (Mat screen = Cv2.ImRead(shot))
        {
            for (int star = 0; star < 5; star++)
                Cv2.Circle(screen, new Point(680 + star * 30, 120), 10, new Scalar(0, 215, 255), -1);
            screen.SaveImage(shot);
        }

        bot.LoadScreenshot(File.ReadAllBytes(shot));
        var reading = bot.ReadInventoryRune()!;
        var rune = reading.Rune;

        Assert.Equal("+12 Swift Rune (2)", reading.NameText);
        Assert.Equal((RuneType.Swift, 2, 12, 5), (rune.RuneType, rune.Slot, rune.Level, rune.Stars));
        Assert.Equal((StatType.SpeedFlat, 15, StatType.HpFlat, 120), (rune.Main.StatType, rune.Main.Value, rune.OffStat.StatType, rune.OffStat.Value));
        Assert.Equal("AttackPercent 5, CriticalRate 4", string.Join(", ", rune.AddStats.Select(s => $"{s.StatType} {s.Value}")));
    }

    [Fact]
    public void NumbersAreReadWithTheirSeparatorsAndSlashes()
    {
        Assert.Equal(87, SEnergyRecognizer.Parse("87 / 120"));
        Assert.Equal(-1, SEnergyRecognizer.Parse("87120"));
        Assert.Equal(12345, SPriceRecognizer.Parse("Sell 12.345", "Sell"));
        Assert.Equal(12345, SPriceRecognizer.Parse("12 345 Sell", "Sell"));
        Assert.Equal(900, SPriceRecognizer.Parse("Rune\nSell\n900", "Sell"));
        Assert.Equal(-1, SPriceRecognizer.Parse("Buy 900", "Sell"));
        Assert.Equal(-1, SPriceRecognizer.Parse("Sell", "Sell"));
    }

    [Fact]
    public void RuneTextsWithoutLevelOrWithUnknownWordsStillParse()
    {
        var rune = InventoryRuneReading.Parse("Intangible Rune ( 6 )", "CRI Dmg +11%", "", ["DEF +4 %", "Glory 3", "Accuracy +6%"]);
        var unknown = InventoryRuneReading.Parse("Shiny Stone", "", "", []);

        Assert.Equal((RuneType.Intangible, 6, 0), (rune.RuneType, rune.Slot, rune.Level));
        Assert.Equal((StatType.CriticalDamage, StatType.None), (rune.Main.StatType, rune.OffStat.StatType));
        Assert.Equal([StatType.DefensePercent, StatType.Accuracy], rune.AddStats.Select(s => s.StatType));
        Assert.Equal((RuneType.None, 0, StatType.None), (unknown.RuneType, unknown.Slot, unknown.Main.StatType));
    }

    [Fact]
    public void WindowsWithoutTheirWordsGiveNothingFound()
    {
        var lost = SRepeatBattleResultReader.Parse(["Defeated", "Battle 3/10", "Mana"]);
        var unknown = SRewardRecognizer.Parse("Reward", "Golden Apple", []);
        var none = SRewardRecognizer.Parse("", "", []);

        Assert.Equal((-1, 0, true), (lost.Done, lost.Currency.Count, lost.IsLostBattle));
        Assert.Equal((true, RewardType.None, 1), (unknown.Found, unknown.Type, unknown.Count));
        Assert.Equal((false, 0), (none.Found, none.Count));
    }
}
