/*
 * Names the art shown for a farm, schedule or routine entry, as one closed set of 167 values
 * numbered by position. Area groups come first, each as a plain entry followed by its specific
 * variants. Standalone entries up to CompoundAction come next, and an alphabetical block appended
 * after them comes last.
 */
namespace SwBot.Daemon.Contracts;

public enum FarmArt
{
    /// <summary>
    /// Unknown is 0, so a default or unset FarmArt reads as Unknown.
    /// </summary>
    Unknown,

    /// <summary>
    /// Cairos is 1 and its dungeons follow at 2 to 7; Rift, Essences and Scenario repeat this
    /// plain-then-variants pattern.
    /// </summary>
    Cairos,

    CairosGiantKeep,

    CairosDragonLair,

    CairosNecropolis,

    CairosSpiritualRealm,

    CairosSteelFortress,

    CairosPunisherCrypt,

    Rift,

    RiftFireBeast,

    RiftWindBeast,

    RiftIceBeast,

    RiftLightBeast,

    RiftDarkBeast,

    RiftTypeRaid,

    Essences,

    EssencesHallOfMagic,

    EssencesHallOfLight,

    EssencesHallOfDark,

    EssencesHallOfFire,

    EssencesHallOfWater,

    EssencesHallOfWind,

    Scenario,

    ScenarioGarenForest,

    ScenarioMtSiz,

    ScenarioKabirRuins,

    ScenarioMtWhiteRagon,

    ScenarioTelainForest,

    ScenarioHydeniRuins,

    ScenarioTamorDesert,

    ScenarioVrofagusRuins,

    ScenarioFaimonVolcano,

    ScenarioAidenForest,

    ScenarioFerunCastle,

    ScenarioMtRunar,

    ScenarioChirukaRemains,

    LdReroll,

    /// <summary>
    /// DimensionHole is 37, and its variants take 38 to 60.
    /// </summary>
    DimensionHole,

    DimensionHoleInugami,

    DimensionHoleWarbear,

    DimensionHoleFairy,

    DimensionHolePixie,

    DimensionHoleWerewolf,

    DimensionHoleMartialCat,

    DimensionHoleGriffon,

    DimensionHoleFrankenstein,

    DimensionHoleLivingArmor,

    DimensionHoleHowl,

    DimensionHoleGrimReaper,

    DimensionHoleHighElemental,

    DimensionHoleVagabond,

    DimensionHoleMysticWitch,

    DimensionHoleHarpu,

    DimensionHoleInferno,

    DimensionHoleHellhound,

    DimensionHoleKarzhan,

    DimensionHoleEllunia,

    DimensionHoleLumel,

    DimensionHoleKhalderun,

    DimensionHoleSacreon,

    DimensionHoleInferath,

    ToA,

    ToAHard,

    MonsterSubjugation,

    Rta,

    RtaRankingBattle,

    RtaSpecialLeague,

    RtaSpecialBattle,

    RiftRaid,

    RiftRaidManual,

    WorldBoss,

    GuildRivalBattle,

    HallOfHeroes,

    SecretDungeon,

    CraftRunes,

    PowerUpRune,

    DailyRoutine,

    GwShop,

    PauseGame,

    CollectEventRewards,

    DimensionArena,

    Arena,

    MagicShop,

    /// <summary>
    /// CompoundAction is 83, the last of the grouped entries, and the block below continues at 84.
    /// </summary>
    CompoundAction,

    // The arts the farm, the schedule and the routine show.
    AscensionItems, AscensionStones, CainFarm, CairosAntuba, CairosAura, CairosBoss,
    /// <summary>
    /// The members of this block are in alphabetical order and do not sit beside related entries
    /// above, so CairosAntuba is 87 and not near Cairos at 1.
    /// </summary>
    CairosDeathTemple, CairosMinotaurs, CairosTournament, Chimera, ChimeraGloryReturns, DarkDimensionHole,
    DarkDimensionHoleHard, DarkDimensionHoleKey, DarkDimensionHoleKeyHard, DarkRealm, Darkling, DimensionPredator,
    DimensionPredatorDark, DimensionPredatorFire, DimensionPredatorHard, DimensionPredatorLight, DimensionPredatorWater, DimensionPredatorWind,
    Emblem, Encyclopedia, FairySpawn, FireDimensionHole, FireDimensionHoleHard, FireDimensionHoleKey,
    FireDimensionHoleKeyHard, FireHellhound, FireKnight, FireRealm, FireSprite, ForestSpawn,
    GdhGeneral, Generic, GenericDimensionHole, GenericEssences, GenericRift, GloryDarkelfSpawn,
    GloryDarksoulSpawn, GloryFireknightSpawn, GloryGhostSpawn, GloryHarpySpawn, GloryIceGolemSpawn, GloryPixieSpawn,
    GlorySamuraiSpawn, GuildHunt, HoOFarm, Hydra, HydraFriendsSummon, IceGolem,
    IceGuardian, ImmortalTower, LightningRealm, LostContinentSpawn, RiftColosseum, RiftFaimon,
    RiftHard, RiftMechanics, RiftMechanicsHard, RiftNormal, RtaCairos, RtaDimensionHole,
    RtaRift, Snowman, TinyTitanFarm, Todo, TournamentSummon, VolcanoSpawn,
    WaterDimensionHole, WaterDimensionHoleHard, WaterDimensionHoleKey, WaterDimensionHoleKeyHard, WaterRealm, WildSpawn,
    /// <summary>
    /// WindRealm ends the enum at 166, and a member added after it leaves every earlier value with
    /// its number.
    /// </summary>
    WindDimensionHole, WindDimensionHoleHard, WindDimensionHoleKey, WindDimensionHoleKeyHard, WindRealm,
}
