/*
 * Guards each request whose path is under /api. A request passes with a Bearer token that
 * DaemonToken accepts or, without one, with a session cookie that SessionStore accepts. Any other
 * request gets a 401 problem response with WWW-Authenticate: Bearer and goes no further. When
 * Check renews a session, the cookie is sent again, so its browser-side expiry moves with the
 * server's.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace SwBot.Daemon;

internal static class TokenAuth
{
    public const string CookieName = "swbot_session";

    /// <summary>
    /// StartsWithSegments matches "/api" and "/api/x" but not "/apix". Paths such as /auth/session
    /// and static files skip this check.
    /// </summary>
    public static IApplicationBuilder UseTokenAuth(this IApplicationBuilder app)
        => app.UseWhen(context => context.Request.Path.StartsWithSegments("/api"), branch => branch.Use(async (HttpContext context, RequestDelegate next) =>
    {
        if (Authorized(context))
        {
            await next(context);
        }
        else
        {
            context.Response.Headers.WWWAuthenticate = "Bearer";
            await Results.Problem("Send the access token from daemon.json as 'Authorization: Bearer', or sign in at /auth/session.", statusCode: StatusCodes.Status401Unauthorized, title: "Unauthorized").ExecuteAsync(context);
        }
    }));

    public static string? SessionId(HttpRequest request) => request.Cookies[CookieName];

    public static void AppendSessionCookie(HttpResponse response, string sessionId)
    {
        // MaxAge matches SessionStore.Lifetime. HttpOnly keeps page scripts from reading the id,
        // and Strict SameSite keeps it off cross-site requests.
        response.Cookies.Append(CookieName, sessionId, new CookieOptions
        {
            HttpOnly = true,
            SameSite = SameSiteMode.Strict,
            Path = "/",
            MaxAge = SessionStore.Lifetime,
            IsEssential = true,
        });
    }

    /// <summary>
    /// The Path must match the one used when appending, or the browser keeps the cookie.
    /// </summary>
    public static void DeleteSessionCookie(HttpResponse response) =>
        response.Cookies.Delete(CookieName, new CookieOptions { Path = "/", SameSite = SameSiteMode.Strict });

    // The token can also be the session cookie the Web page has after signing in,
    // so a fresh page, a closed tab or another browser still reaches the daemon without the
    // token being typed by hand.

    private static bool Authorized(HttpContext context)
    {
        HttpRequest request = context.Request;
        string? header = request.Headers.Authorization;

        // A Bearer header decides on its own, so a wrong token fails even when a valid cookie is
        // present. The prefix is matched in any case and the rest is trimmed; "bearer  abc "
        // checks "abc".
        if (header?.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) == true)
        {
            return context.RequestServices.GetRequiredService<DaemonToken>().IsValid(header["Bearer ".Length..].Trim());
        }

        string? cookie = SessionId(request);

        switch (context.RequestServices.GetRequiredService<SessionStore>().Check(cookie))
        {
            case SessionCheck.Valid:
                return true;

            case SessionCheck.Renewed:
                // The cookie is not null here, because Check answers Invalid for a null or empty
                // id.
                AppendSessionCookie(context.Response, cookie!);
                return true;

            default:
                return false;
        }
    }
}
