using System.Drawing;
using System.Text.RegularExpressions;
using GarneRia.Engine.Vision.Ocr;
using GarneRia.Engine.Vision.RapidOcr;
using OpenCvSharp;
using Rect = OpenCvSharp.Rect;

namespace SwBot.Core.Recognition;

/// <summary>
/// What the recognizers share: the one OCR engine, reading a region of a screenshot, and the
/// rules for numbers and words on the rows of text it gives back.
/// </summary>
internal static class SScreenText
{
    /// <summary>The engine every recognizer reads with; its models load at the first reading.</summary>
    public static readonly IOcrEngine Engine = new RapidOcrEngine(null);

    /// <summary>A number, with or without separators of thousands (12,345 / 12.345 / 12 345).</summary>
    private static readonly Regex NumberPattern = new(@"\d{1,3}(?:[,.' ]\d{3})+(?!\d)|\d+", RegexOptions.Compiled);

    /// <summary>The screenshot at <paramref name="path"/>; IOException when it can not be read.</summary>
    public static Mat Load(string path)
    {
        Mat screen = Cv2.ImRead(path, ImreadModes.Color);
        if (!screen.Empty()) return screen;
        screen.Dispose();
        throw new IOException($"The screenshot '{path}' can not be read.");
    }

    /// <summary>The text in <paramref name="region"/> of the screen (the part of it on the screen).</summary>
    public static string Read(Mat screen, Rect region, string whitelist = "", OcrPageMode mode = OcrPageMode.Auto)
    {
        region = region.Intersect(new Rect(0, 0, screen.Width, screen.Height));
        if (region.Width <= 0 || region.Height <= 0) return "";
        using Mat part = new Mat(screen, region).Clone();
        part.GetArray(out Vec3b[] pixels);
        var image = new Color[region.Width, region.Height];
        for (int y = 0; y < region.Height; y++)
            for (int x = 0; x < region.Width; x++)
            {
                Vec3b p = pixels[y * region.Width + x];
                image[x, y] = Color.FromArgb(p.Item2, p.Item1, p.Item0);
            }
        return Engine.Recognize(image, whitelist, mode);
    }

    /// <summary>The rows of a text the engine gave, trimmed, empty ones left out.</summary>
    public static string[] Rows(string text) =>
        text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    /// <summary>The first number of the text, separators of thousands dropped; null when there is none.</summary>
    public static int? Number(string text)
    {
        Match match = NumberPattern.Match(text);
        return match.Success && int.TryParse(Regex.Replace(match.Value, @"\D", ""), out int value) ? value : null;
    }

    /// <summary>
    /// The text after the first whole <paramref name="word"/> (any case) on a row, or, when nothing
    /// follows it there, the next row; null when no row holds the word.
    /// </summary>
    public static string? After(string[] rows, string word)
    {
        var pattern = new Regex($@"\b{Regex.Escape(word)}\b", RegexOptions.IgnoreCase);
        for (int i = 0; i < rows.Length; i++)
        {
            Match match = pattern.Match(rows[i]);
            if (!match.Success) continue;
            string rest = rows[i][(match.Index + match.Length)..].Trim();
            return rest.Length > 0 || i + 1 == rows.Length ? rest : rows[i + 1];
        }
        return null;
    }

    /// <summary>The number after <paramref name="word"/> (see <see cref="After"/>); null when either is missing.</summary>
    public static int? NumberAfter(string[] rows, string word) => After(rows, word) is string rest ? Number(rest) : null;
}
