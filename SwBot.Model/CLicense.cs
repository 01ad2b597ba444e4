using SwBot.Model.Enums;

namespace SwBot.Model;

/// <summary>
/// What the account may run, as the licence server granted it.
/// </summary>
public class CLicense
{
    /// <summary>
    /// <see cref="CountOfAvailableInstance"/> of a licence with no limit on the farms.
    /// </summary>
    public const int Unlimited = 999;

    /// <summary>
    /// After this moment no farm runs.
    /// </summary>
    public DateTime EndDateTime { get; set; }

    /// <summary>
    /// How many farms may run at once; <see cref="Unlimited"/> for any number.
    /// </summary>
    public int CountOfAvailableInstance { get; set; }

    public CTrial Trial { get; set; } = new();

    /// <summary>
    /// The account may use the developer tools of the daemon.
    /// </summary>
    public bool IsDeveloper { get; set; }
}

/// <summary>
/// Where the account stands with its free trial.
/// </summary>
public class CTrial
{
    public TrialState State { get; set; } = TrialState.NeverEligible;

    /// <summary>
    /// How many days the trial gives.
    /// </summary>
    public int TrialDays { get; set; }
}
