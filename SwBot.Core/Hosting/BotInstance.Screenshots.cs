using GarneRia.Engine.Device;
using OpenCvSharp;

namespace SwBot.Core.Hosting;

public partial class BotInstance
{
    /// <summary>The last screenshot of the device; null before the first.</summary>
    public string? ScreenshotPath => Session.Screens.Last;

    /// <summary>How many timings of screenshots are kept.</summary>
    public int ScreenshotTimingsCapacity => Session.Timings.Capacity;

    /// <summary>Takes a screenshot of the device, which becomes the last one; gives its bytes.</summary>
    public byte[] CaptureScreenshot() => File.ReadAllBytes(Session.DoScreenshot());

    /// <summary>
    /// Makes a picture the last screenshot, kept as PNG whatever it came as.
    /// </summary>
    /// <exception cref="ArgumentException">The bytes are not a picture.</exception>
    public void LoadScreenshot(byte[] image)
    {
        using var picture = Cv2.ImDecode(image, ImreadModes.Unchanged);
        if (picture.Empty())
            throw new ArgumentException("The bytes are not a picture.", nameof(image));
        var path = Session.Screens.NextPath();
        Cv2.ImWrite(path, picture);
        Session.Screens.Commit(path);
    }

    /// <summary>The paths of the last <paramref name="count"/> screenshots, the oldest first.</summary>
    public IReadOnlyList<string> RecentScreenshots(int count) => Session.Screens.Recent(count);

    /// <summary>How long the last <paramref name="count"/> screenshots took, the oldest first.</summary>
    public IReadOnlyList<ScreenshotTiming> RecentScreenshotTimings(int count) => Session.Timings.Recent(count);
}
