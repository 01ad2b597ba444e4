using SwBot.Core.Resources;

namespace SwBot.Tests.Infra;

public class ResourceMonitorTests
{
    [Fact]
    public void Levels_history_and_the_csv_cap()
    {
        var folder = Directory.CreateTempSubdirectory("swbot-resources").FullName;
        var csv = Path.Combine(folder, "Resources.csv");
        var commits = new Queue<long>([50, 85, 95, 10]);
        var logged = new List<string>();
        var monitor = new ResourceMonitor(
            () => new ResourceSample(DateTime.Now, commits.Dequeue(), 100, 0, 0, 0, []), csv, logged.Add, 200, 3);

        var levels = commits.ToArray().Select(_ => { monitor.Sample(); return monitor.Level; }).ToList();

        Assert.Equal([ResourceLevel.Ok, ResourceLevel.Warning, ResourceLevel.Critical, ResourceLevel.Ok], levels);
        Assert.Equal(3, logged.Count);
        Assert.Equal([85L, 95, 10], monitor.State.History.Select(sample => sample.CommitBytes));
        // Past 200 bytes the file keeps its header and its newer half.
        var lines = File.ReadAllLines(csv);
        Assert.StartsWith("Time,", lines[0]);
        Assert.True(lines.Length < 5);
        Assert.EndsWith("Ok,", lines[^1]);
        Directory.Delete(folder, true);
    }
}
