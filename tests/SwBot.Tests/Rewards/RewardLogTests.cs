/*
 * Tests the SQLite-backed reward log by writing rewards through one CRewardLog and reading them
 * back through a second one opened for the same profile. Each test instance points the static
 * AppPaths.DatabasePath at its own temporary folder. Tests in the "AppPaths" collection do not run
 * in parallel, so that path is not changed under a running test. Dispose clears pooled connections
 * before it deletes the folder with the database in it.
 */
using Microsoft.Data.Sqlite;
using SwBot.Core.Paths;
using SwBot.Core.Rewards;
using SwBot.Model;
using SwBot.Model.Enums;

namespace SwBot.Tests.Rewards;

[Collection("AppPaths")]
public sealed class RewardLogTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("rewardlog").FullName;

    /// <summary>
    /// xUnit builds a new instance per test, so every test starts with an empty database.
    /// </summary>
    public RewardLogTests() => AppPaths.DatabasePath = Path.Combine(_folder, "swbot.db");

    public void Dispose()
    {
        // Pooled connections could keep the database file open and make the recursive delete fail.
        SqliteConnection.ClearAllPools();
        Directory.Delete(_folder, true);
    }

    private static CRewardModel Battle(DateTime time, params CRewardDrop[] drops) =>
        new() { DateTime = time, Result = BattleResult.Win, TypeOfFarm = TypeOfFarm.Giant, Drops = [.. drops] };

    [Fact]
    public void The_database_gives_back_what_memory_holds_after_reopening()
    {
        var profile = Guid.NewGuid();
        var screen = Path.Combine(_folder, "screen.png");
        // The content does not matter; only that the log keeps a readable file is checked.
        File.WriteAllBytes(screen, [1, 2, 3]);
        var rune = new Rune { RuneType = RuneType.Violent, Stars = 6, Slot = 2, Main = new Stat { StatType = StatType.SpeedFlat, Value = 7 } };
        var log = new CRewardLog(profile);
        var now = DateTime.UtcNow;
        log.Add(Battle(now.AddMinutes(-2), new CRewardDrop { Type = RewardType.Mana, Count = 900, ScreenPath = screen },
            new CRewardDrop { Type = RewardType.Crystal, Count = 3, ScreenPath = screen }));
        log.Add(Battle(now.AddMinutes(-1), new CRewardDrop { Type = RewardType.Rune, Count = 1, Rune = rune, ScreenPath = screen }));
        var items = log.Items;
        // The source screenshot is gone before reopening, so the later File.Exists checks can pass
        // only on the log's own copy.
        File.Delete(screen);

        var reopened = new CRewardLog(profile);
        // Sequence numbers come back in the same order after reopening, and each is positive.
        Assert.Equal(items.Select(item => item.Seq), reopened.Items.Select(item => item.Seq));
        Assert.All(items, item => Assert.True(item.Seq > 0));
        var second = reopened.Find(items[1].Seq)!;
        Assert.Equal(items[1].DateTime, second.DateTime);
        // The stored time is read back as a UTC DateTime, not as an unspecified or local one.
        Assert.Equal(DateTimeKind.Utc, second.DateTime.Kind);
        Assert.Equal(TypeOfFarm.Giant, second.TypeOfFarm);
        Assert.Equal(StatType.SpeedFlat, second.Drops[0].Rune!.Main.StatType);
        // The drops of a reward read one screenshot: it is kept once, as a file of the log's own.
        var first = reopened.Find(items[0].Seq)!;
        Assert.Equal(first.Drops[0].ScreenPath, first.Drops[1].ScreenPath);
        Assert.Equal(items[0].Drops[1].ScreenPath, first.Drops[1].ScreenPath);
        Assert.True(File.Exists(first.Drops[0].ScreenPath));
        Assert.True(File.Exists(second.Drops[0].ScreenPath));
        // Older gives only the rewards before the given sequence number within the day window,
        // here just the first reward.
        Assert.Equal([items[0].Seq], reopened.Older(items[1].Seq, 31).Select(item => item.Seq));
        // The start bound is inclusive and the end exclusive: ending one tick after the second
        // reward keeps it, while the next line, starting one tick late and ending exactly at the
        // second reward, finds nothing.
        Assert.Equal(items.Select(item => item.Seq), reopened.Between(now.AddMinutes(-2), now.AddMinutes(-1).AddTicks(1)).Select(item => item.Seq));
        Assert.Empty(reopened.Between(now.AddMinutes(-2).AddTicks(1), now.AddMinutes(-1)));
        // Runes finds the rune drop of the giant battle, read back with its type.
        Assert.Equal(RuneType.Violent, Assert.Single(reopened.Runes(7)).RuneType);
        // A log for another profile sees none of these rows.
        Assert.Empty(new CRewardLog(Guid.NewGuid()).Items);
    }

    [Fact]
    public void Old_rewards_stay_in_the_database_within_their_days()
    {
        var profile = Guid.NewGuid();
        var log = new CRewardLog(profile);
        log.Add(Battle(DateTime.UtcNow.AddDays(-10)));
        log.Add(Battle(DateTime.UtcNow.AddDays(-1)));

        var reopened = new CRewardLog(profile);
        // After reopening, Items holds only the reward from a day ago, not the one from ten days
        // ago.
        Assert.Single(reopened.Items);
        Assert.Single(reopened.Older(long.MaxValue, 7));
        // A window of 0 days gives both rewards, while 7 days gives only the recent one.
        Assert.Equal(2, reopened.Older(long.MaxValue, 0).Count);
        Assert.Single(reopened.Times(7));
        // Find still reaches the ten-day-old reward by its sequence number.
        Assert.NotNull(reopened.Find(log.Items[0].Seq));
    }
}
