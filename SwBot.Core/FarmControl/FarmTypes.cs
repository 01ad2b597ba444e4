using SwBot.Core.Actions;

namespace SwBot.Core.FarmControl;

/// <summary>The farm of one bot, as the daemon starts, stops and watches it.</summary>
public interface IFarmController
{
    FarmToggleState GetToggleState();

    /// <summary>Starts the farm; it is Running when this returns.</summary>
    void Start(StartOrigin origin);

    /// <summary>Asks the farm to stop: Stopping, then Stopped (at once when it is idle).</summary>
    void Stop();

    ETaskStatus Status { get; }

    /// <summary>What the farm runs now, or null.</summary>
    CurrentFarmInfo? CurrentFarm { get; }

    FarmInterlude Interlude { get; }
}

/// <summary>What a start of the farm would meet.</summary>
public enum FarmToggleState { Enabled, Disabled, Running, Stopping, OtherAccount, NotReady }

/// <summary>Who started the farm.</summary>
public enum StartOrigin { Toggle }

/// <summary>What the farm does between its own battles.</summary>
public enum FarmInterlude { None, Main, Event }

/// <summary>What a farm runs: its kind, its place (a TypeOfFarm or a Scenario) and since when.</summary>
public sealed record CurrentFarmInfo(EActionType Kind, Enum? Place, string? Stage, DateTime StartedAtUtc)
{
    /// <summary>What the action farms, from now; null for no action or a compound one, which farms nothing itself.</summary>
    public static CurrentFarmInfo? From(CActionModel? action) =>
        action is null || action.Kind == EActionType.Compound
            ? null
            : new CurrentFarmInfo(action.Kind, ActionSettings.PlaceOf(action.Kind, action.Location), action.Stage, DateTime.UtcNow);
}
