namespace SwBot.Core.Actions;

/// <summary>Which kinds of action can go where.</summary>
public static class ActionCatalog
{
    /// <summary>The kinds that can be the main farm: the ones that fight battle after battle.</summary>
    public static IReadOnlyList<EActionType> MainActionTypes { get; } =
    [
        EActionType.Cairos, EActionType.ClimbingTower, EActionType.ClimbingRift, EActionType.Essences, EActionType.Hall,
        EActionType.Rift, EActionType.Tower, EActionType.DimensionHole, EActionType.DimensionHoleAscensionItems,
        EActionType.Encyclopedia, EActionType.SecretDungeon, EActionType.Event, EActionType.Nightmare,
        EActionType.FireRealm, EActionType.WaterRealm, EActionType.WindRealm, EActionType.LightningRealm, EActionType.DarkRealm,
        EActionType.CainFarm, EActionType.HoOFarm, EActionType.TinyTitanFarm, EActionType.Hydra, EActionType.Chimera,
        EActionType.ChimeraGloryReturns, EActionType.Snowman, EActionType.Rta,
    ];

    /// <summary>The kinds a row of the schedule can have; in a compound row, every kind but a compound one.</summary>
    public static IReadOnlyList<EActionType> OfferedTypes(bool compound) =>
        Enum.GetValues<EActionType>().Where(type => !compound || type != EActionType.Compound).ToList();

    /// <summary>The kinds the player plays by hand while the bot only keeps count.</summary>
    public static bool IsManual(EActionType type) => type is EActionType.Rta or EActionType.Siege;
}
