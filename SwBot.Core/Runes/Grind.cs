using SwBot.Model;
using SwBot.Model.Enums;

namespace SwBot.Core.Runes;

/// <summary>A grindstone or an enchanted gem: its set, the stat it gives (null when not read) and its grade.</summary>
public class Grind
{
    public RuneType Type { get; set; }

    public Stat? Stat { get; set; }

    public Grade Grade { get; set; } = Grade.None;
}

/// <summary>The lowest grade a grind of the stat is kept at; None keeps no grind of it.</summary>
public class CStatGrade(StatType stat, Grade minGrade)
{
    public StatType Stat { get; set; } = stat;

    public Grade MinGrade { get; set; } = minGrade;
}
