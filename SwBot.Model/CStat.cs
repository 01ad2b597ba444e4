using SwBot.Model.Enums;

namespace SwBot.Model;

/// <summary>A substat a rune filter asks for: the stat, its lowest value, and whether the rune must have it.</summary>
public class CStat(StatType type, int value, bool isMandatory)
{
    public StatType Type { get; set; } = type;

    public int Value { get; set; } = value;

    public bool IsMandatory { get; set; } = isMandatory;
}
