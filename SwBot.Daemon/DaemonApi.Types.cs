/*
 * Private API helpers: a lookup result holding a host, a device or an error, and four routine
 * command kinds.
 */
using Microsoft.AspNetCore.Http;
using SwBot.Core.Hosting;

namespace SwBot.Daemon;

internal static partial class DaemonApi
{
    private readonly record struct Found(BotHost? Host, DeviceEntry? Device, IResult? Error);

    private enum RoutineCommandKind
    {
        Reset,
        Due,
        Done,
        Undone
    }
}
