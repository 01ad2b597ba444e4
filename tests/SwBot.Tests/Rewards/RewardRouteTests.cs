/*
 * Drives the daemon's reward, day-statistics and activity routes in developer mode. After
 * Developer() brings up the bot, the test adds three rewards directly to the bot's reward log
 * around the start of the current game day. It then reads them back over HTTP. Day boundaries come
 * from a GameDayRule built from the bot's own settings, so the expectations follow whatever day
 * mode those settings select.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.Extensions.DependencyInjection;
using SwBot.Core.Hosting;
using SwBot.Core.Rewards;
using SwBot.Core.Stats;
using SwBot.Daemon;
using SwBot.Daemon.Contracts;
using SwBot.Model;
using SwBot.Model.Enums;
using SwBot.Tests.Infra;

namespace SwBot.Tests.Rewards;

/// <summary>The routes of rewards, day statistics and activity, through the daemon's Program in developer mode.</summary>
[Collection("AppPaths")]
public sealed class RewardRouteTests : DeveloperRouteTests
{
    /// <summary>
    /// Sends a GET and hands the response to the base class's Ok overload, which yields the
    /// deserialized body.
    /// </summary>
    private async Task<T> Ok<T>(string url) => await Ok<T>(await Client.GetAsync(url));

    [Fact]
    public async Task RewardsAreReadByPageScreenGameDayAndDate()
    {
        await Developer();
        var runtime = Factory.Services.GetRequiredService<DaemonRuntime>();
        // Single also asserts that the developer host runs exactly one device.
        var device = runtime.Host!.Devices.Devices.Single();
        var bot = Factory.Services.GetRequiredService<IBots>().TryGet(device)!;
        var url = $"/api/instances/{device.Id:N}";

        // Yesterday's world boss, then today's world boss (with a screen) and a giant battle that dropped a rune.
        var rule = GameDayRule.From(bot.MainSettings);
        // Today is the game day by the rule, which need not be the UTC calendar date.
        var today = rule.DayOf(DateTimeOffset.UtcNow);
        var start = rule.StartOf(today).UtcDateTime;
        var screen = Path.Combine(Folder, "reward.png");
        File.WriteAllBytes(screen, [137, 80, 78, 71]);
        var rune = new Rune { RuneType = RuneType.Swift, Stars = 6, Slot = 2, Main = new Stat { StatType = StatType.SpeedFlat, Value = 7 } };
        CRewardModel Battle(DateTime time, TypeOfFarm place, CRewardDrop drop) =>
            new() { DateTime = time, TypeOfFarm = place, Result = BattleResult.Win, Drops = [drop] };
        // An hour before the day's start, so this reward belongs to yesterday.
        bot.Rewards.Add(Battle(start.AddHours(-1), TypeOfFarm.World_Boss, new CRewardDrop { Type = RewardType.Mana, Count = 100 }));
        bot.Rewards.Add(Battle(start.AddSeconds(1), TypeOfFarm.World_Boss, new CRewardDrop { Type = RewardType.Mana, Count = 900, ScreenPath = screen }));
        // Ten minutes after the previous reward, which gives today's 10 minutes of activity.
        bot.Rewards.Add(Battle(start.AddMinutes(10).AddSeconds(1), TypeOfFarm.Giant, new CRewardDrop { Type = RewardType.Rune, Count = 1, Rune = rune }));
        var seqs = bot.Rewards.Items.Select(reward => reward.Seq).ToList();

        // afterSeq gives the rewards newer than the first one, and TopSeq is the newest sequence
        // number.
        var newer = await Ok<RewardPageDto>($"{url}/rewards?afterSeq={seqs[0]}");
        Assert.Equal(seqs[2], newer.TopSeq);
        Assert.Equal(seqs[1..], newer.Rewards.Select(reward => reward.Seq));
        // The giant battle's drop comes back as a rune item that keeps its slot, 2.
        Assert.Equal((RewardItem.Rune, 2), (newer.Rewards[1].Drops[0].Item, newer.Rewards[1].Drops[0].Rune!.Slot));
        // beforeSeq gives the rewards older than the third one, oldest first.
        var older = await Ok<RewardPageDto>($"{url}/rewards?beforeSeq={seqs[2]}");
        Assert.Equal(seqs[..2], older.Rewards.Select(reward => reward.Seq));

        // The screen route returns the stored screenshot byte for byte.
        Assert.Equal(await File.ReadAllBytesAsync(screen), await Client.GetByteArrayAsync($"{url}/rewards/{seqs[1]}/screen"));
        // A reward whose drop has no screenshot answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await Client.GetAsync($"{url}/rewards/{seqs[2]}/screen")).StatusCode);

        var stats = await Ok<List<DayStatsDto>>($"{url}/day-stats");
        // Three days, newest first: today and yesterday each hold one world boss, the day before
        // none.
        Assert.Equal([(today, 1), (today.AddDays(-1), 1), (today.AddDays(-2), 0)], stats.Select(day => (day.Date, day.WorldBoss)));

        var activity = await Ok<List<ActivityDayDto>>($"{url}/activity");
        // Activity lists days oldest first: yesterday has one reward and no work, today two
        // rewards 10 minutes apart.
        Assert.Equal([new(today.AddDays(-1), 1, 0), new(today, 2, 10)], activity);
        var day = await Ok<ActivityDayDetailsDto>($"{url}/activity/{today:yyyy-MM-dd}");
        // The day's detail lists today's two rewards, not yesterday's.
        Assert.Equal(seqs[1..], day.Rewards.Select(reward => reward.Seq));
        // A date that does not match the yyyy-MM-dd form answers 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await Client.GetAsync($"{url}/activity/{today:yyyy-M-d}x")).StatusCode);
    }
}
