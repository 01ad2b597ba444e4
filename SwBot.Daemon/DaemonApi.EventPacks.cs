/*
 * Maps the HTTP routes for event packs kept in CEventPackStore: listing and editing packs, their
 * news, their sample pictures, and finding or running a pack on a device. Every change to a pack
 * or a sample goes through LocalPack, which refuses a pack that came from the server with 409 and
 * turns an EventPackException into 400. The find and run handlers check things in a set order:
 * first the bot from the device id, then the threshold, then the pack named in the body. Find
 * matches one stored sample against the bot's last screenshot and changes nothing. Run gives the
 * whole pack to the bot, and only while its farm is neither running nor stopping.
 */
using Microsoft.AspNetCore.Http;
using SwBot.Core.Actions;
using SwBot.Core.EventPacks;

namespace SwBot.Daemon;

internal static partial class DaemonApi
{
    /// <summary>Maps the event-pack routes: the packs, their news and samples, and the find and run on a device.</summary>
    public static IEndpointRouteBuilder MapEventPackApi(this IEndpointRouteBuilder app)
    {
        // Each pack is mapped together with the store. This route and the single-pack GET are
        // tagged with the news tag, not the pack tag.
        app.MapGet(ApiRoutes.EventPacks, (CEventPackStore store) => Results.Ok(store.List().Select(pack => EventPackMapper.ToDto(pack, store)).ToList()))
           .WithName("GetEventPacks").WithSummary("Every event pack, from the server and made here, by name")
           .WithTags(EventPackNewsTag).Produces<List<EventPackDto>>();
        // CreateEventPack answers 201, and the Location is built from the id that the pack ends up
        // with after saving.
        app.MapPost(ApiRoutes.EventPacks, CreateEventPack)
           .WithName("CreateEventPack").WithSummary("Makes a local event pack; it gets an id when it has none")
           .WithTags(EventPackTag).Produces<EventPackDto>(StatusCodes.Status201Created).ProducesProblem(StatusCodes.Status400BadRequest).ProducesProblem(StatusCodes.Status409Conflict);
        // A pack the store does not know gives 404. A found pack is mapped the same way as the
        // entries of the list.
        app.MapGet(ApiRoutes.EventPack, (string packId, CEventPackStore store) => store.Get(packId) is { } pack
               ? Results.Ok(EventPackMapper.ToDto(pack, store)) : NoPack(packId))
           .WithName("GetEventPack").WithSummary("One event pack").WithTags(EventPackNewsTag)
           .Produces<EventPackDto>().ProducesProblem(StatusCodes.Status404NotFound);
        // UpdateEventPack checks that the pack exists before it checks where the pack came from.
        // So an unknown id gives 404, not 409.
        app.MapPut(ApiRoutes.EventPack, UpdateEventPack)
           .WithName("UpdateEventPack").WithSummary("Changes a local event pack; a server pack is changed only by the server")
           .WithTags(EventPackTag).Produces<EventPackDto>().ProducesProblem(StatusCodes.Status400BadRequest).ProducesProblem(StatusCodes.Status404NotFound).ProducesProblem(StatusCodes.Status409Conflict);
        // The origin check in LocalPack comes before DeleteLocal, so a server pack gives 409 and
        // is never deleted. A false from DeleteLocal becomes 404.
        app.MapDelete(ApiRoutes.EventPack, (string packId, CEventPackStore store) => LocalPack(store, packId, () =>
               store.DeleteLocal(packId) ? Results.NoContent() : NoPack(packId)))
           .WithName("DeleteEventPack").WithSummary("Deletes a local event pack with its samples")
           .WithTags(EventPackTag).Produces(StatusCodes.Status204NoContent).ProducesProblem(StatusCodes.Status404NotFound).ProducesProblem(StatusCodes.Status409Conflict);

        // The news carries only the id and the name of each unseen pack.
        app.MapGet(ApiRoutes.EventPackNews, (CEventPackStore store) =>
               Results.Ok(new EventPackNewsDto(store.News().Select(pack => new EventPackNewsItemDto(pack.Id, pack.Name)).ToList())))
           .WithName("GetEventPackNews").WithSummary("The event packs received from the server and not seen yet")
           .WithTags(EventPackNewsTag).Produces<EventPackNewsDto>();
        // Clearing the news needs no pack id and always answers 204.
        app.MapDelete(ApiRoutes.EventPackNews, (CEventPackStore store) => { store.ClearNews(); return Results.NoContent(); })
           .WithName("ClearEventPackNews").WithSummary("Marks the news of the event packs as seen")
           .WithTags(EventPackNewsTag).Produces(StatusCodes.Status204NoContent);

        // A null from Samples means no such pack and gives 404. An empty list is still answered
        // with 200.
        app.MapGet(ApiRoutes.EventPackSamples, (string packId, CEventPackStore store) => store.Samples(packId) is { } files
               ? Results.Ok(new EventPackSamplesDto(files)) : NoPack(packId))
           .WithName("GetEventPackSamples").WithSummary("The sample pictures of an event pack")
           .WithTags(EventPackTag).Produces<EventPackSamplesDto>().ProducesProblem(StatusCodes.Status404NotFound);
        // A null path gives a 404 that names both the pack and the file. A found file is sent with
        // the image/png content type.
        app.MapGet(ApiRoutes.EventPackSample, (string packId, string file, CEventPackStore store) => store.SamplePath(packId, file) is { } path
               ? Results.File(path, "image/png") : NoSample(packId, file))
           .WithName("GetEventPackSample").WithSummary("One sample picture of an event pack, as PNG")
           .WithTags(EventPackTag).Produces(StatusCodes.Status200OK, contentType: "image/png").ProducesProblem(StatusCodes.Status404NotFound);
        // The body is read with the MaxSampleBytes limit. A larger body gets 413 before any origin
        // check is made.
        app.MapPut(ApiRoutes.EventPackSample, PutEventPackSampleAsync)
           .WithName("PutEventPackSample").WithSummary("Writes a sample picture of a local event pack (the body is the picture, kept as PNG)")
           .WithTags(EventPackTag).Produces(StatusCodes.Status204NoContent).ProducesProblem(StatusCodes.Status400BadRequest).ProducesProblem(StatusCodes.Status404NotFound).ProducesProblem(StatusCodes.Status409Conflict).ProducesProblem(StatusCodes.Status413PayloadTooLarge);
        // This works like deleting a pack: a server pack gives 409, and a false from DeleteSample
        // gives 404 for that file.
        app.MapDelete(ApiRoutes.EventPackSample, (string packId, string file, CEventPackStore store) => LocalPack(store, packId, () =>
               store.DeleteSample(packId, file) ? Results.NoContent() : NoSample(packId, file)))
           .WithName("DeleteEventPackSample").WithSummary("Deletes a sample picture of a local event pack")
           .WithTags(EventPackTag).Produces(StatusCodes.Status204NoContent).ProducesProblem(StatusCodes.Status404NotFound).ProducesProblem(StatusCodes.Status409Conflict);

        // This route only reads the bot's last screenshot, so it may run while the farm is busy.
        // Run, below, may not.
        app.MapPost(ApiRoutes.InstanceEventPackFind, FindEventPackTargetAsync)
           .WithName("FindEventPackTarget").WithSummary("Where the event card or a reward of a pack is on the last screenshot of the device; changes nothing")
           .WithTags(EventPackTag).Produces<EventPackFindDto>().ProducesProblem(StatusCodes.Status400BadRequest).ProducesProblem(StatusCodes.Status404NotFound).ProducesProblem(StatusCodes.Status409Conflict).ProducesProblem(StatusCodes.Status503ServiceUnavailable);
        // Run refuses with 409 while the farm is running or stopping, because the pack taps on the
        // same device.
        app.MapPost(ApiRoutes.InstanceEventPackRun, RunEventPackAsync)
           .WithName("RunEventPack").WithSummary("Runs a pack on the device: taps its event card, waits, then taps each reward found, on fresh screenshots")
           .WithTags(EventPackTag).Produces<EventPackRunDto>().ProducesProblem(StatusCodes.Status400BadRequest).ProducesProblem(StatusCodes.Status404NotFound).ProducesProblem(StatusCodes.Status409Conflict).ProducesProblem(StatusCodes.Status500InternalServerError);
        return app;
    }

