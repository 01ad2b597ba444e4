using SwBot.Model.Enums;

namespace SwBot.Model;

/// <summary>
/// One rule of the rune filters: the runes it keeps. An empty list (slots, sets past the leading
/// None, main stats), MinimumGrade None, PowerUpIntervals None and MinimumEfficiency 0 put no
/// bound. Stars is the fewest stars kept. A predictive filter also keeps a rune that would pass
/// with the best rolls left to it (SwBot.Core.Services.CRuneFilters.Check says how).
/// </summary>
public class CRuneFilter
{
    public CRuneFilter() { }

    /// <summary>The two stat arguments after the substats are kept nowhere: callers pass None.</summary>
    public CRuneFilter(bool isEnabled, string name, int stars, int[] slots, RuneType[] types, StatType[] mainProperties,
        Grade minimumGrade, int countGoodProperties, CStat[] properties, StatType unused1, StatType unused2,
        EPowerUpIntervals powerUpIntervals, int minimumEfficiency, bool isUseForShop, bool isPredictiveFilter)
    {
        IsEnabled = isEnabled;
        Name = name;
        Stars = stars;
        Slots = slots;
        Types = types;
        MainProperties = mainProperties;
        MinimumGrade = minimumGrade;
        CountGoodProperties = countGoodProperties;
        Properties = properties;
        PowerUpIntervals = powerUpIntervals;
        MinimumEfficiency = minimumEfficiency;
        IsUseForShop = isUseForShop;
        IsPredictiveFilter = isPredictiveFilter;
    }

    public bool IsEnabled { get; set; }

    public string Name { get; set; }

    public int Stars { get; set; }

    public int[] Slots { get; set; } = [];

    /// <summary>The sets kept, after a leading None.</summary>
    public RuneType[] Types { get; set; } = [];

    public StatType[] MainProperties { get; set; } = [];

    public Grade MinimumGrade { get; set; } = Grade.None;

    /// <summary>How many of <see cref="Properties"/> a rune must have at their values.</summary>
    public int CountGoodProperties { get; set; }

    public CStat[] Properties { get; set; } = [];

    public EPowerUpIntervals PowerUpIntervals { get; set; }

    /// <summary>The lowest efficiency in percent (SwBot.Core.Runes.CEfficiencyCalculator).</summary>
    public int MinimumEfficiency { get; set; }

    /// <summary>The filter also judges the runes the shop offers.</summary>
    public bool IsUseForShop { get; set; }

    public bool IsPredictiveFilter { get; set; }
}
