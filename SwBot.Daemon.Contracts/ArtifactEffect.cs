/*
 * Names the effects an artifact can carry, as a closed set numbered by declaration position.
 */
namespace SwBot.Daemon.Contracts;

// An artifact's effect: 33 base types, fixed order.
public enum ArtifactEffect
{
    /// <summary>
    /// Implicit values run from 0 here to 32 at Accuracy, so inserting or reordering a member
    /// shifts the number of every member after it.
    /// </summary>
    DamageDealtOnFire,

    DamageDealtOnWater,

    DamageDealtOnWind,

    DamageDealtOnLight,

    DamageDealtOnDark,

    CritDmg,

    DamageDealtByCounterattack,

    DamageDealtByAttackingTogether,

    BombDamage,

    CritDmgUpToAsTheEnemyHp,

    SingleTargetSkillCritDmgOnYourTurn,

    FirstAttackCritDmg,

    /// <summary>
    /// The received-damage entries (12 to 17) come after the dealt-damage ones (0 to 11).
    /// </summary>
    DamageReceivedFromFire,

    DamageReceivedFromWater,

    DamageReceivedFromWind,

    DamageReceivedFromLight,

    DamageReceivedFromDark,

    CritDmgReceived,

    AtkProportionalToLostHpUpTo,

    DefProportionalToLostHpUpTo,

    SpdProportionalToLostHpUpTo,

    AtkIncreasingEffect,

    DefIncreasingEffect,

    SpdIncreasingEffect,

    AdditionalDamageByOfHp,

    AdditionalDamageByAtk,

    AdditionalDamageByOfDed,

    AdditionalDamageByOfSpd,

    LifeDrain,

    HpWhenRevived,

    AttackBarWhenRevived,

    Recovery,

    Accuracy,
}