    private static IResult NoPack(string packId) =>
        Results.Problem($"There is no event pack '{packId}'.", statusCode: StatusCodes.Status404NotFound, title: "No such pack");

    private static IResult NoSample(string packId, string file) =>
        Results.Problem($"The event pack '{packId}' has no sample '{file}'.", statusCode: StatusCodes.Status404NotFound, title: "No such sample");

    private static IResult WrongPack(string message) =>
        Results.Problem(message, statusCode: StatusCodes.Status400BadRequest, title: "Wrong event pack");

    /// <summary>Runs the change unless the pack comes from the server, which only the sync changes (409).</summary>
    private static IResult LocalPack(CEventPackStore store, string packId, Func<IResult> change)
    {
        // This check runs before the change is called, so no delegate passed here ever touches a
        // server pack.
        if (store.IsFromServer(packId)) return Conflict($"The event pack '{packId}' comes from the server and can not be changed here.");
        // Only EventPackException becomes a 400. Any other exception from the change passes on to
        // the caller.
        try { return change(); }
        catch (EventPackException e) { return WrongPack(e.Message); }
    }

    private static IResult CreateEventPack(EventPackDto body, CEventPackStore store)
    {
        CEventPack pack;
        // A body that EventPackMapper can not turn into a pack throws FormatException, which is
        // answered with 400.
        try { pack = EventPackMapper.FromDto(body); }
        catch (FormatException e) { return WrongPack(e.Message); }
        // Only a non-empty id is checked for a clash. An empty id goes straight to SaveLocal,
        // which the route summary says gives the pack an id.
        if (pack.Id.Length > 0 && store.Get(pack.Id) is not null) return Conflict($"There is already an event pack '{pack.Id}'.");
        // The pack that SaveLocal returns replaces the parsed one, so the response and the
        // Location use the id it was saved under.
        try { pack = store.SaveLocal(pack); }
        catch (EventPackException e) { return WrongPack(e.Message); }
        return Results.Created(ApiRoutes.EventPackOf(pack.Id), EventPackMapper.ToDto(pack, store));
    }

