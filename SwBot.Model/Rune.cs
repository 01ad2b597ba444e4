using SwBot.Model.Enums;

namespace SwBot.Model;

/// <summary>A rune as the game shows it: set, stars, slot (0 when not known), level, main stat,
/// innate stat (OffStat, None when it has none) and up to four substats.</summary>
public class Rune
{
    public RuneType RuneType { get; set; }

    public int Stars { get; set; }

    public int Slot { get; set; }

    public int Level { get; set; }

    public Stat Main { get; set; }

    public Stat OffStat { get; set; } = new();

    public List<Stat> AddStats { get; set; } = [];

    /// <summary>The grade as read; None when it was not read.</summary>
    public Grade Grade { get; set; } = Grade.None;

    /// <summary>
    /// The grade told by the number of substats: none is Common, four is Legend. The game adds a
    /// substat on power-ups while a rune has fewer than four, so this is the grade of a rune at +0
    /// and at most the true grade of a rune powered up.
    /// </summary>
    public Grade GradeByStats() =>
        Grade.Common + (AddStats ?? []).Count(stat => stat != null && stat.StatType != StatType.None);
}
