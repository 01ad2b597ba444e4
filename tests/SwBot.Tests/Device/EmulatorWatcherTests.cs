using GarneRia.Engine.Device;
using Microsoft.Extensions.Logging.Abstractions;
using OpenCvSharp;
using SwBot.Core.Actions;
using SwBot.Core.Device;
using SwBot.Core.FarmControl;
using SwBot.Core.Hosting;
using SwBot.Core.Licensing;
using SwBot.Core.Paths;
using SwBot.Core.Settings;
using SwBot.Daemon;
using SwBot.Model;
using SwBot.Tests.Hosting;

namespace SwBot.Tests.Device;

/// <summary>
/// The watcher over the stand-in BlueStacks and adb, with a host built here (behind the licence check).
/// </summary>
[Collection(AloneCollection.Alone)]
public sealed class EmulatorWatcherTests
{
    [Fact]
    public async Task A_started_emulator_gets_its_bot_and_its_farm_stops_when_the_emulator_closes()
    {
        // Disposed at the end of the method, after the finally block, so the state folder outlives
        // the emulator stop and the folder restore.
        using var adb = new FakeAdb();
        // AppPaths.LocalApplicationFolder is process-wide, so its value is kept here and put back
        // in finally.
        var folder = AppPaths.LocalApplicationFolder;
        AppPaths.LocalApplicationFolder = Path.Combine(adb.State, "app");
        // A 1280x720 gray three-channel image is saved as screen "1.png", so the device has
        // something to return when it is captured.
        using (var screen = new Mat(720, 1280, MatType.CV_8UC3, Scalar.Gray))
            screen.SaveImage(Path.Combine(adb.Screens, "1.png"));
        // The install is copied because starting, stopping and enabling adb can rewrite its files.
        var emulators = EmulatorInstances.ForCurrentPlatform(adb.CopyBluestacks());
        emulators.EnableAdb(emulators.List()[0]);
        var controller = new CAdbController(FakeAdb.AdbPath, []);
        // The same controller serves discovery, sessions and the device manager, so all three see
        // the same adb.
        var devices = new DeviceManager(new SwDeviceHost(
            new AdbDeviceCatalog(new DeviceDiscovery(controller, new CBluestacksSettings(emulators))),
            new AdbDeviceSessions(controller, Path.Combine(adb.State, "work"))), controller);
        var user = new CUser();
        using var host = new BotHost(user, null, devices, new CLicenseManager(user));
        var runtime = new DaemonRuntime();
        // The watcher reaches the host only through the runtime, so the host must be marked
        // running before the watcher acts.
        runtime.SetRunning(host);
        var profiles = new OneProfile();
        // One OneProfile goes to both HostBots and the watcher, so both resolve the same profile
        // for the device.
        var watcher = new EmulatorWatcher(emulators, runtime, new HostBots(runtime, profiles), profiles, NullLogger<EmulatorWatcher>.Instance);

        // An unknown key is refused before anything starts. A known key returns Done before the
        // emulator is up, which is why the next step polls.
        Assert.Equal(EmulatorCommandStatus.UnknownEmulator, await watcher.StartAsync("BlueStacks:None"));
        Assert.Equal(EmulatorCommandStatus.Done, await watcher.StartAsync("BlueStacks:Main"));
        try
        {
            // Waits up to 5 s for the first instance to report running.
            Assert.True(SpinWait.SpinUntil(() => emulators.List()[0].IsRunning, 5000));
            await watcher.CheckAsync(CancellationToken.None);
            // One check pass starts the attach; this waits for it to finish before the devices and
            // instances are read.
            await watcher.AttachingDoneAsync();
            var device = Assert.Single(devices.Devices);
            Assert.Equal(("127.0.0.1:5555", "BlueStacks:Main", "Main", true),
                (device.Serial, device.EmulatorKey, device.Info.Device.DisplayName, device.IsConnected));
            var bot = Assert.Single(host.Instances);
            // A farm has to be running for the closure record to report FarmStopped as true.
            bot.FarmController.Start(StartOrigin.Toggle);

            // Closed by itself, not by a command: the next pass stops the farm and marks it so.
            emulators.Stop(emulators.List()[0]);
            // The emulator was stopped directly rather than through the watcher, so the closure is
            // recorded with ByHand false.
            await watcher.CheckAsync(CancellationToken.None);
            Assert.Equal((false, true, false), (device.EmulatorClosure!.ByHand, device.EmulatorClosure.FarmStopped, device.IsConnected));
            // The farm sees the stop between two actions; a screenshot of the gone device is retried 10 s later.
            Assert.True(SpinWait.SpinUntil(() => bot.FarmController.Status == ETaskStatus.Stopped, 30000));
        }
        finally
        {
            // Runs even when an assert fails, so no emulator is left running for later tests.
            emulators.Stop(emulators.List()[0]);
            AppPaths.LocalApplicationFolder = folder;
        }
    }

    /// <summary>Every device works under the one profile.</summary>
    sealed class OneProfile : IProfiles
    {
        /// <summary>
        /// A new Guid per test instance; every serial gets this same profile.
        /// </summary>
        readonly SettingsProfile _profile = new(Guid.NewGuid(), "Main");
        public SettingsProfile? Current(string serial) => _profile;
        public IReadOnlyList<SettingsProfile> Items() => [_profile];
        public ProfileCreateResult Create(string name, Guid? copyFrom, out SettingsProfile created) => throw new NotSupportedException();
        public ProfileRenameResult Rename(Guid id, string newName, out SettingsProfile renamed) => throw new NotSupportedException();
        public ProfileDeleteResult Delete(Guid id) => throw new NotSupportedException();
        public void Assign(string serial, Guid profileId) => throw new NotSupportedException();
        public IReadOnlyDictionary<Guid, string> Holders() => new Dictionary<Guid, string>();
        public void Release(string serial) { }
    }
}