    private static IResult UpdateEventPack(string packId, EventPackDto body, CEventPackStore store)
    {
        // Existence is checked outside LocalPack, so an unknown id answers 404 before the origin
        // check can answer 409.
        if (store.Get(packId) is null) return NoPack(packId);
        return LocalPack(store, packId, () =>
        {
            CEventPack pack;
            try { pack = EventPackMapper.FromDto(body); }
            catch (FormatException e) { return WrongPack(e.Message); }
            // The id from the route wins over any id in the body, so an update can never save the
            // pack under another id.
            pack.Id = packId;
            // An EventPackException from SaveLocal is caught by LocalPack around this lambda and
            // becomes 400.
            return Results.Ok(EventPackMapper.ToDto(store.SaveLocal(pack), store));
        });
    }

    private static async Task<IResult> PutEventPackSampleAsync(string packId, string file, HttpRequest request, CEventPackStore store)
    {
        // An unknown pack is refused before the body is read, so its upload is never buffered.
        if (store.Get(packId) is null) return NoPack(packId);
        // ReadBodyAsync returns null only when the body is over the limit.
        if (await ReadBodyAsync(request, MaxSampleBytes) is not { } image)
            return Results.Problem($"The picture is larger than {MaxSampleBytes} bytes.", statusCode: StatusCodes.Status413PayloadTooLarge, title: "Too large");
        // The save runs on the thread pool, after the whole body has been read. A false from
        // SaveSample becomes 404 for the pack.
        return await Task.Run(() => LocalPack(store, packId, () =>
            store.SaveSample(packId, file, image) ? Results.NoContent() : NoPack(packId)));
    }

    private static async Task<IResult> FindEventPackTargetAsync(string id, EventPackFindRequest body, DaemonRuntime runtime, IBots bots, CEventPackStore store)
    {
        // FindBot returns an Error result when the device id has no bot; otherwise it sets bot.
        if (FindBot(runtime, id, bots, out var bot).Error is { } error) return error;
        if (WrongThreshold(body.Threshold) is { } wrong) return wrong;
        // A missing PackId is looked up as an empty string, so it gives a 404 that names an empty
        // pack.
        if (store.Get(body.PackId ?? string.Empty) is not { } pack) return NoPack(body.PackId ?? string.Empty);

        // The event card is always a target. A reward must have an index inside the list. With 3
        // rewards, Index 3 or -1 gives null, and so does an unknown target name.
        var target = body.Target switch
        {
            EventCardTarget => pack.EventCard,
            RewardTarget => body.Index >= 0 && body.Index < pack.Rewards.Count ? pack.Rewards[body.Index] : null,
            _ => null,
        };
        if (target is null)
            return Results.Problem($"The target is \"{EventCardTarget}\" or \"{RewardTarget}\" with the index of one of the pack's {pack.Rewards.Count} rewards.",
                statusCode: StatusCodes.Status400BadRequest, title: "Wrong target");
        // A target with no sample name is looked up as an empty name and answers 404.
        if (store.SamplePath(pack.Id, target.Sample ?? string.Empty) is not { } sample) return NoSample(pack.Id, target.Sample ?? string.Empty);
        if (bot.ScreenshotPath is not { } screenshot)
            return Results.Problem("The bot has not taken a screenshot of this device yet.", statusCode: StatusCodes.Status404NotFound, title: "No screenshot");

        try
        {
            // Matching runs on the thread pool with the caller's threshold. The last argument is
            // passed as null.
            var match = await Task.Run(() => EventPackMatcher.Find(screenshot, sample, body.Threshold, null));
            return Results.Ok(new EventPackFindDto(match.Score, match.Found, match.CenterX, match.CenterY));
        }
        catch (IOException)
        {
            // An IOException while the screenshot file is read answers 503, so the client can try
            // again.
            return Results.Problem("The screenshot is being replaced, try again.", statusCode: StatusCodes.Status503ServiceUnavailable, title: "Busy");
        }
    }

    private static async Task<IResult> RunEventPackAsync(string id, EventPackRunRequest body, DaemonRuntime runtime, IBots bots, CEventPackStore store)
    {
        if (FindBot(runtime, id, bots, out var bot).Error is { } error) return error;
        // Every other farm status lets the run go ahead.
        if (bot.Farm.Status is ETaskStatus.Running or ETaskStatus.Stopping)
            return Conflict("The farm is running on this device, stop it to run an event pack.");
        if (WrongThreshold(body.Threshold) is { } wrong) return wrong;
        if (store.Get(body.PackId ?? string.Empty) is not { } pack) return NoPack(body.PackId ?? string.Empty);

        // The whole run, with its taps and waits, is blocking work, so it is moved off the request
        // thread.
        var result = await Task.Run(() => bot.RunEventPack(store, pack, body.Threshold));
        return Results.Ok(EventPackMapper.ToDto(result));
    }
}
