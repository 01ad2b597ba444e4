/*
 * Runs the developer recognition routes end to end. Each test draws a synthetic screen, uploads it
 * as the bot's screenshot, calls the recognize or identify routes, and files the readings as test
 * cases. The cases go to a temporary test-data folder named through the Daemon:TestData setting,
 * and each route appends a row to its JSON file. Once another screen is shown, filing the old
 * readings is refused with 409 Conflict. Reading the blank screen then returns not-found values.
 */
using System.Net;
using System.Net.Http.Json;
using OpenCvSharp;
using SwBot.Daemon.Contracts;
using SwBot.Tests.Infra;

namespace SwBot.Tests.Vision;

/// <summary>The developer's readings of the last screenshot, and its filing as a test case, through the daemon's Program.</summary>
[Collection("AppPaths")]
public sealed class RecognitionRouteTests : DeveloperRouteTests
{
    /// <summary>
    /// Owns the folder of drawn screen images, deleted in Dispose after the base class has cleaned
    /// up.
    /// </summary>
    private readonly Screens _screens = new();
    /// <summary>
    /// Empty until Open sets it to the developer route prefix of the opened instance.
    /// </summary>
    private string _url = "";

    /// <summary>
    /// Creates the test-data folder under Folder and hands its full path to the daemon through
    /// configuration, so filed cases land where Filed reads them.
    /// </summary>
    public RecognitionRouteTests() => Settings["Daemon:TestData"] = Directory.CreateDirectory(TestData).FullName;

    public override void Dispose()
    {
        base.Dispose();
        _screens.Dispose();
    }

    private string TestData => Path.Combine(Folder, "testdata");

    /// <summary>Waits for the developer bot to open and makes its routes the ones called.</summary>
    private async Task Open() => _url = $"/api/instances/{(await Developer()).Id}/developer/";

    /// <summary>
    /// Uploads the image file to the instance's screenshot route, found by replacing "developer/"
    /// in the prefix with "screenshot", and expects 204.
    /// </summary>
    private async Task Show(string screen) => Assert.Equal(HttpStatusCode.NoContent,
        (await Client.PutAsync(_url.Replace("developer/", "screenshot"), new ByteArrayContent(File.ReadAllBytes(screen)))).StatusCode);

    /// <summary>
    /// Posts an empty JSON object when a route needs no body, serialized with the base class's Json
    /// options.
    /// </summary>
    private Task<HttpResponseMessage> Post(string route, object? body = null) => Client.PostAsJsonAsync(_url + route, body ?? new { }, Json);

    private async Task<T> Read<T>(string route, object? body = null) => await Ok<T>(await Post(route, body));

    /// <summary>Files the case, checks its screenshot is saved and its row, with <paramref name="row"/>, is in <paramref name="file"/>.</summary>
    private async Task Filed(string route, object body, string file, string row)
    {
        var added = await Read<RuneTestAddedDto>(route, body);
        Assert.True(File.Exists(Path.Combine(added.Folder, added.File)));
        string text = File.ReadAllText(Path.Combine(TestData, file));
        // Count is 1 because each file starts with only this case; the file must name the saved
        // screenshot and contain the expected row text.
        Assert.Equal((1, true, true), (added.Count, text.Contains(added.File), text.Contains(row)));
    }

    /// <summary>
    /// Formats drops as "Type Count" pairs joined by commas, so two drop lists can be compared as
    /// one string.
    /// </summary>
    private static string Drops(IEnumerable<CurrencyDropDto> drops) => string.Join(", ", drops.Select(d => $"{d.Type} {d.Count}"));

