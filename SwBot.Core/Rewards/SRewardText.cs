using System.Text.RegularExpressions;
using SwBot.Model;
using SwBot.Model.Enums;

namespace SwBot.Core.Rewards;

/// <summary>English lines that tell what a drop is, for the log and the reward pages.</summary>
public static class SRewardText
{
    /// <summary>One line for the drop: a rune, a grind or an artifact by its grade, set and stats, any other item by its name and count.</summary>
    public static string Format(CRewardDrop drop)
    {
        if (drop.Type == RewardType.Rune && drop.Rune is { } rune)
            return $"{rune.Stars}* {Words(rune.RuneType.ToString())} rune ({rune.Slot}) +{rune.Level} {Format(rune.Main)}";
        if (drop.Type.IsGrind() && drop.Grind is { } grind)
            return $"{grind.Grade} {Words(grind.Type.ToString())} {Words(drop.Type.ToString())}{(grind.Stat is { } stat ? " " + Format(stat) : "")}";
        if (drop.Type == RewardType.Artifact && drop.Artifact is { } artifact)
            return $"{artifact.Grade} {artifact.Type} artifact {Format(artifact.Main)}";
        var name = Words(drop.Type.ToString());
        return drop.Count > 1 ? $"{name} x{drop.Count}" : name;
    }

    /// <summary>A stat as the game writes it, e.g. "ATK +12%".</summary>
    public static string Format(Stat stat)
    {
        var percent = stat.StatType is StatType.HpPercent or StatType.AttackPercent or StatType.DefensePercent or
            StatType.CriticalRate or StatType.CriticalDamage or StatType.Resistance or StatType.Accuracy;
        return $"{Words(stat.StatType.ToString())} +{stat.Value}{(percent ? "%" : "")}";
    }

    /// <summary>"MagicEssenceLow" as "Magic Essence Low".</summary>
    private static string Words(string name) => Regex.Replace(name.Replace('_', ' '), "(?<=[a-z])(?=[A-Z0-9])", " ");
}
