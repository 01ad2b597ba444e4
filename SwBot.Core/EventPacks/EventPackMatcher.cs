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
        using var shot = Read(shotPath);
        using var sample = Read(samplePath);

        var region = new Rect(0, 0, shot.Width, shot.Height);
        if (area is not null) region &= new Rect(area.X, area.Y, area.Width, area.Height);
        if (region.Width < sample.Width || region.Height < sample.Height) return default;

        Cv2.MeanStdDev(sample, out _, out var deviation);
        if (deviation.Val0 + deviation.Val1 + deviation.Val2 < 1e-3) return default;

        using var part = new Mat(shot, region);
        using var scores = new Mat();
        Cv2.MatchTemplate(part, sample, scores, TemplateMatchModes.CCoeffNormed);
        // A flat part of the screen divides by zero: such places score nothing.
        Cv2.PatchNaNs(scores, 0);
        Cv2.MinMaxLoc(scores, out _, out double score, out _, out Point at);
        return new EventPackMatch(score, region.X + at.X + sample.Width / 2, region.Y + at.Y + sample.Height / 2, score >= threshold);
    }

    private static Mat Read(string path)
    {
        var mat = Cv2.ImRead(path, ImreadModes.Color);
        if (!mat.Empty()) return mat;
        mat.Dispose();
        throw new IOException($"'{path}' can not be read as a picture.");
    }
}
