/*
 * Stands in for device discovery, session opening and the adb controller at once, so hosting tests
 * set which devices appear and which fail to open, then check what was asked. Discover logs each
 * connection string, null included, in Connected and returns a copy of Found; adb commands only go
 * to Commands, with stopping and starting the server logged as "kill-server" and "start-server".
 */
using GarneRia.Engine.Device;
using SwBot.Core.Device;

namespace SwBot.Tests.Hosting;

/// <summary>Devices for the hosting tests: a catalog that gives what a test sets, screens from a folder.</summary>
sealed class FakeDevices : ISwDeviceCatalog, ISwDeviceSessionFactory, IAdbController
{
    /// <summary>
    /// Sessions opened here read their screens from this folder; nothing in this class deletes it.
    /// </summary>
    public readonly string Folder = Directory.CreateTempSubdirectory("swbot-hosting").FullName;
    public List<SwDeviceInfo> Found { get; } = [];
    public List<string?> Connected { get; } = [];
    public List<string> Commands { get; } = [];
    /// <summary>
    /// Gives the exception Open throws for a device, or null to let it open.
    /// </summary>
    public Func<SwDeviceInfo, Exception?> OpenFails { get; set; } = _ => null;

    public static SwDeviceInfo Device(string serial) =>
        new(new DeviceDescriptor(new Info(serial), "Maker", "Model", "Name of " + serial));

    public IReadOnlyList<SwDeviceInfo> Discover(string? connectionString = null)
    {
        Connected.Add(connectionString);
        return Found.ToList();
    }

    public SwDeviceSession Open(SwDeviceInfo device) =>
        OpenFails(device) is { } error ? throw error : new SwDeviceSession(device.Device.Info, Folder);

    public IReadOnlyList<IDeviceInfo> GetDevices() => Found.Select(device => device.Device.Info).ToList();
    public IAdbTargeted GetAdbTargeted(IDeviceInfo deviceInfo) => throw new NotSupportedException();
    public void RunCommand(string command) => Commands.Add(command);
    public void StopServer() => Commands.Add("kill-server");
    public void StartServer() => Commands.Add("start-server");
    public void Shutdown() { }
    public void Restart() { }
    public void ConnectEmulators() { }

    sealed record Info(string Serial) : IDeviceInfo
    {
        public string DeviceString => Serial;
        /// <summary>
        /// The port is the text after the last colon: "host:5555" gives 5555, and a serial with no
        /// numeric tail gives -1.
        /// </summary>
        public int Port => int.TryParse(Serial.Split(':').Last(), out var port) ? port : -1;
        public DeviceState State => DeviceState.Online;
        public bool IsSameDeviceByPort(int adbPort) => Port == adbPort;
        public bool IsEmulatorConsole => false;
        public string EmulatorAddress => Serial;
    }
}
