using OpenCvSharp;
using SwBot.Core.Recognition;
using SwBot.Model.Enums;

namespace SwBot.Core.Rewards;

/// <summary>
/// Reads the currency a victory screen shows (mana, crystals, energy, glory): each by its word, and
/// the number after it on its row.
/// </summary>
public static class SCurrencyRecognizer
{
    /// <summary>The words the screens name each currency by.</summary>
    internal static readonly (RewardType Type, string Word)[] Words =
    [
        (RewardType.Mana, "Mana"),
        (RewardType.Crystal, "Crystal"),
        (RewardType.Energy, "Energy"),
        (RewardType.GloryPoint, "Glory"),
    ];

    /// <summary>The currency a victory screen can show.</summary>
    public static IReadOnlyList<RewardType> CurrencyTypes { get; } = Words.Select(word => word.Type).ToArray();

    /// <summary>The victory screen's part that holds the rewards.</summary>
    private static readonly Rect VictoryRewards = new(0, 80, 1280, 640);

    /// <summary>The arena result screen's part that holds the glory row.</summary>
    private static readonly Rect ArenaResult = new(0, 80, 1280, 640);

    /// <summary>The currency on the victory screenshot at <paramref name="path"/>, in the order of <see cref="CurrencyTypes"/>.</summary>
    public static IReadOnlyList<CRewardDrop> Recognize(string path)
    {
        using Mat screen = SScreenText.Load(path);
        return Parse(SScreenText.Rows(SScreenText.Read(screen, VictoryRewards)), CurrencyTypes);
    }

    /// <summary>The glory of the arena result screenshot at <paramref name="path"/>; null when it has no Glory row.</summary>
    public static CRewardDrop? RecognizeArenaGlory(string path)
    {
        using Mat screen = SScreenText.Load(path);
        return Parse(SScreenText.Rows(SScreenText.Read(screen, ArenaResult)), [RewardType.GloryPoint]).FirstOrDefault();
    }

    /// <summary>A drop for each of <paramref name="types"/> whose word is followed by a number.</summary>
    internal static List<CRewardDrop> Parse(string[] rows, IEnumerable<RewardType> types) =>
        types.Select(type => (type, count: SScreenText.NumberAfter(rows, Words.First(word => word.Type == type).Word)))
            .Where(found => found.count is not null)
            .Select(found => new CRewardDrop { Type = found.type, Count = found.count!.Value })
            .ToList();
}
