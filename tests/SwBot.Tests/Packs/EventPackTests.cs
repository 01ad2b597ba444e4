using System.Net;
using OpenCvSharp;
using SwBot.Core.EventPacks;

namespace SwBot.Tests.Packs;

/// <summary>The event-pack store, matcher, runner and sync, on temporary folders and drawn screens.</summary>
public sealed class EventPackTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("swbot-packs-").FullName;
    private readonly CEventPackStore _store;

    public EventPackTests() => _store = new CEventPackStore(Path.Combine(_root, "store"));

    public void Dispose() => Directory.Delete(_root, true);

    /// <summary>A 1280x720 screen of noise with a drawn card; its file path, and a PNG of the card cut from it.</summary>
    internal static (string Shot, byte[] Card) Screen(string folder, string name = "shot.png")
    {
        using var screen = new Mat(720, 1280, MatType.CV_8UC3);
        Cv2.Randu(screen, Scalar.All(0), Scalar.All(60));
        screen.Rectangle(new Rect(600, 300, 80, 50), Scalar.Red, -1);
        screen.PutText("GO", new Point(615, 340), HersheyFonts.HersheySimplex, 1.2, Scalar.White, 3);
        var shot = Path.Combine(folder, name);
        screen.SaveImage(shot);
        using var card = new Mat(screen, new Rect(590, 290, 100, 70));
        return (shot, card.ImEncode(".png"));
    }

    private static CEventPack Pack(string id, string name, int rewards = 1) => new()
    {
        Id = id, Name = name, EventCard = new() { Sample = "card.png", ClickDx = 5 },
        Rewards = Enumerable.Range(0, rewards).Select(_ => new CEventPackTarget { Sample = "card.png" }).ToList(),
    };

    [Fact]
    public void MatcherFindsPresentSampleAndNotAbsentOrFlatOnes()
    {
        var (shot, card) = Screen(_root);
        var sample = Path.Combine(_root, "card.png");
        File.WriteAllBytes(sample, card);

        var found = EventPackMatcher.Find(shot, sample, 0.9, null);
        Assert.True(found.Found);
        Assert.Equal((640, 325), (found.CenterX, found.CenterY));
        // Outside the area the card is not there; an area past the screen is clamped.
        Assert.False(EventPackMatcher.Find(shot, sample, 0.9, new CEventPackArea { X = 0, Y = 0, Width = 500, Height = 300 }).Found);
        Assert.True(EventPackMatcher.Find(shot, sample, 0.9, new CEventPackArea { X = 500, Y = 200, Width = 5000, Height = 5000 }).Found);

        using (var other = new Mat(40, 40, MatType.CV_8UC3, Scalar.Green)) { other.Circle(20, 20, 10, Scalar.Blue, -1); other.SaveImage(sample); }
        Assert.False(EventPackMatcher.Find(shot, sample, 0.9, null).Found);
        using (var flat = new Mat(40, 40, MatType.CV_8UC3, Scalar.All(30))) flat.SaveImage(sample);
        Assert.Equal(0, EventPackMatcher.Find(shot, sample, 0.9, null).Score);
        Assert.Throws<IOException>(() => EventPackMatcher.Find(Path.Combine(_root, "none.png"), sample, 0.9, null));
    }

    [Fact]
    public void StoreKeepsLocalPacksEditableAndServerPacksReadOnly()
    {
        var (_, card) = Screen(_root);
        var local = _store.SaveLocal(Pack("", "Local", 2));
        Assert.Matches("^[0-9a-f]{32}$", local.Id);
        Assert.True(_store.SaveSample(local.Id, "card.png", card));
        Assert.Equal(["card.png"], _store.Samples(local.Id));
        Assert.Throws<EventPackException>(() => _store.SaveSample(local.Id, "card.png", [1, 2, 3]));
        Assert.Throws<EventPackException>(() => _store.SaveSample(local.Id, "../x.png", card));
        Assert.Throws<EventPackException>(() => _store.SaveLocal(new CEventPack { Id = "x", Name = "" }));
        Assert.Throws<EventPackException>(() => _store.SaveLocal(new CEventPack
            { Id = "x", Name = "X", ValidFrom = new DateTime(2026, 5, 2), ValidTo = new DateTime(2026, 5, 1) }));

        _store.SaveServer(Pack("srv", "Server"), new Dictionary<string, byte[]> { ["card.png"] = card });
        Assert.True(_store.IsFromServer("srv"));
        Assert.False(_store.IsFromServer(local.Id));
        Assert.Throws<EventPackException>(() => _store.SaveLocal(Pack("srv", "Mine")));
        Assert.Throws<EventPackException>(() => _store.DeleteLocal("srv"));
        Assert.Throws<EventPackException>(() => _store.DeleteSample("srv", "card.png"));
        Assert.Equal(["Local", "Server"], _store.List().Select(pack => pack.Name));

        Assert.True(_store.DeleteLocal(local.Id));
        Assert.False(_store.DeleteLocal(local.Id));
        Assert.Null(_store.Get(local.Id));
    }

    [Fact]
    public void RewardsOnCountsEnabledPacksValidThatDay()
    {
        _store.SaveLocal(Pack("a", "A", 2));
        var may = Pack("b", "B", 3);
        (may.ValidFrom, may.ValidTo) = (new DateTime(2026, 5, 1), new DateTime(2026, 5, 31));
        _store.SaveLocal(may);
        _store.SaveLocal(Pack("off", "Off", 7));

        Assert.Equal(5, _store.RewardsOn(["a", "b", "b", "missing"], new DateTime(2026, 5, 31, 23, 0, 0)));
        Assert.Equal(2, _store.RewardsOn(["a", "b"], new DateTime(2026, 6, 1)));
    }

    [Fact]
    public void RunTapsTheCardThenEachRewardFound()
    {
        var (shot, card) = Screen(_root);
        var pack = _store.SaveLocal(Pack("run", "Run", 2));
        pack.Rewards[1].Sample = "gone.png";
        _store.SaveSample("run", "card.png", card);
        List<(int, int)> taps = [];

        var result = CEventPackRunner.Run(_store, pack, 0.9, () => shot, (x, y) => { taps.Add((x, y)); return true; }, _ => { });

        Assert.False(result.Completed);
        Assert.Equal([(645, 325), (640, 325)], taps);
        Assert.Equal([EEventPackStepStatus.Tapped, EEventPackStepStatus.Tapped, EEventPackStepStatus.NoSample], result.Steps.Select(step => step.Status));
        Assert.Equal([false, true, false], result.Steps.Select(step => step.RewardTaken));

        // Without the card on the screen the run stops at it.
        using (var blank = new Mat(720, 1280, MatType.CV_8UC3, Scalar.All(10))) blank.SaveImage(shot);
        result = CEventPackRunner.Run(_store, pack, 0.9, () => shot, (_, _) => throw new InvalidOperationException(), _ => { });
        Assert.Equal(EEventPackStepStatus.NotFound, Assert.Single(result.Steps).Status);
    }

    [Fact]
    public void SyncBringsNewChangedAndRemovedServerPacks()
    {
        var feed = Path.Combine(_root, "feed");
        var (_, card) = Screen(_root);
        void Publish(params CEventPack[] packs)
        {
            File.WriteAllText(Path.Combine(feed, "packs.json"), GarneRia.Common.CJsonHelper.Serialize(packs));
            foreach (var pack in packs)
            {
                Directory.CreateDirectory(Path.Combine(feed, pack.Id, "samples"));
                File.WriteAllBytes(Path.Combine(feed, pack.Id, "samples", "card.png"), card);
            }
        }
        Directory.CreateDirectory(feed);
        using var server = new FolderServer(feed);
        List<string> log = [];
        List<string> received = [];
        var sync = new CEventPackSync(_store, new CHttpEventPackFeed(server.Url), pack => received.Add(pack.Id), log.Add);
        _store.SaveLocal(Pack("mine", "Mine"));

        Publish(Pack("one", "One"), Pack("two", "Two"));
        sync.Run();
        Assert.Equal(["one", "two"], _store.News().Select(pack => pack.Id));
        Assert.Equal(["one", "two"], received);
        Assert.True(File.Exists(_store.SamplePath("one", "card.png")));

        _store.ClearNews();
        Publish(Pack("one", "One, renamed"));
        sync.Run();
        Assert.Equal("One, renamed", _store.Get("one")!.Name);
        Assert.Null(_store.Get("two"));
        Assert.NotNull(_store.Get("mine"));
        Assert.Empty(_store.News());
        Assert.Equal("Event packs: 0 new, 1 changed, 1 removed.", log[^1]);

        sync.Run();
        Assert.Equal("Event packs: 0 new, 0 changed, 0 removed.", log[^1]);
        new CEventPackSync(_store, new CHttpEventPackFeed(""), null, log.Add).Run();
        Assert.Contains("no feed", log[^1]);
    }

    /// <summary>Serves the files of a folder on a loopback port.</summary>
    private sealed class FolderServer : IDisposable
    {
        private readonly HttpListener _listener = new();

        public FolderServer(string folder)
        {
            var port = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            port.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
            port.Stop();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    var context = await _listener.GetContextAsync();
                    var file = Path.Combine(folder, Uri.UnescapeDataString(context.Request.Url!.AbsolutePath.TrimStart('/')));
                    context.Response.StatusCode = File.Exists(file) ? 200 : 404;
                    if (File.Exists(file)) await context.Response.OutputStream.WriteAsync(await File.ReadAllBytesAsync(file));
                    context.Response.Close();
                }
            });
        }

        public string Url { get; }

        public void Dispose() => _listener.Close();
    }
}
