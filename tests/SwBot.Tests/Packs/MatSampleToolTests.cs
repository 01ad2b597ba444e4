using SwBot.Core.EventPacks;
using SwBot.Core.Paths;
using SwBot.Daemon;
using SwBot.Daemon.Contracts;

namespace SwBot.Tests.Packs;

/// <summary>The mat-sample tool on a temporary copy of SwBot.Core/Profile/Enums.cs.</summary>
[Collection("AppPaths")]
public sealed class MatSampleToolTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("swbot-matsamples-").FullName;

    public MatSampleToolTests()
    {
        var repo = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(repo.FullName, "SwBot.sln"))) repo = repo.Parent!;
        Directory.CreateDirectory(Path.Combine(_root, "SwBot.Core", "Profile"));
        File.Copy(Path.Combine(repo.FullName, "SwBot.Core", "Profile", "Enums.cs"), Path.Combine(_root, "SwBot.Core", "Profile", "Enums.cs"));
        AppPaths.LocalApplicationFolder = Path.Combine(_root, "app");
    }

    public void Dispose() => Directory.Delete(_root, true);

    [Fact]
    public void AddedSampleIsListedFoundAndUpdated()
    {
        var (shot, card) = EventPackTests.Screen(_root);
        var area = new MatSampleAreaDto(500, 250, 300, 200);
        var request = new AddMatSampleRequest("GoCard", "events/cards", 0.857, Convert.ToBase64String(card), area);
        Assert.Null(CMatSampleTool.Validate(_root, request));

        var added = CMatSampleTool.Add(_root, request, card);
        Assert.Equal("GoCard", added.EnumName);
        Assert.Contains("[SampleFile(@\"events/cards/GoCard.png\", 0.86, 500, 250, 300, 200)]", File.ReadAllText(Path.Combine(_root, "SwBot.Core", "Profile", "Enums.cs")));
        Assert.Equal(["events", "events/cards"], CMatSampleTool.ListFolders(_root));
        Assert.Equal(new MatSampleInfoDto("GoCard", "events/cards/GoCard.png", 0.86, area, 100, 70, true), Assert.Single(CMatSampleTool.List(_root)));
        Assert.Contains("already a member", CMatSampleTool.Validate(_root, request with { Subfolder = null }));

        var image = CMatSampleTool.FindSource(_root, "GoCard")!.Value.Image!;
        var match = EventPackMatcher.Find(shot, image, 0.86, new CEventPackArea { X = 500, Y = 250, Width = 300, Height = 200 });
        Assert.True(match.Found);
        Assert.Equal(card, CMatSampleTool.ReadImage(_root, "GoCard"));

        var update = new UpdateMatSampleRequest(0.7, null);
        Assert.Null(CMatSampleTool.ValidateUpdate(_root, "GoCard", update, null, out _, out _));
        CMatSampleTool.Update(_root, "GoCard", update, null);
        var listed = Assert.Single(CMatSampleTool.List(_root));
        Assert.Equal((0.7, null), (listed.Threshold, listed.SearchArea));
        Assert.Contains("smaller than the sample (100 x 70)",
            CMatSampleTool.ValidateUpdate(_root, "GoCard", update with { SearchArea = new(0, 0, 50, 50) }, null, out _, out _));
        CMatSampleTool.ValidateUpdate(_root, "Other", update, null, out var missing, out _);
        Assert.True(missing);
    }
}
