namespace SwBot.Core.Actions.Models;

/// <summary>The modes of RTA that keep a book of monsters to pick.</summary>
public enum ERtaMode
{
    RankingBattle,
    SpecialLeague,
    SpecialBattle,
}

/// <summary>A monster of the pick grid: an id that stays from run to run, and its picture (PNG).</summary>
public sealed record RtaMonsterTile(string Id, byte[] Png);

/// <summary>
/// The book of one mode: the tiles of the pick grid seen on the last run (taken at TakenAtUtc),
/// the monsters picked first, in order, and among them the ones tried as leader, in order.
/// </summary>
public sealed record RtaMonsterBookPage(
    IReadOnlyList<RtaMonsterTile> Snapshot,
    IReadOnlyList<RtaMonsterTile> Priority,
    IReadOnlyList<RtaMonsterTile> Leaders,
    DateTime? TakenAtUtc)
{
    public static readonly RtaMonsterBookPage Empty = new([], [], [], null);
}
