using SwBot.Core.Actions;
using SwBot.Core.Device;
using SwBot.Core.FarmControl;
using SwBot.Core.Hosting;
using SwBot.Core.Paths;
using SwBot.Model;
using SwBot.Model.Enums;
using SwBot.Tests.Hosting;
using SwBot.Tests.Vision;

namespace SwBot.Tests.Farm;

/// <summary>
/// The farm loop behind the licence check: the bot is built here directly on a stand-in device
/// whose screens are drawn files, as no licence lets the daemon start a farm.
/// </summary>
[Collection("AppPaths")]
public sealed class FarmLoopTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so every field starts fresh.
    /// </summary>
    private readonly FakeDevices _fake = new();
    private readonly Screens _screens = new();
    private readonly string _settings = Directory.CreateTempSubdirectory("swbot-farm").FullName;
    /// <summary>
    /// Set by Open; each test must call Open, because Dispose uses it.
    /// </summary>
    private BotInstance _bot = null!;

    public FarmLoopTests()
    {
        // The saved schedule and the database land here; the first test reads the saved schedule
        // back through CSchedule.Load.
        AppPaths.SettingsFolder = _settings;
        AppPaths.DatabasePath = Path.Combine(_settings, "swbot.db");
        // Exactly one device is found, which Open relies on through Single().
        _fake.Found.Add(FakeDevices.Device("emulator-5554"));
    }

    /// <summary>The bot on a device whose screens are the ones drawn so far.</summary>
    private void Open() =>
        _bot = new BotInstance(new DeviceManager(new SwDeviceHost(_fake, _fake), _fake).Start().Single(), Guid.NewGuid());

    public void Dispose()
    {
        // Stop does not end a running farm at once, so Dispose waits up to 5 s before disposing
        // the bot.
        _bot.Farm.Stop();
        SpinWait.SpinUntil(() => _bot.Farm.Status == ETaskStatus.Stopped, 5000);
        _bot.Dispose();
        (AppPaths.SettingsFolder, AppPaths.DatabasePath) = (null!, null!);
        _screens.Dispose();
    }

    /// <summary>The device's screen <paramref name="name"/>, drawn as the recognizers read it.</summary>
    private void Screen(string name, params (string Text, int X, int Y)[] texts) =>
        File.Copy(_screens.Draw(texts), Path.Combine(_fake.Folder, name + ".png"));

    [Fact]
    public void TheDueRowRunsUntilTheDeviceFailsAndTheFarmStops()
    {
        // Screen 1 shows a reward and screen 2 is blank. The asserts below expect two successful
        // Hall steps, then a failed one, and then the farm stopping by itself.
        Screen("1", ("Reward", 560, 130), ("Mystical Scroll x3", 360, 200));
        Screen("2");
        Open();
        // A Hall row created by the factory farms Hall_Magic, as the assert below checks.
        var row = SActionModelFactory.Create(EActionType.Hall);
        _bot.Schedule.Rows.Add(row);

        _bot.Farm.Start(StartOrigin.Toggle);
        Assert.Equal(ETaskStatus.Running, _bot.Farm.Status);
        Assert.Equal(FarmToggleState.Running, _bot.Farm.GetToggleState());
        // CurrentFarm is set on the farm's own thread, so it is polled.
        Assert.True(SpinWait.SpinUntil(() => _bot.Farm.CurrentFarm is not null, 5000));
        Assert.Equal((EActionType.Hall, TypeOfFarm.Hall_Magic), (_bot.Farm.CurrentFarm!.Kind, (TypeOfFarm)_bot.Farm.CurrentFarm.Place!));
        Assert.True(SpinWait.SpinUntil(() => _bot.Farm.Status == ETaskStatus.Stopped, 20000));

        Assert.Null(_bot.Farm.CurrentFarm);
        Assert.Equal(2, row.RepeatDone);
        // Only screen 1 carries a reward, so two successful runs give one reward, with 3 Mystical
        // Scrolls.
        var reward = Assert.Single(_bot.Rewards.Items);
        Assert.Equal((TypeOfFarm.Hall_Magic, RewardType.MysticalScroll, 3), (reward.TypeOfFarm, reward.Drops[0].Type, reward.Drops[0].Count));
        var steps = _bot.Log.ExportSteps(0);
        Assert.Equal([StepStatus.Succeeded, StepStatus.Succeeded, StepStatus.Failed], steps.Where(step => step.Action == "Hall").Select(step => step.Status));
        // The live schedule marks the row Failed, while the copy saved under the profile keeps
        // RepeatDone at 2.
        Assert.Equal(ScheduleRowState.Failed, _bot.ReadSchedule().Rows.Single().State);
        Assert.Equal(2, CSchedule.Load(_bot.ProfileId).Rows.Single().RepeatDone);
    }

    [Fact]
    public void ARewardOfAKindWithNoPlaceCarriesItsKindAndItsRuneIsJudgedByTheFilters()
    {
        // Two reward screens, each with a different rune set and one substat.
        Screen("1", ("Reward", 560, 130), ("+3 Swift Rune (2)", 350, 200), ("SPD +7", 350, 260));
        Screen("2", ("Reward", 560, 130), ("+3 Violent Rune (4)", 350, 200), ("HP +5%", 350, 260));
        Open();
        // The filter keeps Swift runes. The asserts expect the Swift rune to be kept under the
        // filter name "Swift" and the Violent rune to be sold with no filter name.
        _bot.RuneFilters.RuneFilters = [new(true, "Swift", 0, [], [RuneType.Swift], [], Grade.None, 0, [], StatType.None, StatType.None,
            EPowerUpIntervals.None, 0, false, false)];
        // WorldBoss has no place to choose, so its rewards carry TypeOfFarm.World_Boss.
        _bot.Schedule.Rows.Add(SActionModelFactory.Create(EActionType.WorldBoss));

        _bot.Farm.Start(StartOrigin.Toggle);
        Assert.True(SpinWait.SpinUntil(() => _bot.Farm.Status == ETaskStatus.Stopped, 20000));

        Assert.Equal([(TypeOfFarm.World_Boss, RuneType.Swift, false, "Swift"), (TypeOfFarm.World_Boss, RuneType.Violent, true, "")],
            _bot.Rewards.Items.Select(reward => (reward.TypeOfFarm, reward.Drops[0].Rune!.RuneType, reward.Drops[0].IsSold, string.Join(",", reward.Drops[0].NameFilter!))));
    }

    [Fact]
    public void StopEndsARunningFarmAndAnIdleOneAtOnce()
    {
        Screen("1");
        Screen("2");
        Open();
        // On an idle farm, Stop takes effect at once.
        _bot.Farm.Stop();
        Assert.Equal(ETaskStatus.Stopped, _bot.Farm.Status);
        // With the main row turned off, the toggle reports Disabled.
        _bot.Schedule.Main.IsTurnedOn = false;
        Assert.Equal(FarmToggleState.Disabled, _bot.Farm.GetToggleState());
        _bot.Schedule.Main.IsTurnedOn = true;
        _bot.Farm.Start(StartOrigin.Toggle);
        // With no rows in the schedule, the started farm reaches the Main interlude.
        Assert.True(SpinWait.SpinUntil(() => _bot.Farm.Interlude == FarmInterlude.Main, 5000));
        _bot.Farm.Stop();
        // Stopping a running farm only leaves Running at first; Stopped follows within 5 s.
        Assert.NotEqual(ETaskStatus.Running, _bot.Farm.Status);
        Assert.True(SpinWait.SpinUntil(() => _bot.Farm.Status == ETaskStatus.Stopped, 5000));
        // The farm's stop cancels no screenshot after it.
        Assert.NotEmpty(_bot.CaptureScreenshot());

        var steps = _bot.Log.ExportSteps(0);
        // The last logged step is the stop message, and no step in the log failed.
        Assert.Equal("The farm is stopped.", steps[^1].Message);
        Assert.DoesNotContain(steps, step => step.Status == StepStatus.Failed);
    }
}
