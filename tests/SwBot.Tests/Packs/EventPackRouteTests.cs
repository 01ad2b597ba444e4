using System.Net;
using System.Net.Http.Json;
using GarneRia.Common;
using Microsoft.Extensions.DependencyInjection;
using OpenCvSharp;
using SwBot.Core.EventPacks;
using SwBot.Core.Settings;
using SwBot.Daemon.Contracts;
using SwBot.Tests.Device;
using SwBot.Tests.Infra;

namespace SwBot.Tests.Packs;

/// <summary>The event-pack and mat-sample routes through the daemon's Program in developer mode.</summary>
[Collection("AppPaths")]
public sealed class EventPackRouteTests : DeveloperRouteTests
{
    private readonly byte[] _screen, _card, _reward;

    public EventPackRouteTests()
    {
        // The developer device's screens: each screenshot it takes is the next of these files.
        var device = Directory.CreateDirectory(Path.Combine(Folder, "Developer", "Device")).FullName;
        (var shot, _card) = EventPackTests.Screen(device, "1.png");
        for (var i = 2; i < 5; i++) File.Copy(shot, Path.Combine(device, $"{i}.png"));
        _screen = File.ReadAllBytes(shot);
        using (var screen = Cv2.ImDecode(_screen, ImreadModes.Color)) _reward = new Mat(screen, new Rect(600, 300, 80, 50)).ImEncode(".png");
    }

    /// <summary>The developer device once its bot is opened, with the drawn screen as its last screenshot.</summary>
    private async Task<InstanceDto> DeveloperWithScreen()
    {
        var device = await Developer();
        Assert.Equal(HttpStatusCode.NoContent, (await Client.PutAsync($"/api/instances/{device.Id}/screenshot", new ByteArrayContent(_screen))).StatusCode);
        return device;
    }

    private static async Task<T> Ok<T>(Task<HttpResponseMessage> request)
    {
        var response = await request;
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        return (await response.Content.ReadFromJsonAsync<T>(Json))!;
    }

    private static async Task<HttpStatusCode> Status(Task<HttpResponseMessage> request) => (await request).StatusCode;

    [Fact]
    public async Task LocalPackIsMadeGivenSamplesFoundRunChangedAndDeleted()
    {
        var device = await DeveloperWithScreen();
        var body = new EventPackDto("", "Spring", null, null, new("card.png", 7, 3), 0, [new("card.png", 0, 0), new("reward.png", 0, 0)], "");
        var pack = await Ok<EventPackDto>(Client.PostAsJsonAsync(ApiRoutes.EventPacks, body, Json));
        Assert.Equal(("local", 2), (pack.Source, pack.Rewards!.Count));
        Assert.Equal(HttpStatusCode.BadRequest, await Status(Client.PostAsJsonAsync(ApiRoutes.EventPacks, body with { ValidTo = "1.4.2026" }, Json)));

        var card = ApiRoutes.EventPackSampleOf(pack.Id, "card.png");
        Assert.Equal(HttpStatusCode.NoContent, await Status(Client.PutAsync(card, new ByteArrayContent(_card))));
        Assert.Equal(HttpStatusCode.NoContent, await Status(Client.PutAsync(ApiRoutes.EventPackSampleOf(pack.Id, "reward.png"), new ByteArrayContent(_reward))));
        Assert.Equal(HttpStatusCode.BadRequest, await Status(Client.PutAsync(card, new ByteArrayContent("not a picture"u8.ToArray()))));
        Assert.Equal(_card, await Client.GetByteArrayAsync(card));
        Assert.Equal(["card.png", "reward.png"], (await Ok<EventPackSamplesDto>(Client.GetAsync(ApiRoutes.EventPackSamplesOf(pack.Id)))).Files);

        var found = await Ok<EventPackFindDto>(Client.PostAsJsonAsync(ApiRoutes.EventPackFind(device.Id), new EventPackFindRequest(pack.Id, "reward", 1), Json));
        Assert.Equal((true, 640, 325), (found.Found, found.X, found.Y));
        var log = Path.Combine(Log.LogDirectoryPath, "main.log");
        var logged = File.Exists(log) ? new FileInfo(log).Length : 0;
        var run = await Ok<EventPackRunDto>(Client.PostAsJsonAsync(ApiRoutes.EventPackRun(device.Id), new EventPackRunRequest(pack.Id), Json));
        Assert.Equal((true, 3), (run.Completed, run.Taps));
        using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
        {
            reader.BaseStream.Position = logged;
            Assert.Contains("FAKE DEVICE: touch 647, 328", await reader.ReadToEndAsync());
        }

        // The day-stats expect the rewards of the packs the profile has turned on.
        ProfileDocuments.Save(device.ProfileId!.Value, "event-packs", new[] { pack.Id });
        Assert.All(await Ok<List<DayStatsDto>>(Client.GetAsync(ApiRoutes.DayStats(device.Id))), day => Assert.Equal(2, day.EventRewardsExpected));

        await Ok<EventPackDto>(Client.PutAsJsonAsync(ApiRoutes.EventPackOf(pack.Id), pack with { Name = "Summer", Rewards = null }, Json));
        var changed = await Ok<EventPackDto>(Client.GetAsync(ApiRoutes.EventPackOf(pack.Id)));
        Assert.Equal(("Summer", 0), (changed.Name, changed.Rewards!.Count));
        Assert.Equal(HttpStatusCode.NoContent, await Status(Client.DeleteAsync(card)));
        Assert.Equal(HttpStatusCode.NotFound, await Status(Client.GetAsync(card)));
        Assert.Equal(HttpStatusCode.NoContent, await Status(Client.DeleteAsync(ApiRoutes.EventPackOf(pack.Id))));
        Assert.Equal(HttpStatusCode.NotFound, await Status(Client.GetAsync(ApiRoutes.EventPackOf(pack.Id))));
    }

