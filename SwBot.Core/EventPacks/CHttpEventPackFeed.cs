namespace SwBot.Core.EventPacks;

/// <summary>
/// The event-pack feed over HTTP: <c>{Url}/packs.json</c> lists the packs, and
/// <c>{Url}/{id}/samples/{file}</c> is each sample picture. With no URL set there is no feed.
/// </summary>
public sealed class CHttpEventPackFeed(string? url = null) : IEventPackFeed
{
    private static readonly HttpClient Client = new() { Timeout = TimeSpan.FromSeconds(30) };

    /// <summary>The feed's address: the daemon's Daemon:EventPackFeed setting, else SWBOT_EVENTPACK_FEED.</summary>
    public static string? Url { get; set; } = Environment.GetEnvironmentVariable("SWBOT_EVENTPACK_FEED");

    private string? Base => (url ?? Url)?.TrimEnd('/');

    public IReadOnlyList<CEventPack>? Packs() =>
        string.IsNullOrWhiteSpace(Base) ? null
        : GarneRia.Common.CJsonHelper.Deserialize<List<CEventPack>>(Get($"{Base}/packs.json", Client.GetStringAsync)) ?? [];

    public byte[] Sample(string packId, string file) =>
        Get($"{Base}/{Uri.EscapeDataString(packId)}/samples/{Uri.EscapeDataString(file)}", Client.GetByteArrayAsync);

    private static T Get<T>(string address, Func<string, Task<T>> get) => get(address).GetAwaiter().GetResult();
}
