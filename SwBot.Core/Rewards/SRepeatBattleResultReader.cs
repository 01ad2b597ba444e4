using System.Text.RegularExpressions;
using OpenCvSharp;
using SwBot.Core.Recognition;
using SwBot.Model.Enums;

namespace SwBot.Core.Rewards;

/// <summary>What the window of Repeat Battle shows at its end.</summary>
public sealed class CRepeatBattleResult
{
    /// <summary>The runs done, from the n/m counter; -1 when the window has no counter.</summary>
    public int Done { get; init; } = -1;

    public IReadOnlyList<CRewardDrop> Currency { get; init; } = [];

    /// <summary>Whether the window tells of a lost battle.</summary>
    public bool IsLostBattle { get; init; }
}

/// <summary>Reads the window of Repeat Battle: the runs done, the currency won, and a defeat.</summary>
public static class SRepeatBattleResultReader
{
    /// <summary>The window, on the 1280x720 screen.</summary>
    private static readonly Rect Window = new(160, 60, 960, 600);

    /// <summary>The word on the counter's row.</summary>
    private const string CounterWord = "Repeat";

    /// <summary>Words of a lost battle.</summary>
    private static readonly Regex Defeat = new(@"\b(Defeat|Defeated|Failed)\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    private static readonly Regex Counter = new(@"(\d+)\s*/\s*\d+", RegexOptions.Compiled);

    /// <summary>The currency the window can show.</summary>
    public static IReadOnlyList<RewardType> CurrencyTypes => SCurrencyRecognizer.CurrencyTypes;

    public static CRepeatBattleResult Recognize(string path)
    {
        using Mat screen = SScreenText.Load(path);
        return Parse(SScreenText.Rows(SScreenText.Read(screen, Window)));
    }

    internal static CRepeatBattleResult Parse(string[] rows)
    {
        Match counter = Counter.Match(SScreenText.After(rows, CounterWord) ?? "");
        return new CRepeatBattleResult
        {
            Done = counter.Success ? int.Parse(counter.Groups[1].Value) : -1,
            Currency = SCurrencyRecognizer.Parse(rows, CurrencyTypes),
            IsLostBattle = rows.Any(Defeat.IsMatch),
        };
    }
}
