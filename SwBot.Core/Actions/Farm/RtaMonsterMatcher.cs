using OpenCvSharp;

namespace SwBot.Core.Actions.Farm;

/// <summary>
/// Tells whether two tiles of the RTA pick grid show the same monster: both pictures are brought
/// to one size in grey and compared by normalised correlation.
/// </summary>
public static class RtaMonsterMatcher
{
    private const int Side = 48;
    private const double Threshold = 0.9;

    public static bool IsSameMonster(byte[] first, byte[] second)
    {
        if (first.AsSpan().SequenceEqual(second))
            return true;
        using var a = Load(first);
        using var b = Load(second);
        if (a.Empty() || b.Empty())
            return false;
        using var result = new Mat();
        Cv2.MatchTemplate(a, b, result, TemplateMatchModes.CCoeffNormed);
        return result.Get<float>(0, 0) >= Threshold;
    }

    private static Mat Load(byte[] png)
    {
        var mat = png.Length == 0 ? new Mat() : Cv2.ImDecode(png, ImreadModes.Grayscale);
        if (!mat.Empty())
            Cv2.Resize(mat, mat, new Size(Side, Side), interpolation: InterpolationFlags.Area);
        return mat;
    }
}
