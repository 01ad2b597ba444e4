using GarneRia.Engine.Device;
using Microsoft.AspNetCore.Http;

namespace SwBot.Daemon;

internal static partial class DaemonApi
{
    /// <summary>
    /// Runs a command of the watcher on the emulator <paramref name="id"/> and answers with the whole
    /// emulator list as it is afterwards: 404 for an unknown emulator, 409 for a farm that did not
    /// stop, 500 when the command fails.
    /// </summary>
    static async Task<IResult> EmulatorCommandAsync(string id, Func<string, Task<EmulatorCommandStatus>> command,
        IEmulatorInstances emulators, DaemonRuntime runtime)
    {
        try
        {
            return await command(id) switch
            {
                EmulatorCommandStatus.UnknownEmulator => Results.Problem(
                    $"There is no emulator {id}. Take the id from the list of emulators.",
                    statusCode: StatusCodes.Status404NotFound, title: "Unknown emulator"),
                EmulatorCommandStatus.FarmDidNotStop => Results.Problem(
                    "The farm did not stop in time; the emulator is left as it was.",
                    statusCode: StatusCodes.Status409Conflict, title: "Farm did not stop"),
                _ => Results.Ok(EmulatorMapper.List(emulators, runtime)),
            };
        }
        catch (Exception error)
        {
            return Results.Problem(error.Message, statusCode: StatusCodes.Status500InternalServerError,
                title: "Can not run the command on the emulator");
        }
    }
}
