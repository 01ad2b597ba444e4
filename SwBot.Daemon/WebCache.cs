/*
 * Sets Cache-Control on static files: paths under /assets are cached as immutable for a year, and
 * every other file is revalidated on each use.
 */
using Microsoft.AspNetCore.StaticFiles;

namespace SwBot.Daemon;

internal static class WebCache
{
    private const string Revalidate = "no-cache";
    /// <summary>
    /// 31536000 seconds is 365 days.
    /// </summary>
    private const string Forever = "public, max-age=31536000, immutable";

    public static void Apply(StaticFileResponseContext context)
    {
        bool fingerprinted = context.Context.Request.Path.StartsWithSegments("/assets");
        context.Context.Response.Headers.CacheControl = fingerprinted ? Forever : Revalidate;
    }
}
