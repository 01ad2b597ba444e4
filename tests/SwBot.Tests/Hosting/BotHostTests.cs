/*
 * Runs the bot host against FakeAdb. The constructor replaces the static application folder and
 * the CAdbController instance and writes a grey screen, and Dispose puts them back. The first test
 * starts the host with two devices, captures a screen, starts a farm, stops the host and checks
 * that the server was told. The second test has the licence enforcer stop a running farm when no
 * licence is had. The Alone collection disables parallel runs because these statics belong to the
 * whole process.
 */
using GarneRia.Engine.Device;
using Microsoft.Extensions.Logging.Abstractions;
using OpenCvSharp;
using SwBot.Core.Actions;
using SwBot.Core.FarmControl;
using SwBot.Core.Hosting;
using SwBot.Core.Paths;
using SwBot.Core.Remoting;
using RemotingData;
using SwBot.Daemon;
using SwBot.Model;
using SwBot.Tests.Device;

namespace SwBot.Tests.Hosting;

/// <summary>The stand-in adb, the adb controller and the application folder are the process's own: this runs alone.</summary>
[CollectionDefinition(Alone, DisableParallelization = true)]
public sealed class AloneCollection
{
    public const string Alone = "Alone";
}

/// <summary>
/// The host behind the licence check, built here as the daemon's starter builds it for a signed-in
/// account, over the stand-in adb: no licence is had, so no farm may run past the licence's check.
/// </summary>
[Collection(AloneCollection.Alone)]
public sealed class BotHostTests : IDisposable
{
    /// <summary>
    /// FakeAdb lists two devices, on ports 5555 and 5565.
    /// </summary>
    readonly FakeAdb _adb = new("127.0.0.1:5555\tdevice", "127.0.0.1:5565\tdevice");
    /// <summary>
    /// The original folder and server user are kept so that Dispose can restore them.
    /// </summary>
    readonly string _folder = AppPaths.LocalApplicationFolder;
    readonly IUser _server = RemotingCore.User;

    public BotHostTests()
    {
        AppPaths.LocalApplicationFolder = Path.Combine(_adb.State, "app");
        // CAdbController.Instance now points at FakeAdb's executable, so all device calls go
        // through it.
        CAdbController.Instance = new CAdbController(FakeAdb.AdbPath, []);
        using var screen = new Mat(720, 1280, MatType.CV_8UC3, Scalar.Gray);
        // "1.png" is the screen that screencap returns, and the test compares its bytes later.
        screen.SaveImage(Path.Combine(_adb.Screens, "1.png"));
    }

    public void Dispose()
    {
        RemotingCore.User = _server;
        // The controller is cleared before the folder is restored and the adb folders are removed.
        CAdbController.Instance = null!;
        AppPaths.LocalApplicationFolder = _folder;
        _adb.Dispose();
    }

    [Fact]
    public void TheStarterFindsTheDevicesAndStopWaitsForTheFarmsThenTellsTheServer()
    {
        // ClosingServer wraps the real user service to record the CloseInstance call.
        var server = new ClosingServer(RemotingCore.User);
        RemotingCore.User = server;
        var starter = new BotHostStarter(NullLogger<BotHostStarter>.Instance, EmulatorInstances.ForCurrentPlatform(_adb.CopyBluestacks()));
        var host = starter.Start(new CUser { Nickname = "tester" });
        // No licence has been fetched for this account.
        Assert.Null(host.LastLicense);
        Assert.Equal([("127.0.0.1:5555", "Main"), ("127.0.0.1:5565", "Second")],
            host.Devices.Devices.Where(d => d.IsConnected).Select(d => (d.Serial, d.Info.Device.DisplayName)));
        // Every device, connected or not, gets its own instance with a new profile id.
        foreach (var device in host.Devices.Devices)
            host.Add(new BotInstance(device, Guid.NewGuid()));
        var bot = host.Instances[0];

        Assert.Equal(File.ReadAllBytes(Path.Combine(_adb.Screens, "1.png")), bot.CaptureScreenshot());
        bot.FarmController.Start(StartOrigin.Toggle);
        // The farm starts asynchronously. The test waits up to 10 seconds for a current farm to
        // appear.
        Assert.True(SpinWait.SpinUntil(() => bot.FarmController.CurrentFarm is not null, 10000));

        // Stop must wait for the farm to reach Stopped and must tell the server, even though the
        // server call throws.
        starter.Stop(host);
        Assert.Equal(ETaskStatus.Stopped, bot.FarmController.Status);
        Assert.Contains(_adb.Commands(), command => command.EndsWith("screencap -p /sdcard/screen.png"));
        // Told once, though the server failed.
        Assert.Equal([host.User], server.Closed);
    }

    [Fact]
    public void WithoutALicenceTheHostStopsTheFarmsThatRun()
    {
        // NoEmulatorInstances means no emulator configuration is read.
        var host = new BotHostStarter(NullLogger<BotHostStarter>.Instance, NoEmulatorInstances.Instance).Start(new CUser { Nickname = "tester" });
        var bot = new BotInstance(host.Devices.Devices[0], Guid.NewGuid());
        host.Add(bot);
        bot.FarmController.Start(StartOrigin.Toggle);
        var stopped = 0;
        // The handler records the count that the enforcer reports.
        host.Enforcer.FarmsStopped += (_, count) => stopped = count;

        // Enforce returns the number of farms it stopped, here the single running one.
        Assert.Equal(1, host.Enforcer.Enforce());
        Assert.Equal(1, stopped);
        Assert.True(SpinWait.SpinUntil(() => bot.FarmController.Status == ETaskStatus.Stopped, 10000));
        // The host is disposed here because this test does not go through the starter's Stop.
        host.Dispose();
    }

    /// <summary>The licence server stand-in, but that it counts the accounts it is told of and then fails.</summary>
    sealed class ClosingServer(IUser server) : IUser
    {
        public readonly List<CUser> Closed = [];
        public string RegisterNewUser(string nickname, string passwordHash, string hardwareId) => server.RegisterNewUser(nickname, passwordHash, hardwareId);
        public string GetTokenForTelegram(User user, string hardwareId) => server.GetTokenForTelegram(user, hardwareId);
        public CUserServerInfo GetUserInfo(User user) => server.GetUserInfo(user);
        public CLicense GetLicense(CUser user) => server.GetLicense(user);
        public void CloseInstance(CUser user)
        {
            // The user is recorded before the throw, so the test can check that Stop made exactly
            // one call and survived the failure.
            Closed.Add(user);
            throw new IOException("The server is gone.");
        }
    }
}
