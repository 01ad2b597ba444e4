namespace SwBot.Core.EventPacks;

/// <summary>Where the server's event packs come from.</summary>
public interface IEventPackFeed
{
    /// <summary>The packs the server has now; null when there is no feed to ask.</summary>
    IReadOnlyList<CEventPack>? Packs();

    /// <summary>The picture of one sample of a pack.</summary>
    byte[] Sample(string packId, string file);
}

/// <summary>
/// Brings the store's server packs to what the feed has: new packs are saved and put in the news,
/// changed ones (pack or picture) replaced, and the ones the feed no longer has deleted. Local
/// packs are left alone.
/// </summary>
public sealed class CEventPackSync(CEventPackStore store, IEventPackFeed feed, Action<CEventPack>? received, Action<string> log)
{
    public void Run()
    {
        var packs = feed.Packs();
        if (packs is null)
        {
            log("Event packs: no feed is set, nothing to sync.");
            return;
        }

        int added = 0, changed = 0, removed = 0;
        foreach (var pack in packs)
        {
            try
            {
                var samples = new[] { pack.EventCard }.Concat(pack.Rewards).Select(target => target.Sample)
                    .Where(file => !string.IsNullOrEmpty(file)).Distinct()
                    .ToDictionary(file => file!, file => CEventPackStore.NormalizeSample(feed.Sample(pack.Id, file!)));
                var old = store.IsFromServer(pack.Id) ? store.Get(pack.Id) : null;
                if (old is not null && Same(old, pack) && samples.All(pair =>
                        store.SamplePath(pack.Id, pair.Key) is { } path && File.ReadAllBytes(path).AsSpan().SequenceEqual(pair.Value)))
                    continue;

                store.SaveServer(pack, samples);
                if (old is null)
                {
                    added++;
                    store.AddNews(pack.Id);
                    received?.Invoke(pack);
                }
                else changed++;
            }
            catch (Exception e) when (e is EventPackException or IOException or HttpRequestException)
            {
                log($"Event pack '{pack.Id}' is skipped: {e.Message}");
            }
        }

        var kept = packs.Select(pack => pack.Id).ToHashSet();
        foreach (var id in store.ServerIds().Where(id => !kept.Contains(id)))
        {
            store.DeleteServer(id);
            removed++;
        }

        log($"Event packs: {added} new, {changed} changed, {removed} removed.");
    }

    private static bool Same(CEventPack a, CEventPack b) =>
        GarneRia.Common.CJsonHelper.Serialize(a) == GarneRia.Common.CJsonHelper.Serialize(b);
}
