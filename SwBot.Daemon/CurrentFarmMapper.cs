using System.ComponentModel;
using System.Reflection;

using SwBot.Core.Actions;
using SwBot.Daemon.Contracts;

using SwBot.Model.Enums;

namespace SwBot.Daemon;

/// <summary>
/// Maps the Core's typed farm selection (<see cref="SwBot.Core.FarmControl.CurrentFarmInfo"/>)
/// to the client-facing <see cref="CurrentFarmDto"/>. The API is the only component that knows
/// both worlds, so the conversion lives here rather than in either the Core or the wire contract.
/// </summary>
internal static class CurrentFarmMapper {
    /// <summary>
    /// With no current farm, the interlude is dropped and clients get no record at all.
    /// </summary>
    public static CurrentFarmDto? ToDto(SwBot.Core.FarmControl.CurrentFarmInfo? info, SwBot.Core.FarmControl.FarmInterlude interlude) {
        if(info == null) {
            return null;
        }

        // The art is computed even when Place is null; only the English name is skipped.
        return new CurrentFarmDto(ArtOf(info.Kind, info.Place), info.Kind.ToDisplayName(),
            info.Place == null ? null : EnglishName(info.Place), info.Stage, info.StartedAtUtc, ToDto(interlude));
    }

    /// <summary>
    /// Translates the Core's interlude into the wire vocabulary.
    /// </summary>
    private static Interlude ToDto(SwBot.Core.FarmControl.FarmInterlude interlude) {
        // Any Core value without an arm, including one added later, reaches clients as
        // Interlude.None.
        return interlude switch {
            SwBot.Core.FarmControl.FarmInterlude.Main => Interlude.Main,
            SwBot.Core.FarmControl.FarmInterlude.Event => Interlude.Event,
            _ => Interlude.None,
        };
    }

    /// <summary>
    /// Picks the illustration for this farm. Dungeon farms key off their dungeon, encyclopedia
    /// farms off their scenario; the rest are fixed by the kind of content. Anything without a
    /// dedicated art falls to <see cref="FarmArt.Unknown"/>.
    /// </summary>
    public static FarmArt ArtOf(EActionType kind, System.Enum? place) {
        // Each cast yields null when place is null or is of another enum type. At most one of the
        // two is non-null, and a null sends every helper to its default arm.
        TypeOfFarm? dungeon = place as TypeOfFarm?;
        Scenario? scenario = place as Scenario?;
        // Each kind is a distinct constant, so arm order does not matter. For
        // DimensionHoleAscensionItems, any place other than HallOfAscensionItems, null included,
        // gets the stones art. A kind added to EActionType shows FarmArt.Unknown until it gets an arm
        // here.
        return kind switch {
            EActionType.ClimbingTower => CairosArt(dungeon),
            EActionType.ClimbingRift => RiftArt(dungeon),
            EActionType.Essences => EssencesArt(dungeon),
            EActionType.Encyclopedia => ScenarioArt(scenario),
            EActionType.Gdh => FarmArt.GdhGeneral,
            EActionType.DimensionHole => DimensionHoleArt(dungeon),
            EActionType.DimensionHoleAscensionItems => dungeon == TypeOfFarm.HallOfAscensionItems ? FarmArt.AscensionItems : FarmArt.AscensionStones,
            EActionType.Rta => RtaArt(dungeon),
            EActionType.Snowman => FarmArt.Snowman,
            EActionType.TournamentSummon => FarmArt.TournamentSummon,
            EActionType.HydraFriendsSummon => FarmArt.HydraFriendsSummon,
            EActionType.HoOFarm => FarmArt.HoOFarm,
            EActionType.CainFarm => FarmArt.CainFarm,
            EActionType.Hydra => FarmArt.Hydra,
            EActionType.ChimeraGloryReturns => FarmArt.ChimeraGloryReturns,
            EActionType.Chimera => FarmArt.Chimera,
            EActionType.TinyTitanFarm => FarmArt.TinyTitanFarm,
            EActionType.LightningRealm => FarmArt.LightningRealm,
            EActionType.FireRealm => FarmArt.FireRealm,
            EActionType.WaterRealm => FarmArt.WaterRealm,
            EActionType.WindRealm => FarmArt.WindRealm,
            EActionType.DarkRealm => FarmArt.DarkRealm,
            EActionType.GuildHunt => FarmArt.GuildHunt,
            EActionType.Scenario => ScenarioArt(scenario),
            EActionType.Dimension => DimensionHoleArt(dungeon),
            EActionType.Cairos => FarmArt.Cairos,
            EActionType.Hall => FarmArt.Essences,
            EActionType.Rift => FarmArt.Rift,
            EActionType.Tower => FarmArt.ToA,
            EActionType.SecretDungeon => FarmArt.SecretDungeon,
            EActionType.WorldBoss => FarmArt.WorldBoss,
            _ => FarmArt.Unknown,
        };
    }

