namespace SwBot.Model.Enums;

/// <summary>
/// A stat of a rune or an artifact. The names are written to files as they stand, so each
/// meaning has one member; None is an empty or absent stat.
/// </summary>
public enum StatType
{
    None = 0,
    HpFlat,
    HpPercent,
    AttackFlat,
    AttackPercent,
    DefenseFlat,
    DefensePercent,
    SpeedFlat,
    CriticalRate,
    CriticalDamage,
    Resistance,
    Accuracy,
}
