using Microsoft.AspNetCore.Routing;

namespace SwBot.Daemon;

/// <summary>
/// Signing in to the daemon: the session cookie in exchange for the token or the account's
/// credentials, signing out, and the account the bot works under.
/// </summary>
internal static class AuthApi
{
    private const string AuthTag = "Auth";

    public static IEndpointRouteBuilder MapAuthApi(this IEndpointRouteBuilder app)
    {
        app.MapPost(ApiRoutes.AuthSession, (SessionRequest request, DaemonToken token, SessionStore sessions,
                LoginThrottle throttle, HttpResponse response) =>
            {
                if (!throttle.TryEnter(out var retryAfter))
                    return TooMany(response, retryAfter);
                if (!token.IsValid(request.Token))
                {
                    throttle.Failed();
                    return Results.Problem("The token is wrong.", statusCode: StatusCodes.Status401Unauthorized, title: "Unauthorized");
                }

                throttle.Succeeded();
                TokenAuth.AppendSessionCookie(response, sessions.Create());
                return Results.NoContent();
            })
            .WithName("OpenSession").WithSummary("Swaps the access token for the session cookie").WithTags(AuthTag);

        app.MapPost(ApiRoutes.AuthLogin, async (LoginRequest request, DaemonSession session, SessionStore sessions,
                LoginThrottle throttle, HttpResponse response) =>
            {
                if (!throttle.TryEnter(out var retryAfter))
                    return TooMany(response, retryAfter);
                var outcome = await Task.Run(() => session.LogIn(request.Nickname, request.Password));
                if (outcome.Kind == LoginOutcomeKind.WrongCredentials)
                    throttle.Failed();
                else if (outcome.Kind == LoginOutcomeKind.Ok)
                {
                    throttle.Succeeded();
                    TokenAuth.AppendSessionCookie(response, sessions.Create());
                }
                return Results.Json(outcome, statusCode: StatusOf(outcome.Kind));
            })
            .WithName("LogIn").WithSummary("Signs in with the account the bot works under, and opens a session").WithTags(AuthTag)
            .Produces<LoginOutcome>();

        app.MapPost(ApiRoutes.AuthRegister, async (RegisterRequest request, DaemonSession session, SessionStore sessions,
                HttpResponse response) =>
            {
                var outcome = await Task.Run(() => session.Register(request.Nickname, request.Password));
                if (outcome is { Kind: RegisterOutcomeKind.Registered, Login.Kind: LoginOutcomeKind.Ok })
                    TokenAuth.AppendSessionCookie(response, sessions.Create());
                return Results.Json(outcome, statusCode: outcome.Kind switch
                {
                    RegisterOutcomeKind.Registered => StatusCodes.Status200OK,
                    RegisterOutcomeKind.Invalid => StatusCodes.Status400BadRequest,
                    RegisterOutcomeKind.Unreachable => StatusCodes.Status502BadGateway,
                    _ => StatusCodes.Status409Conflict,
                });
            })
            .WithName("Register").WithSummary("Makes a new account and signs in with it").WithTags(AuthTag)
            .Produces<RegisterOutcome>();

        app.MapPost(ApiRoutes.AuthLogout, (HttpRequest request, HttpResponse response, SessionStore sessions) =>
            {
                sessions.Revoke(TokenAuth.SessionId(request));
                TokenAuth.DeleteSessionCookie(response);
                return Results.NoContent();
            })
            .WithName("LogOut").WithSummary("Closes the session of this browser").WithTags(AuthTag);

        app.MapPost(ApiRoutes.AuthLogoutAll, (HttpRequest request, SessionStore sessions) =>
            {
                sessions.RevokeAll(exceptId: TokenAuth.SessionId(request));
                return Results.NoContent();
            })
            .WithName("LogOutAll").WithSummary("Closes every session but this browser's").WithTags(AuthTag);

        app.MapPost(ApiRoutes.AccountSwitch, async (DaemonSession session) =>
                await Task.Run(session.SwitchAccount)
                    ? Results.NoContent()
                    : Results.Problem("The bot is still starting, try again in a moment.", statusCode: StatusCodes.Status409Conflict))
            .WithName("SwitchAccount").WithSummary("Signs out of the account and stops its bot, for another account to sign in").WithTags(AuthTag);

        return app;
    }

    private static int StatusOf(LoginOutcomeKind kind) => kind switch
    {
        LoginOutcomeKind.Ok => StatusCodes.Status200OK,
        LoginOutcomeKind.WrongCredentials => StatusCodes.Status401Unauthorized,
        LoginOutcomeKind.Refused => StatusCodes.Status403Forbidden,
        LoginOutcomeKind.Starting => StatusCodes.Status409Conflict,
        LoginOutcomeKind.Unreachable => StatusCodes.Status502BadGateway,
        _ => StatusCodes.Status500InternalServerError,
    };

    private static IResult TooMany(HttpResponse response, TimeSpan retryAfter)
    {
        response.Headers.RetryAfter = ((int)Math.Ceiling(retryAfter.TotalSeconds)).ToString();
        return Results.Problem("Too many wrong attempts: wait before the next one.", statusCode: StatusCodes.Status429TooManyRequests);
    }
}