    /// <summary>
    /// The RTA sub-mode is the dungeon — Rift / Dimension Hole / Cairos. Any other falls to the
    /// generic one.
    /// </summary>
    private static FarmArt RtaArt(TypeOfFarm? place) {
        // A null place or any dungeon besides these three gets FarmArt.Generic, not FarmArt.Unknown.
        return place switch {
            TypeOfFarm.RiftOfWorlds => FarmArt.RtaRift,
            TypeOfFarm.DimensionHole => FarmArt.RtaDimensionHole,
            TypeOfFarm.Cairos => FarmArt.RtaCairos,
            _ => FarmArt.Generic,
        };
    }

    /// <summary>
    /// A place that is not a Scenario arrives here as null and gets the plain Encyclopedia art.
    /// </summary>
    private static FarmArt ScenarioArt(Scenario? scenario) {
        return scenario switch {
            Scenario.WildSpawn => FarmArt.WildSpawn,
            Scenario.FairySpawn => FarmArt.FairySpawn,
            Scenario.ForestSpawn => FarmArt.ForestSpawn,
            Scenario.VolcanoSpawn => FarmArt.VolcanoSpawn,
            Scenario.LostContinentSpawn => FarmArt.LostContinentSpawn,
            Scenario.GloryHarpySpawn => FarmArt.GloryHarpySpawn,
            Scenario.GloryPixieSpawn => FarmArt.GloryPixieSpawn,
            Scenario.GloryIceGolemSpawn => FarmArt.GloryIceGolemSpawn,
            Scenario.GlorySamuraiSpawn => FarmArt.GlorySamuraiSpawn,
            Scenario.GloryGhostSpawn => FarmArt.GloryGhostSpawn,
            Scenario.GloryFireknightSpawn => FarmArt.GloryFireknightSpawn,
            Scenario.GloryDarksoulSpawn => FarmArt.GloryDarksoulSpawn,
            Scenario.GloryDarkelfSpawn => FarmArt.GloryDarkelfSpawn,
            _ => FarmArt.Encyclopedia,
        };
    }

    /// <summary>
    /// Each dimension-hole fight resolves off its dungeon to its own illustration; anything else
    /// falls to the generic dimension-hole art.
    /// </summary>
    private static FarmArt DimensionHoleArt(TypeOfFarm? place) {
        // Only the dungeons listed get their own art; a null or other place shows the generic
        // dimension-hole art.
        return place switch {
            TypeOfFarm.FireElement => FarmArt.FireDimensionHole,
            TypeOfFarm.FireElementHard => FarmArt.FireDimensionHoleHard,
            TypeOfFarm.FireElementKey => FarmArt.FireDimensionHoleKey,
            TypeOfFarm.FireElementKeyHard => FarmArt.FireDimensionHoleKeyHard,
            TypeOfFarm.WaterElement => FarmArt.WaterDimensionHole,
            TypeOfFarm.WaterElementHard => FarmArt.WaterDimensionHoleHard,
            TypeOfFarm.WaterElementKey => FarmArt.WaterDimensionHoleKey,
            TypeOfFarm.WaterElementKeyHard => FarmArt.WaterDimensionHoleKeyHard,
            TypeOfFarm.WindElement => FarmArt.WindDimensionHole,
            TypeOfFarm.WindElementHard => FarmArt.WindDimensionHoleHard,
            TypeOfFarm.WindElementKey => FarmArt.WindDimensionHoleKey,
            TypeOfFarm.WindElementKeyHard => FarmArt.WindDimensionHoleKeyHard,
            TypeOfFarm.DarkLight => FarmArt.DarkDimensionHole,
            TypeOfFarm.DarkLightHard => FarmArt.DarkDimensionHoleHard,
            TypeOfFarm.DarkLightKey => FarmArt.DarkDimensionHoleKey,
            TypeOfFarm.DarkLightKeyHard => FarmArt.DarkDimensionHoleKeyHard,
            TypeOfFarm.Predator => FarmArt.DimensionPredator,
            TypeOfFarm.PredatorFire => FarmArt.DimensionPredatorFire,
            TypeOfFarm.PredatorWater => FarmArt.DimensionPredatorWater,
            TypeOfFarm.PredatorWind => FarmArt.DimensionPredatorWind,
            TypeOfFarm.PredatorLight => FarmArt.DimensionPredatorLight,
            TypeOfFarm.PredatorDark => FarmArt.DimensionPredatorDark,
            TypeOfFarm.PredatorHard => FarmArt.DimensionPredatorHard,
            _ => FarmArt.GenericDimensionHole,
        };
    }

