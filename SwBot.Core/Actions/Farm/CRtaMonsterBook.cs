using SwBot.Core.Actions.Models;
using SwBot.Core.Settings;

namespace SwBot.Core.Actions.Farm;

/// <summary>
/// The RTA books of a settings profile, one page per mode, kept as its document "RtaMonsters".
/// The farm writes a page's snapshot after reading the pick grid; the user picks from it.
/// </summary>
public class CRtaMonsterBook(Guid profile)
{
    public const string DocumentName = "RtaMonsters";
    public const int MaxPriority = 10;
    public const int MaxLeaders = 5;

    private readonly object _lock = new();
    private readonly Dictionary<ERtaMode, RtaMonsterBookPage> _pages =
        ProfileDocuments.Load<Dictionary<ERtaMode, RtaMonsterBookPage>>(profile, DocumentName) ?? [];

    public RtaMonsterBookPage Read(ERtaMode mode)
    {
        lock (_lock)
            return _pages.GetValueOrDefault(mode) ?? RtaMonsterBookPage.Empty;
    }

    /// <summary>
    /// Replaces the snapshot with the tiles read now. A tile showing a monster already in the
    /// snapshot or the priority keeps that monster's id, so the user's picks stay valid.
    /// </summary>
    public void Snapshot(ERtaMode mode, IReadOnlyList<byte[]> tiles, DateTime takenAtUtc)
    {
        lock (_lock)
        {
            var page = Read(mode);
            var known = page.Snapshot.Concat(page.Priority).ToList();
            var used = new HashSet<string>();
            var snapshot = tiles.Select(png =>
            {
                var id = known.FirstOrDefault(tile => !used.Contains(tile.Id) && RtaMonsterMatcher.IsSameMonster(tile.Png, png))?.Id
                         ?? Guid.NewGuid().ToString("N")[..12];
                used.Add(id);
                return new RtaMonsterTile(id, png);
            }).ToList();
            Store(mode, page with { Snapshot = snapshot, TakenAtUtc = DateTime.SpecifyKind(takenAtUtc, DateTimeKind.Utc) });
        }
    }

    /// <summary>
    /// Sets the monsters picked first. False, and nothing changes, when an id is neither in the
    /// snapshot nor already picked first, is there twice, or there are more than MaxPriority.
    /// Leaders no longer picked first are dropped.
    /// </summary>
    public bool SetPriority(ERtaMode mode, IReadOnlyList<string> ids)
    {
        lock (_lock)
        {
            var page = Read(mode);
            var known = page.Snapshot.Concat(page.Priority).DistinctBy(tile => tile.Id).ToDictionary(tile => tile.Id);
            if (ids.Count > MaxPriority || ids.Distinct().Count() != ids.Count || !ids.All(known.ContainsKey))
                return false;
            Store(mode, page with
            {
                Priority = [.. ids.Select(id => known[id])],
                Leaders = [.. page.Leaders.Where(tile => ids.Contains(tile.Id))],
            });
            return true;
        }
    }

    /// <summary>Sets the leader attempts; false, and nothing changes, unless every id is picked first, once, and at most MaxLeaders.</summary>
    public bool SetLeaders(ERtaMode mode, IReadOnlyList<string> ids)
    {
        lock (_lock)
        {
            var page = Read(mode);
            if (ids.Count > MaxLeaders || ids.Distinct().Count() != ids.Count || !ids.All(id => page.Priority.Any(tile => tile.Id == id)))
                return false;
            Store(mode, page with { Leaders = [.. ids.Select(id => page.Priority.First(tile => tile.Id == id))] });
            return true;
        }
    }

    /// <summary>Throws IOException or UnauthorizedAccessException.</summary>
    private void Store(ERtaMode mode, RtaMonsterBookPage page)
    {
        _pages[mode] = page;
        ProfileDocuments.Save(profile, DocumentName, _pages);
    }
}
