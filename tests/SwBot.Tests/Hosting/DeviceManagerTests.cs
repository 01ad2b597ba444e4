/*
 * Tests DeviceManager over FakeDevices. FakeDevices records adb commands and connected addresses
 * and can make a session fail to open. The tests cover starting, a device that disappears and
 * returns as the same entry with the same session, reconnecting after a failed session, and
 * binding, closing and reattaching an emulator by its port.
 */
using SwBot.Core.Device;
using SwBot.Core.Hosting;

namespace SwBot.Tests.Hosting;

public class DeviceManagerTests
{
    readonly FakeDevices _fake = new();
    readonly DeviceManager _manager;

    public DeviceManagerTests() => _manager = new DeviceManager(new SwDeviceHost(_fake, _fake), _fake);

    [Fact]
    public void StartFindsTheDevicesAndOpensASessionOnEach()
    {
        _fake.Found.Add(FakeDevices.Device("127.0.0.1:5555"));
        var devices = _manager.Start();
        // Start sends start-server exactly once.
        Assert.Equal("start-server", _fake.Commands.Single());
        var device = Assert.Single(devices);
        Assert.True(device.IsConnected);
        Assert.NotNull(device.Session);
        // The display name comes from FakeDevices' info for that serial.
        Assert.Equal("Name of 127.0.0.1:5555", device.Info.DisplayName);
    }

    [Fact]
    public void AGoneDeviceStaysListedAndComesBackAsTheSameEntry()
    {
        _fake.Found.Add(FakeDevices.Device("a"));
        var device = _manager.Start().Single();
        var session = device.Session;
        _fake.Found.Clear();
        // On refresh the device is missing, so it stays listed but is marked disconnected with an
        // error.
        _manager.Refresh();
        Assert.False(device.IsConnected);
        Assert.NotNull(device.Error);

        _fake.Found.Add(FakeDevices.Device("a"));
        // Refresh with an address connects to it. The returning device reuses the same entry and
        // session.
        _manager.Refresh("10.0.0.1:5555");
        Assert.Same(device, _manager.Devices.Single());
        Assert.True(device.IsConnected);
        Assert.Null(device.Error);
        Assert.Same(session, device.Session);
        Assert.Equal("10.0.0.1:5555", _fake.Connected.Last());
    }

    [Fact]
    public void ASessionThatFailsLeavesTheDeviceNotConnectedUntilAReconnectOpensIt()
    {
        _fake.OpenFails = _ => new IOException("no folder");
        _fake.Found.Add(FakeDevices.Device("127.0.0.1:5565"));
        var device = _manager.Start().Single();
        Assert.False(device.IsConnected);
        Assert.Equal("no folder", device.Error);

        _fake.OpenFails = _ => null;
        _manager.Reconnect(device);
        Assert.True(device.IsConnected);
        Assert.Equal("127.0.0.1:5565", _fake.Connected.Last());
    }

    [Fact]
    public void AnEmulatorIsBoundByItsPortMarkedClosedAndAttachedAgain()
    {
        _fake.Found.Add(FakeDevices.Device("127.0.0.1:5555"));
        _manager.Start();
        // No device listens on port 5600, so binding returns null.
        Assert.Null(_manager.BindEmulator("BlueStacks:Pie64", 5600));
        var device = _manager.BindEmulator("BlueStacks:Pie64", 5555);
        Assert.Equal("BlueStacks:Pie64", device!.EmulatorKey);
        Assert.True(_manager.IsEmulatorOnline(5555));

        // Marking the emulator closed disconnects its adb address and stores the closure on the
        // device.
        _manager.MarkEmulatorClosed(device, new EmulatorClosure(DateTime.UtcNow, false, true), 5555);
        Assert.False(device.IsConnected);
        Assert.NotNull(device.EmulatorClosure);
        Assert.Equal("disconnect 127.0.0.1:5555", _fake.Commands.Last());

        // Attaching by key and port returns the same entry, reconnects it and clears the closure.
        Assert.Same(device, _manager.AttachEmulator("BlueStacks:Pie64", 5555));
        Assert.Equal("127.0.0.1:5555", _fake.Connected.Last());
        Assert.True(device.IsConnected);
        Assert.Null(device.EmulatorClosure);
    }
}
