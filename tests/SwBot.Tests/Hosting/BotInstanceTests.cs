/*
 * Tests BotInstance over FakeDevices. Loaded pictures are stored as PNG and bytes that are not a
 * picture are refused. A capture returns the device's next screen as it is and records a timing.
 * Parts are created lazily for each profile and disposed on a profile switch.
 */
using OpenCvSharp;
using SwBot.Core.Device;
using SwBot.Core.Hosting;

namespace SwBot.Tests.Hosting;

public class BotInstanceTests
{
    readonly FakeDevices _fake = new();
    readonly BotInstance _bot;

    public BotInstanceTests()
    {
        _fake.Found.Add(FakeDevices.Device("a"));
        var manager = new DeviceManager(new SwDeviceHost(_fake, _fake), _fake);
        // The manager starts with one device, "a", and the shared instance is built on it.
        _bot = new BotInstance(manager.Start().Single(), Guid.NewGuid());
    }

    [Fact]
    public void ALoadedPictureIsKeptAsPngAndBecomesTheLastScreenshot()
    {
        using var picture = new Mat(72, 128, MatType.CV_8UC3, Scalar.Red);
        // A BMP is loaded, so the check that the stored file is PNG shows it was converted.
        _bot.LoadScreenshot(picture.ImEncode(".bmp"));

        Assert.EndsWith(".png", _bot.ScreenshotPath);
        using var kept = Cv2.ImRead(_bot.ScreenshotPath!);
        // Size is width by height, 128 by 72, while the Mat was built with 72 rows and 128
        // columns.
        Assert.Equal(new Size(128, 72), kept.Size());
        Assert.Equal([_bot.ScreenshotPath!], _bot.RecentScreenshots(5));
    }

    [Fact]
    public void BytesThatAreNotAPictureAreRefusedAndNothingIsKept()
    {
        Assert.Throws<ArgumentException>(() => _bot.LoadScreenshot("not a picture"u8.ToArray()));
        // A refused picture leaves no screenshot path behind.
        Assert.Null(_bot.ScreenshotPath);
    }

    [Fact]
    public void ACapturedScreenshotIsTheNextScreenOfTheDeviceAndIsTimed()
    {
        // These bytes are not an image. Getting them back unchanged shows that the capture passes
        // the screen through without decoding it.
        File.WriteAllBytes(Path.Combine(_fake.Folder, "1.png"), [1, 2, 3]);
        var bot = new BotInstance(new DeviceManager(new SwDeviceHost(_fake, _fake), _fake).Start().Single(), Guid.NewGuid());

        Assert.Equal([1, 2, 3], bot.CaptureScreenshot());
        Assert.Equal([1, 2, 3], File.ReadAllBytes(bot.ScreenshotPath!));
        // One capture leaves exactly one timing.
        Assert.Single(bot.RecentScreenshotTimings(bot.ScreenshotTimingsCapacity));
    }

    sealed class Counted : IDisposable
    {
        public bool Disposed;
        public void Dispose() => Disposed = true;
    }

    sealed class WithPart(DeviceEntry device) : BotInstance(device, Guid.NewGuid())
    {
        /// <summary>
        /// Part calls the factory once and then returns the same object until the profile changes.
        /// </summary>
        public Counted Settings => Part(() => new Counted());
    }

    [Fact]
    public void APartIsMadeOncePerProfileAndLetGoOnASwitch()
    {
        var bot = new WithPart(_bot.Device);
        var first = bot.Settings;
        Assert.Same(first, bot.Settings);

        var profile = Guid.NewGuid();
        // Switching the profile disposes the old part. The next access then builds a new one.
        bot.SwitchProfile(profile);
        Assert.True(first.Disposed);
        Assert.NotSame(first, bot.Settings);
        Assert.Equal(profile, bot.ProfileId);
    }
}
