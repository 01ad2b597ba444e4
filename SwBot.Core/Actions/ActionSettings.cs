using SwBot.Model.Enums;
using static SwBot.Model.Enums.TypeOfFarm;

namespace SwBot.Core.Actions;

/// <summary>Where an action stands: the main farm, a row of the schedule (or in a compound one), or the routine.</summary>
public enum ActionPlacement { Main, Child, Automation }

/// <summary>The settings of an action: the blocks of its form and the places it can farm.</summary>
public static class ActionSettings
{
    public const string Location = "location";
    public const string Window = "window";
    public const string Name = "name";

    private static readonly Dictionary<EActionType, Enum[]> Places = new()
    {
        [EActionType.Cairos] = [Giant, Dragon, Necropolis, Steel, Punisher, Spirit],
        [EActionType.ClimbingTower] = [BossChallenge, DeathTemplesHard, MinotaursHard, Tournament, AuraHard, Antuba],
        [EActionType.ClimbingRift] = [RiftNormal, RiftHard, MechanicsNormal, MechanicsHard, MechanicsFaimon, MechanicsColosseum],
        [EActionType.Essences] = [FireSprite, FireKnight, FireHellhound, IceGuardian, IceGolem, Darkling],
        [EActionType.Hall] = [Hall_Magic, Hall_Fire, Hall_Water, Hall_Wind, Hall_Light, Hall_Dark],
        [EActionType.Rift] = [Rift_Beast, Rift_Raid, Rift_Dungeon],
        [EActionType.Tower] = [Tower_Normal, Tower_Hard, Tower_Hell, Tower_Event, Tower_Challenge, Tower_Infinity],
        [EActionType.SecretDungeon] = [Secret_Dungeon, Secret_Dungeon_Craft, Secret_Dungeon_Event],
        [EActionType.DimensionHole] = Enum.GetValues<TypeOfFarm>().Where(p => p.IsDimensionHole() && p != HallOfAscensionItems).Cast<Enum>().ToArray(),
        [EActionType.DimensionHoleAscensionItems] = [HallOfAscensionItems, TypeOfFarm.DimensionHole],
        [EActionType.Rta] = [RiftOfWorlds, TypeOfFarm.DimensionHole, TypeOfFarm.Cairos],
        [EActionType.Encyclopedia] = Enum.GetValues<Scenario>().Cast<Enum>().ToArray(),
    };

    /// <summary>The places the kind can farm, the default first; none for a kind with no choice of place.</summary>
    public static IReadOnlyList<Enum> PlacesOf(EActionType kind) => Places.GetValueOrDefault(kind, []);

    /// <summary>The place of that name among the places of the kind, or null.</summary>
    public static Enum? PlaceOf(EActionType kind, string? name) =>
        PlacesOf(kind).FirstOrDefault(place => place.ToString() == name);

    /// <summary>The blocks of the form of the kind's settings where it stands; empty when it has none.</summary>
    public static IReadOnlyList<string> SectionsOf(EActionType kind, ActionPlacement placement)
    {
        var sections = new List<string>();
        if (PlacesOf(kind).Count > 0) sections.Add(Location);
        if (placement == ActionPlacement.Child) sections.Add(Window);
        if (kind == EActionType.DepositWonBid && placement != ActionPlacement.Automation) sections.Add(Name);
        return sections;
    }
}
