using SwBot.Model.Enums;

namespace SwBot.Core.Runes;

/// <summary>
/// One rule of the grind filters: an enabled filter keeps a grind of one of its sets (the list
/// after the leading None; none listed is any set) whose stat has a grade here and whose grade
/// reaches it.
/// </summary>
public class CGrindFilter(bool isEnabled, string name, bool isUseForShop, List<RuneType> runeType, List<CStatGrade> statGrades)
{
    public bool IsEnabled { get; set; } = isEnabled;

    public string Name { get; set; } = name;

    /// <summary>The filter also judges the grinds the shop offers.</summary>
    public bool IsUseForShop { get; set; } = isUseForShop;

    public List<RuneType> RuneType { get; set; } = runeType;

    public List<CStatGrade> StatGrades { get; set; } = statGrades;

    public bool IsGoodGrind(Grind grind)
    {
        if (!IsEnabled || grind.Stat == null)
            return false;
        var sets = RuneType.Where(set => set != Model.Enums.RuneType.None).ToList();
        if (sets.Count > 0 && !sets.Contains(grind.Type))
            return false;
        var min = StatGrades.FirstOrDefault(item => item.Stat == grind.Stat.StatType)?.MinGrade ?? Grade.None;
        return min is >= Grade.Common and <= Grade.Ancient && grind.Grade >= min;
    }
}
