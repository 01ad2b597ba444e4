using OpenCvSharp;

namespace SwBot.Core.Recognition;

/// <summary>A screen with a price on a button: a dropped rune's sell value, or a shop item's price.</summary>
public enum EPriceScreen
{
    RuneDrop,
    Shops,
}

/// <summary>Reads the mana price shown with the Sell or Buy word of a screen.</summary>
public static class SPriceRecognizer
{
    /// <summary>Where each screen shows its price, and the word the price stands by.</summary>
    private static readonly Dictionary<EPriceScreen, (Rect Region, string Word)> Anchors = new()
    {
        [EPriceScreen.RuneDrop] = (new Rect(240, 360, 800, 320), "Sell"),
        [EPriceScreen.Shops] = (new Rect(0, 80, 1280, 640), "Buy"),
    };

    /// <summary>The price on the screenshot at <paramref name="path"/>, or -1 when none is read.</summary>
    public static int Recognize(string path, EPriceScreen screen)
    {
        using Mat shot = SScreenText.Load(path);
        var (region, word) = Anchors[screen];
        return Parse(SScreenText.Read(shot, region), word);
    }

    /// <summary>
    /// The number on the row of the word, after it or before it, or else on the next row;
    /// -1 without the word or a number.
    /// </summary>
    internal static int Parse(string text, string word)
    {
        string[] rows = SScreenText.Rows(text);
        if (SScreenText.NumberAfter(rows, word) is int after) return after;
        string? row = rows.FirstOrDefault(r => SScreenText.After([r], word) is not null);
        return row is null ? -1 : SScreenText.Number(row) ?? -1;
    }
}
