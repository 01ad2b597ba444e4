namespace SwBot.Core.EventPacks;

/// <summary>What a run of a pack did: whether every step was done, the taps sent, and each step.</summary>
public sealed class CEventPackResult
{
    public bool Completed { get; set; }
    public int Taps { get; set; }
    public List<CEventPackStep> Steps { get; } = [];
}

/// <summary>One step of a run: the event card (index 0) or a reward (1 and up).</summary>
public sealed class CEventPackStep
{
    public int Index { get; set; }
    public string? Name { get; set; }
    public EEventPackStepStatus Status { get; set; }
    public double Score { get; set; }
    public int? X { get; set; }
    public int? Y { get; set; }
    public string? Message { get; set; }
    public bool RewardTaken { get; set; }
}

public enum EEventPackStepStatus
{
    /// <summary>Found and tapped.</summary>
    Tapped,
    /// <summary>Not on the screen (the score is below the threshold).</summary>
    NotFound,
    /// <summary>The target has no sample picture.</summary>
    NoSample,
    /// <summary>The screenshot, the match or the tap failed.</summary>
    Failed,
}
