using System.Text.Json;
using System.Text.Json.Nodes;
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

    /// <summary>The kind that farms the place; null for a place that no kind farms.</summary>
    public static EActionType? KindOf(TypeOfFarm place)
    {
        // The dimension-hole check runs before the switch, so such a place always resolves to
        // Dimension.
        if (place.IsDimensionHole()) return EActionType.Dimension;
        return place switch
        {
            TypeOfFarm.Scenario => EActionType.Scenario,
            TypeOfFarm.Tower_Normal or TypeOfFarm.Tower_Hard or TypeOfFarm.Tower_Hell or
                TypeOfFarm.Tower_Event or TypeOfFarm.Tower_Challenge or TypeOfFarm.Tower_Infinity => EActionType.Tower,
            TypeOfFarm.Giant or TypeOfFarm.Dragon or TypeOfFarm.Necropolis or TypeOfFarm.Steel or
                TypeOfFarm.Punisher or TypeOfFarm.Spirit => EActionType.Cairos,
            TypeOfFarm.Hall_Magic or TypeOfFarm.Hall_Fire or TypeOfFarm.Hall_Water or TypeOfFarm.Hall_Wind or
                TypeOfFarm.Hall_Light or TypeOfFarm.Hall_Dark => EActionType.Hall,
            TypeOfFarm.Rift_Raid or TypeOfFarm.Rift_Beast or TypeOfFarm.Rift_Dungeon => EActionType.Rift,
            TypeOfFarm.Secret_Dungeon or TypeOfFarm.Secret_Dungeon_Craft or TypeOfFarm.Secret_Dungeon_Event => EActionType.SecretDungeon,
            TypeOfFarm.World_Boss => EActionType.WorldBoss,
            TypeOfFarm.Navigation => EActionType.Navigation,
            TypeOfFarm.Guardian => EActionType.Guardian,
            TypeOfFarm.Siege => EActionType.Siege,
            TypeOfFarm.Nightmare => EActionType.Nightmare,
            TypeOfFarm.Craft => EActionType.Craft,
            TypeOfFarm.Event => EActionType.Event,
            TypeOfFarm.Guild => EActionType.Guild,
            TypeOfFarm.Summon => EActionType.Summon,
            TypeOfFarm.Mail => EActionType.Mail,
            TypeOfFarm.Mission => EActionType.Mission,
            TypeOfFarm.Magic_Shop or TypeOfFarm.Ancient_Shop => EActionType.Shop,
            _ => null,
        };
    }

    /// <summary>The place a kind farms when it has no choice of place: the first that <see cref="KindOf"/> gives the kind; null for none.</summary>
    public static TypeOfFarm? FarmOf(EActionType kind) =>
        Enum.GetValues<TypeOfFarm>().Cast<TypeOfFarm?>().FirstOrDefault(place => KindOf(place!.Value) == kind);

    /// <summary>The blocks of the form of the kind's settings where it stands; empty when it has none.</summary>
    public static IReadOnlyList<string> SectionsOf(EActionType kind, ActionPlacement placement)
    {
        var sections = new List<string>();
        if (PlacesOf(kind).Count > 0) sections.Add(Location);
        if (placement == ActionPlacement.Child) sections.Add(Window);
        if (kind == EActionType.DepositWonBid && placement != ActionPlacement.Automation) sections.Add(Name);
        return sections;
    }
    /// <summary>
    /// The settings document of the action: its kind, the blocks of its form, the places to choose
    /// from ("options") and the values.
    /// </summary>
    public static string Export(CActionModel action, ActionPlacement placement)
    {
        var sections = SectionsOf(action.Kind, placement);
        var values = new JsonObject();
        var document = new JsonObject
        {
            ["kind"] = action.Kind.ToString(),
            ["sections"] = new JsonArray(sections.Select(section => (JsonNode?)section).ToArray()),
        };
        if (sections.Contains(Location))
        {
            document["options"] = new JsonObject
            {
                [Location] = new JsonArray(PlacesOf(action.Kind).Select(place => (JsonNode?)new JsonObject { ["value"] = place.ToString() }).ToArray()),
            };
            values[Location] = action.Location;
            values["stage"] = action.Stage;
        }
        if (sections.Contains(Window))
        {
            values["startMinute"] = action.StartMinute;
            values["endMinute"] = action.EndMinute;
            values["days"] = (int)action.Days;
            values["repeatCount"] = action.RepeatCount;
        }
        if (sections.Contains(Name)) values[Name] = action.Name;
        document["values"] = values;
        return document.ToJsonString();
    }

    /// <summary>
    /// Takes the values of a whole settings document (as <see cref="Export"/> writes it) into the
    /// action. Throws (JsonException, ArgumentException, InvalidOperationException or
    /// FormatException) for one that does not fit, and then the action is left as it was.
    /// </summary>
    public static void Apply(CActionModel action, string document, ActionPlacement placement)
    {
        var root = JsonNode.Parse(document) as JsonObject ?? throw new ArgumentException("The settings are not an object.");
        if (root["kind"]?.GetValue<string>() != action.Kind.ToString())
            throw new ArgumentException("The kind of an action can not be changed.");
        var values = root["values"] as JsonObject ?? throw new ArgumentException("The settings have no values.");
        var sections = SectionsOf(action.Kind, placement);
        var copy = new CActionModel { Location = action.Location, Stage = action.Stage, StartMinute = action.StartMinute,
            EndMinute = action.EndMinute, Days = action.Days, RepeatCount = action.RepeatCount, Name = action.Name };
        if (sections.Contains(Location))
        {
            copy.Location = values[Location]?.GetValue<string>();
            if (PlaceOf(action.Kind, copy.Location) is null)
                throw new ArgumentException($"{action.Kind} can not farm '{copy.Location}'.");
            copy.Stage = values["stage"]?.GetValue<string>();
        }
        if (sections.Contains(Window))
        {
            copy.StartMinute = Minute(values["startMinute"]);
            copy.EndMinute = Minute(values["endMinute"]);
            var days = values["days"]?.GetValue<int>() ?? 0;
            if (days is < 0 or > (int)ScheduleDays.All) throw new ArgumentException("The days are a mask of 7 bits.");
            copy.Days = (ScheduleDays)days;
            copy.RepeatCount = values["repeatCount"]?.GetValue<int>();
            if (copy.RepeatCount < 1) throw new ArgumentException("An action repeats at least once.");
        }
        if (sections.Contains(Name)) copy.Name = values[Name]?.GetValue<string>();
        (action.Location, action.Stage, action.StartMinute, action.EndMinute, action.Days, action.RepeatCount, action.Name) =
            (copy.Location, copy.Stage, copy.StartMinute, copy.EndMinute, copy.Days, copy.RepeatCount, copy.Name);
    }

    private static int Minute(JsonNode? node) =>
        node?.GetValue<int>() is int minute and >= 0 and <= 24 * 60 ? minute : throw new ArgumentException("A minute of the day is from 0 to 1440.");
}
