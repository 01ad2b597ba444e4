namespace SwBot.Daemon.Contracts;

/// <summary>
/// Outcome of a battle.
/// </summary>
public enum RewardResult
{
    None = 0,
    Victory = 1,
    Defeat = 2,
    Draw = 3,
    Unexpected = 4,
    Escape = 5,
    Raid = 6,
}

/// <summary>
/// Kind of a reward item.
/// </summary>
public enum RewardItem
{
    None = 0,
    Rune,
    Grindstone,
    EnchantedGem,
    Artifact,
    Monster1Star,
    Monster2Star,
    Monster3Star,
    Monster4Star,
    Monster5Star,
    UnknownScroll,
    MysticalScroll,
    LightDarkScroll,
    LegendaryScroll,
    FireScroll,
    WaterScroll,
    WindScroll,
    TranscendenceScroll,
    SummoningStone,
    MysticalScrollPiece,
    LightDarkScrollPiece,
    LegendaryScrollPiece,
    WaterPiece,
    FirePiece,
    WindPiece,
    LightDarkPiece,
    Monster6Star,
    GloryPoint,
    GuildPoint,
    Energy,
    Mana,
    Crystal,
    SocialPoint,
    HardWood,
    ToughLeather,
    SolidRock,
    ThickIronOre,
    ShiningMithril,
    ThinCloth,
    RunePiece,
    MagicDust,
    SymbolOfHarmony,
    SymbolOfTranscendance,
    SymbolOfChaos,
    ConversionStone,
    FrozenWaterCrystal,
    FlamingFireCrystal,
    WhirlingWindCrystal,
    ShinyMagicCrystal,
    PureMagicCrystal,
    LightDarkCrystal,
    MagicEssenceLow,
    MagicEssenceMid,
    MagicEssenceHigh,
    FireEssenceLow,
    FireEssenceMid,
    FireEssenceHigh,
    WaterEssenceLow,
    WaterEssenceMid,
    WaterEssenceHigh,
    WindEssenceLow,
    WindEssenceMid,
    WindEssenceHigh,
    LightEssenceLow,
    LightEssenceMid,
    LightEssenceHigh,
    DarkEssenceLow,
    DarkEssenceMid,
    DarkEssenceHigh,
    MaterialMonster1Star,
    MaterialMonster2Star,
    MaterialMonster3Star,
    MaterialMonster4Star,
    MaterialMonster5Star,
    MaterialMonster6Star,
    WaterAngelmon,
    FireAngelmon,
    WindAngelmon,
    LightAngelmon,
    DarkAngelmon,
    KingAngelmon,
    Devilmon,
    EventMonster,
    EventMonster6,
    EventMonster7,
    EventMonster1,
    EventMonster2,
    EventMonster3,
    EventMonster4,
    EventMonster5,
}

/// <summary>
/// How a routine recurs.
/// </summary>
public enum RoutineCadence
{
    /// <summary>Once a day.</summary>
    Daily = 0,

    /// <summary>Every fixed number of minutes.</summary>
    Timer = 1,
}

/// <summary>
/// The per-item state of a routine.
/// </summary>
public enum RoutineItemState
{
    /// <summary>Ran already.</summary>
    Done = 0,

    /// <summary>Running right now.</summary>
    Running = 1,

    /// <summary>Waiting its turn.</summary>
    Queued = 2,

    /// <summary>Waiting on something else.</summary>
    Waiting = 3,

    /// <summary>Failed its last attempt and will retry.</summary>
    Retry = 4,

    /// <summary>Blocked until unblocked.</summary>
    Blocked = 5,

    /// <summary>Disabled.</summary>
    Off = 6,

    /// <summary>Nothing to do now.</summary>
    Idle = 7,

    /// <summary>Waits until its next time.</summary>
    Scheduled = 8,

    /// <summary>To be done now.</summary>
    Due = 9,
}

