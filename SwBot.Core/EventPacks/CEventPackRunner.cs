namespace SwBot.Core.EventPacks;

/// <summary>
/// Runs a pack on a device: finds the event card on a fresh screenshot and taps it (its centre
/// moved by ClickDx, ClickDy), waits OpenWaitMs, then finds and taps each reward the same way on a
/// fresh screenshot. The run stops at the card when it is not found; a reward not found is skipped.
/// </summary>
public static class CEventPackRunner
{
    /// <param name="capture">Takes a screenshot and gives the path of its file.</param>
    /// <param name="touch">Taps the device at a point; false when the tap was not sent.</param>
    /// <param name="wait">Waits the given milliseconds.</param>
    public static CEventPackResult Run(CEventPackStore store, CEventPack pack, double threshold,
        Func<string> capture, Func<int, int, bool> touch, Action<int> wait)
    {
        var result = new CEventPackResult();
        var targets = new[] { pack.EventCard }.Concat(pack.Rewards).ToList();
        for (var index = 0; index < targets.Count; index++)
        {
            var step = Step(store, pack.Id, targets[index], index, threshold, capture, touch);
            result.Steps.Add(step);
            if (step.Status == EEventPackStepStatus.Tapped)
            {
                result.Taps++;
                wait(pack.OpenWaitMs);
            }
            else if (index == 0) break;
        }

        result.Completed = result.Steps.Count == targets.Count && result.Steps.All(step => step.Status == EEventPackStepStatus.Tapped);
        return result;
    }

    private static CEventPackStep Step(CEventPackStore store, string packId, CEventPackTarget target, int index,
        double threshold, Func<string> capture, Func<int, int, bool> touch)
    {
        var step = new CEventPackStep { Index = index, Name = target.Sample };
        var sample = string.IsNullOrEmpty(target.Sample) ? null : store.SamplePath(packId, target.Sample);
        if (sample is null)
        {
            step.Status = EEventPackStepStatus.NoSample;
            step.Message = $"The pack has no sample '{target.Sample}'.";
            return step;
        }

        try
        {
            var match = EventPackMatcher.Find(capture(), sample, threshold, null);
            step.Score = match.Score;
            if (!match.Found)
            {
                step.Status = EEventPackStepStatus.NotFound;
                step.Message = $"Not on the screen (score {match.Score:0.###}).";
                return step;
            }

            (step.X, step.Y) = (match.CenterX + target.ClickDx, match.CenterY + target.ClickDy);
            if (!touch(step.X.Value, step.Y.Value))
            {
                step.Status = EEventPackStepStatus.Failed;
                step.Message = "The tap was not sent.";
                return step;
            }

            step.Status = EEventPackStepStatus.Tapped;
            step.RewardTaken = index > 0;
        }
        catch (Exception e)
        {
            step.Status = EEventPackStepStatus.Failed;
            step.Message = e.Message;
        }

        return step;
    }
}