    [Fact]
    public async Task AVictoryScreenIsReadByEachRouteAndFiledOnce()
    {
        await Open();
        // One screen carries the text for every reader: energy "87/120", the reward title and
        // item, the repeat-battle count, two currencies and a sell price.
        await Show(_screens.Draw(("87/120", 560, 50), ("Reward", 560, 130), ("Mystical Scroll x3", 360, 200),
            ("Repeat Battle 10/10", 360, 300), ("Mana 12,000", 360, 380), ("Glory 25", 360, 440), ("Sell 12,345", 500, 520)));

        var reward = await Read<RecognizeRewardDto>("recognize-reward");
        var currency = await Read<RecognizeCurrencyDto>("recognize-currency");
        var battle = await Read<RecognizeRepeatBattleDto>("recognize-repeat-battle");
        var energy = await Read<RecognizeEnergyDto>("recognize-energy", new RecognizeEnergyRequest(EnergyScreen.MainScreen));
        var price = await Read<RecognizePriceDto>("recognize-price", new RecognizePriceRequest(PriceScreen.RuneDropSell));
        var glory = await Read<RecognizeArenaGloryDto>("recognize-arena-glory");
        // The item's name is "Mystical Scroll", its count 3 comes from "x3", and its type is the
        // name without the space.
        Assert.Equal((true, "Reward", "Mystical Scroll", 3, "MysticalScroll"), (reward.Found, reward.Title, reward.Name, reward.Count, reward.Type));
        // "Mana 12,000" is read as 12000 and "Glory 25" as GloryPoint 25, while "10/10" gives 10
        // battles done and not a lost battle.
        Assert.Equal(("Mana 12000, GloryPoint 25", 10, false), (Drops(currency.Drops), battle.Done, battle.IsLostBattle));
        // The repeat-battle result reads the same currencies as the victory reader, energy takes
        // the 87 before the slash, and the price drops the comma from 12,345.
        Assert.Equal((Drops(currency.Drops), 87, 12345, 25), (Drops(battle.Currency), energy.Energy, price.Price, glory.Glory));

        // The reward's screenshot id serves the reward, currency and repeat-battle cases, while
        // energy, price and glory carry the ids their own readings returned.
        string shot = reward.ScreenshotId!;
        var cases = new (string Route, object Body, string File, string Row)[]
        {
            ("reward-tests", new AddRewardTestRequest(shot, "Item", "Mystical Scroll", 3, "MysticalScroll", null), "RewardRecognizer/rewards.json", "\"Count\": 3, \"Type\": \"MysticalScroll\""),
            ("currency-tests", new AddCurrencyTestRequest(shot, currency.Drops), "VictoryCurrency/currency.json", "{\"Mana\": 12000, \"GloryPoint\": 25}"),
            ("repeat-battle-tests", new AddRepeatBattleTestRequest(shot, 10, battle.Currency, false), "RepeatBattle_ResultScreen/repeatbattle.json", "\"Done\": 10"),
            ("energy-tests", new AddEnergyTestRequest(energy.ScreenshotId, EnergyScreen.MainScreen, 87), "ResourceRecognition/MainScreenLastEnergy/energy.json", "\"Energy\": 87}"),
            ("price-tests", new AddPriceTestRequest(price.ScreenshotId, PriceScreen.RuneDropSell, 12345), "Prices/RuneDrop/prices.json", "\"Price\": 12345}"),
            ("arena-glory-tests", new AddArenaGloryTestRequest(glory.ScreenshotId, 25), "ArenaResultGlory/glory.json", "\"Glory\": 25}"),
        };
        // Each case is filed once, each into its own scenario file.
        foreach (var (route, body, file, row) in cases)
            await Filed(route, body, file, row);

        // Another screen is shown: the old readings are not filed, and nothing is read on it.
        await Show(_screens.Draw());
        // All six requests refer to the screenshot that has been replaced, so each is refused with
        // 409.
        foreach (var (route, body, _, _) in cases)
            Assert.Equal(HttpStatusCode.Conflict, (await Post(route, body)).StatusCode);
        Assert.False((await Read<RecognizeRewardDto>("recognize-reward")).Found);
        Assert.Empty((await Read<RecognizeCurrencyDto>("recognize-currency")).Drops);
        // -1 is how these readers report a number they did not find.
        Assert.Equal(-1, (await Read<RecognizeRepeatBattleDto>("recognize-repeat-battle")).Done);
        Assert.Equal(-1, (await Read<RecognizeEnergyDto>("recognize-energy", new RecognizeEnergyRequest(EnergyScreen.MainScreen))).Energy);
        Assert.Equal(-1, (await Read<RecognizePriceDto>("recognize-price", new RecognizePriceRequest(PriceScreen.RuneDropSell))).Price);
        Assert.Equal(-1, (await Read<RecognizeArenaGloryDto>("recognize-arena-glory")).Glory);
    }

    [Fact]
    public async Task ARuneOfTheInventoryIsIdentifiedAndFiledOnce()
    {
        await Open();
        // Before any screenshot is shown, the identify route answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await Post("identify-inventory-rune")).StatusCode);
        string shot = _screens.Draw(("+12 Swift Rune (2)", 670, 180), ("SPD +15", 670, 240), ("HP +120", 670, 290),
            ("ATK +5%", 670, 340), ("CRI Rate +4%", 670, 390));
        using (Mat screen = Cv2.ImRead(shot))
        {
            // Five filled circles side by side above the name, which the reading counts as five
            // stars.
            for (int star = 0; star < 5; star++)
                Cv2.Circle(screen, new Point(680 + star * 30, 120), 10, new Scalar(0, 215, 255), -1);
            screen.SaveImage(shot);
        }
        await Show(shot);

        var read = await Read<IdentifyRuneDto>("identify-inventory-rune");
        var rune = read.Rune;
        // The name text gives the set, slot 2 from the parentheses and level 12 from the "+12".
        Assert.Equal(("+12 Swift Rune (2)", "Swift", 2, 12, 5), (read.NameText, rune.Set, rune.Slot, rune.Level, rune.Stars));
        // The first stat line is the main stat, the second the innate one, and the rest are
        // substats, with a percent flag where the text had "%".
        Assert.Equal(["SPD 15", "HP 120", "ATK 5%", "CRI Rate 4%"],
            new[] { rune.Main, rune.Innate! }.Concat(rune.Subs).Select(s => $"{s.Name} {s.Value}{(s.Percent ? "%" : "")}"));

        // The request repeats the readings as typed values: set, slot, stars, level, main and
        // innate stats, then the substats.
        var request = new AddRuneTestRequest(read.ScreenshotId, RuneSet.Swift, 2, 5, 12, new(RuneStatKind.Spd, 15),
            new(RuneStatKind.Hp, 120), [new(RuneStatKind.AtkPercent, 5), new(RuneStatKind.CritRate, 4)]);
        // Filing is checked by the rune type written into the row.
        await Filed("inventory-rune-tests", request, "RunesInventory/runes.json", "\"RuneType\": \"Swift\"");

        await Show(_screens.Draw());
        Assert.Equal(HttpStatusCode.Conflict, (await Post("inventory-rune-tests", request)).StatusCode);
        // On the blank screen no set is recognized and the set reads "None".
        Assert.Equal("None", (await Read<IdentifyRuneDto>("identify-inventory-rune")).Rune.Set);
    }
}
