namespace SwBot.Model.Enums;

/// <summary>
/// Where a farm or a reward takes place. Settings keep it by name, never by number.
/// </summary>
public enum TypeOfFarm
{
    Scenario,
    Tower_Normal, Tower_Hard, Tower_Hell, Tower_Event, Tower_Challenge, Tower_Infinity,
    Giant, Dragon, Necropolis, Steel, Punisher, Spirit,
    Hall_Magic, Hall_Fire, Hall_Water, Hall_Wind, Hall_Light, Hall_Dark,
    Rift_Raid, Rift_Beast, Rift_Dungeon,
    Secret_Dungeon, Secret_Dungeon_Craft, Secret_Dungeon_Event,
    World_Boss, Navigation, Guardian, Siege, Nightmare, Craft, Event, Guild, Summon, Mail, Mission,
    Magic_Shop, Ancient_Shop, SecretShop, PvpArena, Emblem, ImmortalTower,
    Cairos, BossChallenge, DeathTemplesHard, MinotaursHard, Tournament, AuraHard, Antuba,
    RiftOfWorlds, RiftNormal, RiftHard, MechanicsNormal, MechanicsHard, MechanicsFaimon, MechanicsColosseum,
    FireSprite, FireKnight, FireHellhound, IceGuardian, IceGolem, Darkling,
    DimensionHole, HallOfAscensionItems,
    FireElement, FireElementHard, FireElementKey, FireElementKeyHard,
    WaterElement, WaterElementHard, WaterElementKey, WaterElementKeyHard,
    WindElement, WindElementHard, WindElementKey, WindElementKeyHard,
    DarkLight, DarkLightHard, DarkLightKey, DarkLightKeyHard,
    Predator, PredatorFire, PredatorWater, PredatorWind, PredatorLight, PredatorDark, PredatorHard,
}

public static class TypeOfFarmExtensions
{
    /// <summary>A fight of the dimension hole: its elemental dungeons, the predators and the hole itself.</summary>
    public static bool IsDimensionHole(this TypeOfFarm place) =>
        place is >= TypeOfFarm.DimensionHole and <= TypeOfFarm.PredatorHard;
}

/// <summary>The spawns of the scenario encyclopedia.</summary>
public enum Scenario
{
    WildSpawn, FairySpawn, ForestSpawn, VolcanoSpawn, LostContinentSpawn,
    GloryHarpySpawn, GloryPixieSpawn, GloryIceGolemSpawn, GlorySamuraiSpawn, GloryGhostSpawn,
    GloryFireknightSpawn, GloryDarksoulSpawn, GloryDarkelfSpawn,
}
