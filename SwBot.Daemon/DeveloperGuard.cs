using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http.Metadata;

namespace SwBot.Daemon;

/// <summary>
/// The endpoints tagged "Developer" answer only a developer: a developer daemon, or an account whose
/// licence says so.
/// </summary>
internal static class DeveloperGuard
{
    private const string Tag = "Developer";

    public static IApplicationBuilder UseDeveloperGuard(this IApplicationBuilder app) =>
        app.Use(async (HttpContext context, RequestDelegate next) =>
        {
            var tagged = context.GetEndpoint()?.Metadata.GetOrderedMetadata<ITagsMetadata>().Any(tags => tags.Tags.Contains(Tag)) == true;
            var services = context.RequestServices;
            if (tagged && !services.GetRequiredService<DaemonRuntime>().IsDeveloper(services.GetRequiredService<DeveloperMode>().IsOn))
            {
                await Results.Problem("This is a tool for the developers of the bot.", statusCode: StatusCodes.Status403Forbidden, title: "Forbidden").ExecuteAsync(context);
                return;
            }

            await next(context);
        });
}
