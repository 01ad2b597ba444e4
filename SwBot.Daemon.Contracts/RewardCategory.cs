namespace SwBot.Daemon.Contracts;

// A grind grant's item category, one axis of the per-grant ledger.
public enum RewardCategory
{
    None,

    Currency,

    Equipment,

    Essence,

    Summoning,

    Monster,

    Material,

    Other,
}
