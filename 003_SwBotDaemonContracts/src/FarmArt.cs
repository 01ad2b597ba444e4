namespace SwBot.Daemon.Contracts;

public enum FarmArt
{
    Unknown,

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

    CompoundAction,
}
