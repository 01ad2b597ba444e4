using System.Net;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using SwBot.Core.EventPacks;
using SwBot.Core.Hosting;
using SwBot.Daemon;
using SwBot.Daemon.Contracts;

namespace SwBot.Tests.Packs;

/// <summary>The event-pack routes of the daemon on a loopback server with a store in a temporary folder.</summary>
public sealed class EventPackRouteTests : IAsyncLifetime
{
    private readonly string _root = Directory.CreateTempSubdirectory("swbot-pack-routes-").FullName;
    private CEventPackStore _store = null!;
    private WebApplication _app = null!;
    private HttpClient _http = null!;

    public async Task InitializeAsync()
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        _store = new CEventPackStore(Path.Combine(_root, "store"));
        builder.Services.AddSingleton(_store).AddSingleton(new DaemonRuntime()).AddSingleton<IBots>(_ => null!);
        _app = builder.Build();
        _app.MapEventPackApi();
        await _app.StartAsync();
        _http = new HttpClient { BaseAddress = new Uri(_app.Urls.First()) };
    }

    public async Task DisposeAsync()
    {
        await _app.DisposeAsync();
        Directory.Delete(_root, true);
    }

    [Fact]
    public async Task LocalPackIsMadeGivenSamplesChangedAndDeleted()
    {
        var (_, card) = EventPackTests.Screen(_root);
        var body = new EventPackDto("", "Spring", "2026-03-01", null, new("card.png", 0, 10), 500, [new("card.png", 0, 0), new("card.png", 5, 5)], "");
        var created = await _http.PostAsJsonAsync(ApiRoutes.EventPacks, body);
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        var pack = (await created.Content.ReadFromJsonAsync<EventPackDto>())!;
        Assert.Equal(("local", "2026-03-01", 2), (pack.Source, pack.ValidFrom, pack.Rewards!.Count));
        Assert.Equal(HttpStatusCode.BadRequest, (await _http.PostAsJsonAsync(ApiRoutes.EventPacks, body with { ValidTo = "1.4.2026" })).StatusCode);
        Assert.Equal(HttpStatusCode.Conflict, (await _http.PostAsJsonAsync(ApiRoutes.EventPacks, body with { Id = pack.Id })).StatusCode);

        var sample = ApiRoutes.EventPackSampleOf(pack.Id, "card.png");
        Assert.Equal(HttpStatusCode.NoContent, (await _http.PutAsync(sample, new ByteArrayContent(card))).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await _http.PutAsync(sample, new ByteArrayContent("not a picture"u8.ToArray()))).StatusCode);
        Assert.Equal(card, await _http.GetByteArrayAsync(sample));
        Assert.Equal(["card.png"], (await _http.GetFromJsonAsync<EventPackSamplesDto>(ApiRoutes.EventPackSamplesOf(pack.Id)))!.Files);

        var updated = await _http.PutAsJsonAsync(ApiRoutes.EventPackOf(pack.Id), pack with { Name = "Summer", Rewards = null });
        Assert.Equal("Summer", (await updated.Content.ReadFromJsonAsync<EventPackDto>())!.Name);
        Assert.Equal(["Summer"], (await _http.GetFromJsonAsync<List<EventPackDto>>(ApiRoutes.EventPacks))!.Select(p => p.Name));

        Assert.Equal(HttpStatusCode.NoContent, (await _http.DeleteAsync(sample)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _http.GetAsync(sample)).StatusCode);
        Assert.Equal(HttpStatusCode.NoContent, (await _http.DeleteAsync(ApiRoutes.EventPackOf(pack.Id))).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _http.GetAsync(ApiRoutes.EventPackOf(pack.Id))).StatusCode);
    }

    [Fact]
    public async Task ServerPackIsInTheNewsAndReadOnly()
    {
        _store.SaveServer(new CEventPack { Id = "srv", Name = "From server" }, new Dictionary<string, byte[]>());
        _store.AddNews("srv");

        Assert.Equal("server", (await _http.GetFromJsonAsync<EventPackDto>(ApiRoutes.EventPackOf("srv")))!.Source);
        Assert.Equal([new EventPackNewsItemDto("srv", "From server")], (await _http.GetFromJsonAsync<EventPackNewsDto>(ApiRoutes.EventPackNews))!.Packs);
        Assert.Equal(HttpStatusCode.Conflict, (await _http.DeleteAsync(ApiRoutes.EventPackOf("srv"))).StatusCode);
        Assert.Equal(HttpStatusCode.Conflict, (await _http.PutAsJsonAsync(ApiRoutes.EventPackOf("srv"),
            new EventPackDto("srv", "Mine", null, null, new("a.png", 0, 0), 0, null, ""))).StatusCode);
        Assert.Equal(HttpStatusCode.Conflict, (await _http.PutAsync(ApiRoutes.EventPackSampleOf("srv", "a.png"), new ByteArrayContent([1]))).StatusCode);

        Assert.Equal(HttpStatusCode.NoContent, (await _http.DeleteAsync(ApiRoutes.EventPackNews)).StatusCode);
        Assert.Empty((await _http.GetFromJsonAsync<EventPackNewsDto>(ApiRoutes.EventPackNews))!.Packs);
    }
}
