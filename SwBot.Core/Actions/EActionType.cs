using System.Text.RegularExpressions;

namespace SwBot.Core.Actions;

/// <summary>The kinds of action the farm can run. Settings keep them by name.</summary>
public enum EActionType
{
    Cairos, ClimbingTower, ClimbingRift, Essences, Hall, Rift, Tower, Dimension, DimensionHole,
    DimensionHoleAscensionItems, Scenario, Encyclopedia, CompletionCampaign, SecretDungeon, Event, Nightmare,
    FireRealm, WaterRealm, WindRealm, LightningRealm, DarkRealm,
    CainFarm, HoOFarm, TinyTitanFarm, Hydra, Chimera, ChimeraGloryReturns, Snowman,
    Rta, Gdh, WorldBoss, Guardian, Siege, GuildHunt, Guild,
    Mail, Mission, Summon, HydraFriendsSummon, TournamentSummon, Craft, Shop, Navigation, DepositWonBid,
    /// <summary>A row of the schedule that runs the actions in it, one after another.</summary>
    Compound,
}

/// <summary>Where a task is in its life.</summary>
public enum ETaskStatus { NotStarted, Running, Stopping, Stopped }

public static partial class EActionTypeExtensions
{
    /// <summary>The kind's name in words: "ClimbingTower" is "Climbing Tower".</summary>
    public static string ToDisplayName(this EActionType type) => Words().Replace(type.ToString(), " ");

    [GeneratedRegex("(?<=[a-z])(?=[A-Z])")]
    private static partial Regex Words();
}
