using SwBot.Core.Actions;
using SwBot.Core.FarmControl;

namespace SwBot.Daemon;

/// <summary>
/// The devices of the host with their bots, and the task log of a bot, as the api sends them.
/// </summary>
public static class InstanceMapper
{
    /// <summary>Every device of the host; none without a host.</summary>
    public static IReadOnlyList<InstanceDto> List(DaemonRuntime runtime, IBots bots, IProfiles profiles) =>
        (runtime.Host?.Devices.Devices ?? []).Select(device => ToDto(device, bots, profiles)).ToList();

    public static InstanceDto ToDto(DeviceEntry device, IBots bots, IProfiles profiles)
    {
        var profile = profiles.Current(device.Serial);
        var bot = bots.TryGet(device);
        var farm = bot?.Farm;
        return new InstanceDto(
            device.Id.ToString("N"),
            device.Serial,
            device.Info.DisplayName,
            profile?.Name,
            profile?.Id,
            device.IsConnected,
            device.Error,
            bot is not null,
            bot is null ? bots.OpenError(device) : null,
            // A farm that never ran or has ended is stopped alike.
            farm?.Status switch
            {
                ETaskStatus.Running => FarmStatus.Running,
                ETaskStatus.Stopping => FarmStatus.Stopping,
                _ => FarmStatus.Stopped,
            },
            farm is null ? null : CurrentFarmMapper.ToDto(farm.CurrentFarm, farm.Interlude),
            bot is null ? null : ToDto(bot.ReadStatus()),
            device.EmulatorClosure is not null);
    }

    /// <summary>
    /// The steps new or changed after <paramref name="fromUsn"/>; of the last
    /// <paramref name="lastActions"/> runs only and the newest <paramref name="maxSteps"/> only, when
    /// these are not 0. Without a bot the page is empty.
    /// </summary>
    public static LogPageDto ToLogPage(IBot? bot, ulong fromUsn, int lastActions, int maxSteps) =>
        bot is null ? new LogPageDto(0, [], "") : ToLogPage(bot.Log, fromUsn, lastActions, maxSteps);

    public static LogPageDto ToLogPage(TaskLog log, ulong fromUsn, int lastActions, int maxSteps)
    {
        // The top is read before the steps: a step changed in between comes again on the next page
        // rather than never.
        var top = log.TopUsn;
        IEnumerable<TaskStep> steps = log.ExportSteps(fromUsn);
        if (lastActions > 0)
        {
            var actions = log.ExportSteps(0).Select(step => step.ActionId).Distinct().Order().TakeLast(lastActions).ToHashSet();
            steps = steps.Where(step => actions.Contains(step.ActionId));
        }
        if (maxSteps > 0)
            steps = steps.TakeLast(maxSteps);
        return new LogPageDto(top, steps.Select(ToDto).ToList(), log.Epoch);
    }

    private static LogStepDto ToDto(TaskStep step) => new(
        step.Id, step.ActionId, step.Action, step.Usn,
        step.Status switch
        {
            StepStatus.Succeeded => LogStatus.Succeeded,
            StepStatus.Warning => LogStatus.Warning,
            StepStatus.Failed => LogStatus.Failed,
            _ => LogStatus.None,
        },
        step.Message, step.Time);

    /// <summary>What the bot does not read yet is sent as not known.</summary>
    private static BotStatusDto ToDto(BotStatusInfo status) => new(
        ToDto(status.MagicShop), ToDto(status.Arena), null, null,
        ScoutStatus.Unknown, StorageStatus.Unknown, StorageStatus.Unknown, StorageStatus.Unknown, null);

    private static TimerDto ToDto(TimerInfo timer) => new(timer.LastCheckedAtUtc, timer.PeriodSeconds, timer.IsTurnedOn);
}
