/*
 * Checks how InstanceMapper turns a TaskLog into a log page: the steps changed after a USN, the
 * steps of the last runs, the newest steps, and an empty page when there is no bot.
 */
using SwBot.Core.Hosting;
using SwBot.Daemon;
using SwBot.Daemon.Contracts;

namespace SwBot.Tests.Hosting;

public class InstanceMapperTests
{
    [Fact]
    public void ALogPageHoldsWhatChangedAfterTheUsnOfTheLastRunsAndTheNewestSteps()
    {
        var log = new TaskLog();
        var hall = log.NextActionId();
        var started = log.Add(hall, "Hall", "Started");
        log.Add(hall, "Hall", "Reward");
        var rift = log.NextActionId();
        log.Add(rift, "Rift", "Started");
        log.Add(rift, "Rift", "Battle");
        log.Update(started.Id, StepStatus.Succeeded, "Done");

        // Four adds and one update make USN 5, so asking after USN 4 returns only the step the
        // update changed.
        var changed = InstanceMapper.ToLogPage(log, 4, 0, 0);
        Assert.Equal((5ul, log.Epoch), (changed.TopUsn, changed.Epoch));
        var step = Assert.Single(changed.Steps);
        Assert.Equal((started.Id, LogStatus.Succeeded, "Done"), (step.Id, step.Status, step.Message));

        // One run gives the steps of Rift, three newest steps span both runs, and with two runs
        // and one step only the newest step comes back.
        Assert.Equal(["Rift", "Rift"], InstanceMapper.ToLogPage(log, 0, 1, 0).Steps.Select(s => s.Action));
        Assert.Equal(["Reward", "Started", "Battle"], InstanceMapper.ToLogPage(log, 0, 0, 3).Steps.Select(s => s.Message));
        Assert.Equal(["Battle"], InstanceMapper.ToLogPage(log, 0, 2, 1).Steps.Select(s => s.Message));
    }

    [Fact]
    public void WithoutABotTheLogPageIsEmpty()
    {
        var page = InstanceMapper.ToLogPage((IBot?)null, 0, 0, 0);
        Assert.Equal((0ul, ""), (page.TopUsn, page.Epoch));
        Assert.Empty(page.Steps);
    }
}
