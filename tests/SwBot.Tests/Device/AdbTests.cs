/*
 * Drives the adb layer (device discovery, screenshots, input, app processes, adb errors and the
 * parsing of adb devices lines) against FakeAdb, which is given the lines adb devices prints and
 * records each command it receives. Commands() reads that record back, each line starting with the
 * serial it targets or "-" for a command without one. Session builds a DeviceSession over
 * phone-1:7001 for the tests that go through it. The FakeAdb collection keeps these tests from
 * running alongside the others that use it.
 */
using GarneRia.Engine.Device;

namespace SwBot.Tests.Device;

[Collection(FakeAdb.Collection)]
public sealed class AdbTests
{
    private static CAdbController Controller() => new(FakeAdb.AdbPath, []);

    [Fact]
    public void Discovery_lists_the_devices_that_are_not_offline_with_their_names()
    {
        // The offline device is dropped; emulator-5554 is named "Main" because its adb port is
        // 5555, the port the name was registered for.
        using var adb = new FakeAdb("phone-1:7001\tdevice", "emulator-5554\tdevice", "gone:7003\toffline");
        var names = new CBluestacksSettings();
        names.AddDisplayNameForPort(5555, "Main");

        // The address given to Discover is connected and listed after the devices adb already
        // knew.
        var found = new DeviceDiscovery(Controller(), names).Discover("phone-2:7002");

        Assert.Equal(
            ["phone-1:7001 StandIn Phone phone-1:7001", "emulator-5554 Main", "phone-2:7002 StandIn Phone phone-2:7002"],
            found.Select(device => device.Serial + " " + device.DisplayName));
        // The console's own address is tried, and refused as nothing listens there.
        Assert.Contains("- connect 127.0.0.1:5555", adb.Commands());
    }

    [Fact]
    public void A_screenshot_lands_in_the_buffer_with_its_timing()
    {
        using var adb = new FakeAdb("phone-1:7001\tdevice");
        // The two screens are served one per capture, a.png first.
        File.WriteAllBytes(Path.Combine(adb.Screens, "a.png"), [1, 2, 3]);
        File.WriteAllBytes(Path.Combine(adb.Screens, "b.png"), [4, 5]);
        var session = Session(adb);

        var first = session.DoScreenshot();
        var second = session.DoScreenshot();

        Assert.Equal([1, 2, 3], File.ReadAllBytes(first));
        Assert.Equal([4, 5], File.ReadAllBytes(second));
        Assert.Equal(second, session.Screens.Last);
        Assert.Equal(2, session.Timings.Count);
        // Each capture records one timing, whose total includes the capture time and so can't be
        // below it.
        Assert.True(session.Timings.Last!.Value.TotalMs >= session.Timings.Last.Value.CaptureMs);
        // A third capture returns the bytes of a.png again.
        Assert.Equal([1, 2, 3], session.Adb.GetRawScreenshot());
    }

    [Fact]
    public void Taps_keys_and_text_reach_the_device()
    {
        using var adb = new FakeAdb("phone-1:7001\tdevice");
        var session = Session(adb);

        // Click sends one tap, Touch with a count of 2 sends two, then one key and one text: five
        // input lines.
        session.Click(100, 200, 0);
        session.Adb.Touch(300, 400, 2);
        session.SendBack(0);
        session.SendText("it's me");

        var input = adb.Commands().Where(line => line.StartsWith("phone-1:7001 shell input")).ToList();
        Assert.Equal(5, input.Count);
        // A tap is a swipe that stays on a point jittered by up to 10 pixels; Touch sends it count times.
        foreach (var (line, x, y) in new[] { (0, 100, 200), (1, 300, 400), (2, 300, 400) })
        {
            var tap = input[line].Split(' ');
            // A line reads "serial shell input swipe x y x y ...", so tap[3] is "swipe" and the
            // end point tap[6], tap[7] equals the start tap[4], tap[5].
            Assert.Equal(("swipe", tap[4], tap[5]), (tap[3], tap[6], tap[7]));
            // A tap aimed at x 100 lands anywhere from 90 to 109.
            Assert.InRange(int.Parse(tap[4]), x - 10, x + 9);
            Assert.InRange(int.Parse(tap[5]), y - 10, y + 9);
        }
        // Back is Android key code 4.
        Assert.Equal("phone-1:7001 shell input keyevent 4", input[3]);
        // The text is single-quoted for the shell, its apostrophe written as '\'' and its space as
        // %s, which input text turns back into a space.
        Assert.Equal("phone-1:7001 shell input text 'it'\\''s%sme'", input[4]);
    }

    [Fact]
    public void The_app_shows_running_after_its_start_and_stopped_after_its_kill()
    {
        using var adb = new FakeAdb("phone-1:7001\tdevice");
        var device = new CDeviceController(new CAdbDeviceInfo("phone-1:7001\tdevice"), Controller(), adb.State);

        Assert.False(device.IsProcessActive("com.game.app"));
        // The start goes through am start on the package's .SubActivity, as the recorded commands
        // show.
        device.StartAppProcess("com.game.app");
        Assert.True(device.IsProcessActive("com.game.app"));
        Assert.Equal("com.game.app", device.FindProcessNameByPrefix("com.game"));
        device.KillAppProcess("com.game.app");
        Assert.False(device.IsProcessActive("com.game.app"));
        Assert.Contains("phone-1:7001 shell am start 'com.game.app/.SubActivity'", adb.Commands());
    }

    [Fact]
    public void An_adb_that_is_missing_or_hangs_gives_the_adb_errors()
    {
        using var adb = new FakeAdb("phone-1:7001\tdevice");
        // An adb path with no file behind it throws AdbException.
        Assert.Throws<AdbException>(() => CAdb.New(Path.Combine(adb.State, "no-adb")).GetDevices());

        // The delay written here makes FakeAdb answer later than the 300 ms timeout below, which
        // throws AdbTimeoutException.
        File.WriteAllText(Path.Combine(adb.State, "delay"), "5");
        Assert.Throws<AdbTimeoutException>(() => CAdb.New(FakeAdb.AdbPath).RunCommand("devices", TimeSpan.FromMilliseconds(300)));
    }

    [Fact]
    public void A_line_of_adb_devices_gives_serial_state_and_port()
    {
        // A serial without a port gives port -1 and is no emulator console.
        var developer = new CAdbDeviceInfo("developer\tdevice");
        Assert.Equal(("developer", DeviceState.Online, -1, false), (developer.Serial, developer.State, developer.Port, developer.IsEmulatorConsole));

        var console = new CAdbDeviceInfo("emulator-5554\toffline");
        Assert.Equal((5555, true, "127.0.0.1:5555", DeviceState.Offline), (console.Port, console.IsEmulatorConsole, console.EmulatorAddress, console.State));
        Assert.True(console.IsSameDeviceByPort(5555));

        Assert.Equal(DeviceState.NoPermissions, new CAdbDeviceInfo("0123\tno permissions (user not in plugdev)").State);
        Assert.Equal(5565, new CAdbDeviceInfo("127.0.0.1:5565\tunauthorized").Port);
    }

    /// <summary>
    /// The device's work folder lies inside the FakeAdb state folder, deleted with it.
    /// </summary>
    private static DeviceSession Session(FakeAdb adb) =>
        new(new DeviceControllerProxy(new CAdbDeviceInfo("phone-1:7001\tdevice"), Controller(), Path.Combine(adb.State, "work")),
            new ActionCancellation());
}
