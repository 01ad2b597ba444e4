using GarneRia.Engine.Vision;
using OpenCvSharp;

namespace SwBot.Core.EventPacks;

/// <summary>Where a sample is on a screenshot: its best score (0 to 1), its centre, and whether it reached the threshold.</summary>
public readonly record struct EventPackMatch(double Score, int CenterX, int CenterY, bool Found);

/// <summary>
/// Finds a sample picture on a screenshot by OpenCV template matching (normalized correlation
/// coefficient). A flat sample (one colour) has no pattern to match and is found nowhere.
/// </summary>
public static class EventPackMatcher
{
    /// <summary>
    /// The best place of the sample on the screenshot, inside the area when one is given (clamped
    /// to the screen). Throws IOException when a file can not be read as a picture.
    /// </summary>
    public static EventPackMatch Find(string shotPath, string samplePath, double threshold, CEventPackArea? area)
    {
        using var shot = MatSample.Load(shotPath);
        using var sample = MatSample.Load(samplePath);
        var at = new Point();
        return MatSample.Match(shot, sample, area is null ? null : new Rect(area.X, area.Y, area.Width, area.Height), ref at) is { } score
            ? new EventPackMatch(score, at.X, at.Y, score >= threshold)
            : default;
    }
}