/// <summary>
/// Why an item is blocked.
/// </summary>
public enum RoutineReason
{
    /// <summary>Storage is full.</summary>
    StorageFull = 2,

    /// <summary>A routine failed.</summary>
    Failed = 1,

    /// <summary>Schedule closed.</summary>
    Closed = 0,

    /// <summary>Something keeps it from running.</summary>
    Blocked = 3,

    /// <summary>No energy left for it.</summary>
    NoEnergy = 4,

    /// <summary>The settings say not to spend on it.</summary>
    WasteMode = 5,
}

/// <summary>
/// Lifecycle state of the scout.
/// </summary>
public enum ScoutStatus
{
    /// <summary>State unknown.</summary>
    Unknown = 0,

    /// <summary>Nothing in flight.</summary>
    Idle = 1,

    /// <summary>In flight.</summary>
    Running = 2,

    /// <summary>Ended.</summary>
    Completed = 3,
}

/// <summary>
/// Free-trial lifecycle.
/// </summary>
public enum TrialStatus
{
    None = 0,
    Validating = 1,
    Active = 2,
    Used = 3,
    Paid = 4,
    Available = 5,
    NeverEligible = 6,
    Unknown = 7,
}

/// <summary>
/// Storage posture for the account.
/// </summary>
public enum StorageStatus
{
    Unknown = 0,
    Ok = 1,
    Full = 2,
}

/// <summary>
/// Schedule-row state.
/// </summary>
public enum ScheduleRowState
{
    /// <summary>Rule off.</summary>
    Off = 0,

    /// <summary>Parent routine disabled.</summary>
    ParentOff = 1,

    /// <summary>Ran in current window.</summary>
    Done = 2,

    /// <summary>Outside the configured window.</summary>
    OutOfWindow = 3,

    /// <summary>Window hit, parent stopped.</summary>
    Blocked = 4,

    /// <summary>Window open and due.</summary>
    Queued = 5,

    /// <summary>Active right now.</summary>
    Running = 6,

    /// <summary>Nothing to do now.</summary>
    Idle = 7,

    /// <summary>Waits for its window.</summary>
    Waiting = 8,

    /// <summary>The next one the farm takes.</summary>
    Next = 9,

    /// <summary>Runs now.</summary>
    Active = 10,

    /// <summary>Held while something else runs.</summary>
    Paused = 11,

    /// <summary>Its last run failed.</summary>
    Failed = 12,
}

/// <summary>
/// Settings-window tab keys.
/// </summary>
public static class SettingsKinds
{
    public const string Main = "main";
    public const string Arena = "arena";
    public const string MagicShop = "magicshop";
    public const string Notifications = "notifications";
}

/// <summary>
/// Auto-update state.
/// </summary>
public enum UpdateState
{
    Unsupported = 0,
    Idle = 1,
    Downloading = 2,
    Ready = 3,
    Failed = 4,
    UpToDate = 5,
}

/// <summary>
/// Rune sets.
/// </summary>
public enum RuneSet
{
    Energy = 0, Guard, Swift, Blade, Rage, Focus, Endure, Fatal, Despair, Vampire,
    Violent, Nemesis, Will, Shield, Revenge, Destroy, Determination, Tolerance, Accuracy,
    Fight, Enhance, Seal, Intangible,
}

public enum RuneGrade
{
    Common = 0, Magic, Rare, Hero, Legend,

    /// <summary>No grade: as a filter's minimum, any grade.</summary>
    Any,
}

/// <summary>
/// A stat kind: hp/flat/%, atk/flat/%, def/flat/%, speed, crit rate,
/// crit damage, resist, accuracy.
/// </summary>
public enum RuneStatKind
{
    Hp = 0, HpPercent,
    Atk, AtkPercent,
    Def, DefPercent,
    Spd,
    CritRate, CritDmg,
    Resistance, Accuracy,
}

/// <summary>
/// Where a stat comes from.
/// </summary>
public enum RuneStatOrigin
{
    Rune = 0,
    NewStat,
}
