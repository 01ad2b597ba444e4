using SwBot.Model.Enums;

namespace SwBot.Model;

/// <summary>
/// A build a rune is valued for: a weight from 0 to 1 per substat, per main stat of an even slot
/// and per set. A weight left out is 0. GemSwap lets the best case swap the worst substat for a gem.
/// </summary>
public class CRuneProfile
{
    /// <summary>The slots whose main stat varies.</summary>
    public static readonly int[] EvenSlots = [2, 4, 6];

    private static readonly StatType[] Base =
        [StatType.HpPercent, StatType.AttackPercent, StatType.DefensePercent, StatType.HpFlat, StatType.AttackFlat, StatType.DefenseFlat];

    public string Name { get; set; }

    public bool GemSwap { get; set; }

    public Dictionary<StatType, double> SubstatRatios { get; set; } = [];

    public Dictionary<RuneType, double> SetRatios { get; set; } = [];

    public Dictionary<int, Dictionary<StatType, double>> SlotMainRatios { get; set; } = [];

    public double SubstatRatio(StatType stat) => SubstatRatios.GetValueOrDefault(stat);

    public double MainRatio(StatType stat, int slot) =>
        SlotMainRatios.TryGetValue(slot, out var ratios) ? ratios.GetValueOrDefault(stat) : 0;

    public double SetRatio(RuneType set) => SetRatios.GetValueOrDefault(set);

    /// <summary>The main stats a rune of the slot can have.</summary>
    public static IEnumerable<StatType> MainStatsOfSlot(int slot) => slot switch
    {
        1 => [StatType.AttackFlat],
        3 => [StatType.DefenseFlat],
        5 => [StatType.HpFlat],
        2 => [StatType.SpeedFlat, .. Base],
        4 => [StatType.CriticalRate, StatType.CriticalDamage, .. Base],
        6 => [StatType.Resistance, StatType.Accuracy, .. Base],
        _ => [],
    };

    /// <summary>A profile that weighs every substat, main stat and set at 1.</summary>
    public static CRuneProfile CreateDefault(string name) => new()
    {
        Name = name,
        SubstatRatios = Enum.GetValues<StatType>().Where(stat => stat != StatType.None).ToDictionary(stat => stat, _ => 1.0),
        SetRatios = Enum.GetValues<RuneType>().Where(set => set != RuneType.None).ToDictionary(set => set, _ => 1.0),
        SlotMainRatios = EvenSlots.ToDictionary(slot => slot, slot => MainStatsOfSlot(slot).ToDictionary(stat => stat, _ => 1.0)),
    };
}