    [Fact]
    public async Task ServerPackIsInTheNewsAndReadOnly()
    {
        var store = Factory.Services.GetRequiredService<CEventPackStore>();
        store.SaveServer(new CEventPack { Id = "srv", Name = "From server" }, new Dictionary<string, byte[]>());
        store.AddNews("srv");

        Assert.Equal([new EventPackNewsItemDto("srv", "From server")], (await Ok<EventPackNewsDto>(Client.GetAsync(ApiRoutes.EventPackNews))).Packs);
        Assert.Equal("server", (await Ok<EventPackDto>(Client.GetAsync(ApiRoutes.EventPackOf("srv")))).Source);
        Assert.Equal(HttpStatusCode.Conflict, await Status(Client.DeleteAsync(ApiRoutes.EventPackOf("srv"))));
        Assert.Equal(HttpStatusCode.Conflict, await Status(Client.PutAsync(ApiRoutes.EventPackSampleOf("srv", "a.png"), new ByteArrayContent(_card))));
        Assert.Equal(HttpStatusCode.NoContent, await Status(Client.DeleteAsync(ApiRoutes.EventPackNews)));
        Assert.Empty((await Ok<EventPackNewsDto>(Client.GetAsync(ApiRoutes.EventPackNews))).Packs);
    }

    [Fact]
    public async Task MatSampleIsAddedToASourceTreeListedFoundAndChanged()
    {
        var id = (await DeveloperWithScreen()).Id;
        var find = $"/api/instances/{id}/developer/mat-sample-find";
        var area = new MatSampleAreaDto(500, 250, 300, 200);
        var add = new AddMatSampleRequest("GoCard", "events", 0.9, Convert.ToBase64String(_card), area);
        Assert.True((await Ok<EventPackFindDto>(Client.PostAsJsonAsync(find, new MatSampleFindRequest(null, Convert.ToBase64String(_reward), 0.9), Json))).Found);

        // A source tree where the daemon looks first, the test's own program folder: Enums.cs and the checkout's SwBot.sln.
        var tree = AppContext.BaseDirectory;
        Directory.CreateDirectory(Path.Combine(tree, "SwBot.Core", "Profile"));
        File.Copy(Path.Combine(FakeAdb.RepoRoot, "SwBot.Core", "Profile", "Enums.cs"), Path.Combine(tree, "SwBot.Core", "Profile", "Enums.cs"), true);
        File.Copy(Path.Combine(FakeAdb.RepoRoot, "SwBot.sln"), Path.Combine(tree, "SwBot.sln"), true);
        try
        {
            Assert.Empty((await Ok<MatSampleListDto>(Client.GetAsync("/api/developer/mat-samples"))).Samples);
            Assert.Equal("GoCard", (await Ok<MatSampleAddedDto>(Client.PostAsJsonAsync("/api/developer/mat-samples", add, Json))).EnumName);
            Assert.Equal(HttpStatusCode.BadRequest, await Status(Client.PostAsJsonAsync("/api/developer/mat-samples", add, Json)));
            Assert.Equal(HttpStatusCode.BadRequest, await Status(Client.PostAsJsonAsync("/api/developer/mat-samples",
                add with { Name = "Text", ImageBase64 = Convert.ToBase64String("not a picture"u8.ToArray()) }, Json)));
            Assert.Equal(new MatSampleInfoDto("GoCard", "events/GoCard.png", 0.9, area, 100, 70, true),
                Assert.Single((await Ok<MatSampleListDto>(Client.GetAsync("/api/developer/mat-samples"))).Samples));
            Assert.Equal(_card, await Client.GetByteArrayAsync("/api/developer/mat-samples/GoCard/image"));
            Assert.Equal(["events"], (await Ok<MatSampleFoldersDto>(Client.GetAsync("/api/developer/mat-sample-folders"))).Folders);
            var found = await Ok<EventPackFindDto>(Client.PostAsJsonAsync(find, new MatSampleFindRequest("GoCard", null, 0.9, area), Json));
            Assert.Equal((true, 640, 325), (found.Found, found.X, found.Y));

            await Ok<MatSampleAddedDto>(Client.PutAsJsonAsync("/api/developer/mat-samples/GoCard", new UpdateMatSampleRequest(0.7, null), Json));
            var changed = Assert.Single((await Ok<MatSampleListDto>(Client.GetAsync("/api/developer/mat-samples"))).Samples);
            Assert.Equal((0.7, null), (changed.Threshold, changed.SearchArea));
            Assert.Equal(HttpStatusCode.BadRequest, await Status(Client.PutAsJsonAsync("/api/developer/mat-samples/GoCard", new UpdateMatSampleRequest(0.7, new(0, 0, 50, 50)), Json)));
            Assert.Equal(HttpStatusCode.NotFound, await Status(Client.PutAsJsonAsync("/api/developer/mat-samples/Other", new UpdateMatSampleRequest(0.7, null), Json)));
        }
        finally
        {
            File.Delete(Path.Combine(tree, "SwBot.sln"));
            Directory.Delete(Path.Combine(tree, "SwBot.Core"), true);
        }
    }
}
