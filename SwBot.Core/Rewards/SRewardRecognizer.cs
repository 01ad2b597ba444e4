using System.Text.RegularExpressions;
using OpenCvSharp;
using SwBot.Core.Recognition;
using SwBot.Model;
using SwBot.Model.Enums;

namespace SwBot.Core.Rewards;

/// <summary>What the reward window shows: a plain reward ("Item") or a rune ("Rune").</summary>
public sealed class RewardRecognition
{
    public const string ItemKind = "Item";
    public const string RuneKind = "Rune";

    /// <summary>Whether a reward window was read at all.</summary>
    public bool Found { get; init; }
    public string Kind { get; init; } = ItemKind;
    public string Title { get; init; } = "";
    public string Name { get; init; } = "";
    public int Count { get; init; }
    public RewardType Type { get; init; }
    public string Description { get; init; } = "";
    public Rune? Rune { get; init; }
}

/// <summary>
/// Reads the reward window: its title, then the name row ("Mystical Scroll x3" or a rune's name),
/// then the description, or the rune's stats in the rows of a rune's panel.
/// </summary>
public static class SRewardRecognizer
{
    private static readonly Rect TitleRow = new(340, 90, 600, 50);
    /// <summary>The name row's top-left corner: where the rune's panel starts for a rune.</summary>
    private static readonly Point Panel = new(340, 160);
    private static readonly Rect NameRow = new(340, 160, 600, 50);
    private static readonly Rect Body = new(340, 220, 600, 300);

    private static readonly Regex CountPattern = new(@"\s*[xX×]\s*(\d[\d,.]*)\s*$", RegexOptions.Compiled);
    private static readonly Regex RuneName = new(@"\bRune\s*\(\s*\d\s*\)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    public static RewardRecognition Recognize(string path)
    {
        using Mat screen = SScreenText.Load(path);
        string title = SScreenText.Read(screen, TitleRow).Replace('\n', ' ');
        string name = SScreenText.Read(screen, NameRow).Replace('\n', ' ');
        if (RuneName.IsMatch(name))
        {
            InventoryRuneReading rune = InventoryRuneReading.Read(screen, Panel, name);
            return new RewardRecognition
            {
                Found = true, Kind = RewardRecognition.RuneKind, Title = title, Name = name, Count = 1,
                Type = RewardType.Rune, Description = string.Join(" ", new[] { rune.MainText, rune.InnateText }.Concat(rune.SubTexts)).Trim(),
                Rune = rune.Rune,
            };
        }
        return Parse(title, name, SScreenText.Rows(SScreenText.Read(screen, Body)));
    }

    /// <summary>
    /// A plain reward: the count after an x at the end of the name (1 without it), the type whose
    /// name is the name without spaces (None when no type has it).
    /// </summary>
    internal static RewardRecognition Parse(string title, string nameRow, string[] body)
    {
        Match count = CountPattern.Match(nameRow);
        string name = (count.Success ? nameRow[..count.Index] : nameRow).Trim();
        RewardType type = Enum.GetValues<RewardType>().FirstOrDefault(t => string.Equals(t.ToString(), Regex.Replace(name, @"[^A-Za-z0-9]", ""), StringComparison.OrdinalIgnoreCase));
        return new RewardRecognition
        {
            Found = title.Length > 0 || name.Length > 0,
            Title = title.Trim(),
            Name = name,
            Count = count.Success ? SScreenText.Number(count.Groups[1].Value) ?? 1 : name.Length > 0 ? 1 : 0,
            Type = type,
            Description = string.Join(" ", body),
        };
    }
}
