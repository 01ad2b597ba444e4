using SwBot.Core.Runes;
using SwBot.Model;

namespace SwBot.Core.Rewards;

/// <summary>
/// The rewards of one settings profile: the recent ones in memory and all of them in the database,
/// numbered alike. Days count back from now; 0 days = no limit.
/// </summary>
public interface IRewardLog
{
    /// <summary>The run the numbers of <see cref="Items"/> belong to (<see cref="ProcessEpoch.Value"/>).</summary>
    string Epoch { get; }

    /// <summary>The rewards in memory, oldest first.</summary>
    IReadOnlyList<CRewardModel> Items { get; }

    /// <summary>Numbers the reward, writes it to the database, keeps its screens and adds it to <see cref="Items"/>.</summary>
    void Add(CRewardModel reward);

    /// <summary>The rewards numbered below <paramref name="beforeSeq"/> of the last days, from the database.</summary>
    IReadOnlyList<CRewardModel> Older(long beforeSeq, int days);

    /// <summary>The runes the rewards of the last days brought, from the database.</summary>
    IReadOnlyList<Rune> Runes(int days);

    /// <summary>The artifacts the rewards of the last days brought, from the database.</summary>
    IReadOnlyList<CArtifact> Artifacts(int days);

    /// <summary>The grindstones and enchanted gems the rewards of the last days brought, from the database.</summary>
    IReadOnlyList<Grind> Grinds(int days);

    /// <summary>One reward by its number, or null.</summary>
    CRewardModel? Find(long seq);

    /// <summary>The times (UTC) of the rewards of the last days, oldest first.</summary>
    IReadOnlyList<DateTime> Times(int days);

    /// <summary>The rewards from <paramref name="fromUtc"/> up to (not with) <paramref name="toUtc"/>, oldest first.</summary>
    IReadOnlyList<CRewardModel> Between(DateTime fromUtc, DateTime toUtc);
}
