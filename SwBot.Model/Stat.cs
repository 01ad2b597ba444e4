using SwBot.Model.Enums;

namespace SwBot.Model;

/// <summary>One stat of a rune or an artifact: what it raises and by how much.</summary>
public class Stat
{
    public StatType StatType { get; set; }

    public int Value { get; set; }
}
