/*
 * Starts a bot host with no adb and no real devices. A catalog reports one fixed developer device,
 * sessions read screens from a Device folder under the developer folder, and an adb controller
 * accepts only server start and stop. Stop disposes the host that Start returned.
 */
using GarneRia.Engine.Device;
using SwBot.Model;
using SwBot.Core.Device;
using SwBot.Core.Hosting;
using SwBot.Core.Licensing;

namespace SwBot.Daemon;

public sealed class DeveloperHostStarter : IHostStarter
{
    public BotHost Start(CUser user)
    {
        var root = Path.Combine(DeveloperMode.Folder, "Device");
        // CreateDirectory does nothing when the folder already exists, so repeated starts reuse
        // the same screens folder.
        Directory.CreateDirectory(root);
        DeveloperMode.UseOwnProfile();
        var manager = new DeviceManager(new SwDeviceHost(new Catalog(), new Sessions(root)), new NoAdb());
        manager.Start();

        return new BotHost(user, null, manager, new CLicenseManager(user));
    }

    public void Stop(BotHost host) => host.Dispose();

    sealed class Catalog : ISwDeviceCatalog
    {
        /// <summary>
        /// Discover ignores the connection string and always returns this single shared instance.
        /// </summary>
        static readonly SwDeviceInfo Device = new(new DeviceDescriptor(new CAdbDeviceInfo("developer\tdevice"), "SW Bot", "Developer", "Developer device"));

        public IReadOnlyList<SwDeviceInfo> Discover(string? connectionString = null) => [Device];
    }

    sealed class Sessions(string screens) : ISwDeviceSessionFactory
    {
        /// <summary>
        /// Every session gets the same screens folder, whichever device is opened.
        /// </summary>
        public SwDeviceSession Open(SwDeviceInfo device) => new(device.Device.Info, screens);
    }

    sealed class NoAdb : IAdbController
    {
        /// <summary>
        /// Only server start and stop are accepted, as no-ops; every other member throws
        /// NotSupportedException.
        /// </summary>
        public void StopServer() { }
        public void StartServer() { }
        public IReadOnlyList<IDeviceInfo> GetDevices() => throw NotUsed();
        public IAdbTargeted GetAdbTargeted(IDeviceInfo deviceInfo) => throw NotUsed();
        public void RunCommand(string command) => throw NotUsed();
        public void Shutdown() => throw NotUsed();
        public void Restart() => throw NotUsed();
        public void ConnectEmulators() => throw NotUsed();

        static NotSupportedException NotUsed() => new("The developer daemon does not use adb.");
    }
}
