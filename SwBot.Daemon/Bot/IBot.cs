using GarneRia.Engine.Device;
using SwBot.Core.Hosting;

namespace SwBot.Daemon;

/// <summary>
/// What the api uses of a bot opened on a device. Each area declares its members in a file of its
/// own; <see cref="Bot"/> gets them all from <see cref="BotInstance"/>.
/// </summary>
public partial interface IBot
{
    /// <summary>The steps of the bot's work.</summary>
    TaskLog Log { get; }

    /// <summary>The last screenshot of the device; null before the first.</summary>
    string? ScreenshotPath { get; }

    int ScreenshotTimingsCapacity { get; }

    IReadOnlyList<ScreenshotTiming> RecentScreenshotTimings(int count);

    IReadOnlyList<string> RecentScreenshots(int count);

    /// <summary>Takes a fresh screenshot, which becomes the last one.</summary>
    byte[] CaptureScreenshot();

    /// <summary>Makes a picture the last screenshot; ArgumentException when it is not one.</summary>
    void LoadScreenshot(byte[] image);

    /// <summary>Works under another profile from now on.</summary>
    void SwitchProfile(Guid profileId);
}
