using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace SwBot.Daemon;

/// <summary>The host check. Unless "ListenOnNetwork" is on, the daemon answers only to a loopback host; a request under any other host
/// is turned away.</summary>
internal static class HostGuard
{
    /// <summary>Adds the host check to the application.</summary>
    public static IApplicationBuilder UseHostGuard(this IApplicationBuilder app, DaemonSettings settings)
    {
        return app.Use(async (context, next) =>
        {
            // The check is on the Host header without its port, not on the client's address. With
            // ListenOnNetwork on, every host passes.
            if (!settings.ListenOnNetwork && !NetworkAddresses.IsLoopbackHost(context.Request.Host.Host))
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                await context.Response.WriteAsync("Invalid host: the daemon is not open to the network (see the settings of the daemon).");
                // Returning without next() ends the request, so later middleware and endpoints
                // never see it.
                return;
            }

            await next();
        });
    }
}