    private static FarmArt CairosArt(TypeOfFarm? dungeon) {
        // Cairos dungeons without an arm, and a missing place, share the plain Cairos art.
        return dungeon switch {
            TypeOfFarm.BossChallenge => FarmArt.CairosBoss,
            TypeOfFarm.DeathTemplesHard => FarmArt.CairosDeathTemple,
            TypeOfFarm.MinotaursHard => FarmArt.CairosMinotaurs,
            TypeOfFarm.Tournament => FarmArt.CairosTournament,
            TypeOfFarm.AuraHard => FarmArt.CairosAura,
            TypeOfFarm.Antuba => FarmArt.CairosAntuba,
            _ => FarmArt.Cairos,
        };
    }

    /// <summary>
    /// A rift farm's art is the dungeon (or the Normal/Hard-Mode split), so each rift gets its own
    /// illustration rather than the one generic Rift of Worlds image.
    /// </summary>
    private static FarmArt RiftArt(TypeOfFarm? dungeon) {
        // A null or unlisted dungeon shows GenericRift.
        return dungeon switch {
            TypeOfFarm.RiftNormal => FarmArt.RiftNormal,
            TypeOfFarm.RiftHard => FarmArt.RiftHard,
            TypeOfFarm.MechanicsNormal => FarmArt.RiftMechanics,
            TypeOfFarm.MechanicsHard => FarmArt.RiftMechanicsHard,
            TypeOfFarm.MechanicsFaimon => FarmArt.RiftFaimon,
            TypeOfFarm.MechanicsColosseum => FarmArt.RiftColosseum,
            _ => FarmArt.GenericRift,
        };
    }

    private static FarmArt EssencesArt(TypeOfFarm? dungeon) {
        // A null or unlisted dungeon shows GenericEssences.
        return dungeon switch {
            TypeOfFarm.FireSprite => FarmArt.FireSprite,
            TypeOfFarm.FireKnight => FarmArt.FireKnight,
            TypeOfFarm.FireHellhound => FarmArt.FireHellhound,
            TypeOfFarm.IceGuardian => FarmArt.IceGuardian,
            TypeOfFarm.IceGolem => FarmArt.IceGolem,
            TypeOfFarm.Darkling => FarmArt.Darkling,
            _ => FarmArt.GenericEssences,
        };
    }

    /// <summary>
    /// The value's name from its <see cref="DescriptionAttribute"/>, or the member name when it has none.
    /// </summary>
    internal static string EnglishName(System.Enum value) {
        // ToString of a combined or undefined value is not a single member name, so GetField
        // returns null and the value's own ToString comes back instead.
        FieldInfo? field = value.GetType().GetField(value.ToString());
        // Passing false looks only at this field's own attributes, not inherited ones.
        DescriptionAttribute? attribute = field?.GetCustomAttribute<DescriptionAttribute>(false);
        if(attribute == null) {
            return value.ToString();
        }

        // A "/" joins an enum's primary name with its abbreviation; keep the full name.
        string[] parts = attribute.Description.Split('/');
        // Split always returns at least one element: a description without a "/" comes back whole.
        return parts[0];
    }
}
