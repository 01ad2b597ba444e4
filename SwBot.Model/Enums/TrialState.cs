namespace SwBot.Model.Enums;

/// <summary>
/// Where an account stands with its free trial.
/// </summary>
public enum TrialState
{
    Trial,
    Active,
    Available,
    Exhausted,
    NeverEligible,
}
