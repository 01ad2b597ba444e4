using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace SwBot.Daemon;

internal static partial class DaemonApi
{
    /// <summary>
    /// Asks the farm of the device to stop and answers at once, with the farm stopping or stopped;
    /// a device with no bot or no farm running answers the same way.
    /// </summary>
    static async Task<IResult> StopAsync(string id, DaemonRuntime runtime, IBots bots, IProfiles profiles)
    {
        var found = Find(runtime, id);
        if (found.Error is not null)
            return found.Error;
        if (bots.TryGet(found.Device!) is { } bot)
            await Task.Run(bot.Farm.Stop);
        return Results.Ok(InstanceMapper.ToDto(found.Device!, bots, profiles));
    }

    /// <summary>Looks for the devices again and opens the bots of those that are connected.</summary>
    static Task<IResult> RefreshAsync(DaemonRuntime runtime, IBots bots, IProfiles profiles, ILoggerFactory loggers) =>
        RefreshDevicesAsync(null, runtime, bots, profiles, loggers);

    /// <summary>Connects a device by its address (adb connect), then looks for the devices again.</summary>
    static Task<IResult> AddDeviceAsync(AddDeviceRequest request, DaemonRuntime runtime, IBots bots, IProfiles profiles,
        ILoggerFactory loggers)
    {
        if (string.IsNullOrWhiteSpace(request.ConnectionString))
            return Task.FromResult(Results.Problem("Give the address of the device, such as 127.0.0.1:5555.",
                statusCode: StatusCodes.Status400BadRequest, title: "No address"));
        return RefreshDevicesAsync(request.ConnectionString.Trim(), runtime, bots, profiles, loggers);
    }

    static async Task<IResult> RefreshDevicesAsync(string? connectionString, DaemonRuntime runtime, IBots bots, IProfiles profiles,
        ILoggerFactory loggers)
    {
        if (runtime.Host is not { } host)
            return NotRunning(runtime);
        var logger = loggers.CreateLogger("SwBot.Daemon.Api");
        await Task.Run(() => OpenConnected(bots, profiles, host.Devices.Refresh(connectionString), logger));
        return Results.Ok(InstanceMapper.List(runtime, bots, profiles));
    }
}
