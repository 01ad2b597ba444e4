/*
 * Serves the developer endpoints for image samples: adding a sample to the bot's source, listing
 * samples, returning a sample's picture, editing a defined sample, listing texture folders, and
 * trying a picture or a named sample against a device's latest screenshot. Each handler that
 * writes source first asks CMatSampleTool.FindRepoRoot for a checkout and answers 409 without one.
 * Every uploaded picture here passes through DecodePicture, which yields a normalized PNG and its
 * size, so area checks measure against the stored picture rather than the raw upload. File and
 * matcher work runs through Task.Run, and failures are mapped to problem responses with distinct
 * status codes.
 */
using SwBot.Daemon.Contracts;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Net.Http.Headers;
using SwBot.Core.EventPacks;
using SwBot.Core.Hosting;

namespace SwBot.Daemon;

/// <summary>All the functions of the daemon's HTTP API.</summary>
internal static partial class DaemonApi
{
    /// <summary>
    /// Registers six endpoints and returns the same builder so the call can be chained with other
    /// mappings.
    /// </summary>
    public static IEndpointRouteBuilder MapMatSampleApi(this IEndpointRouteBuilder app)
    {
        // Shares its path with the list endpoint below; only the HTTP verb tells adding from
        // listing apart.
        app.MapPost("/api/developer/mat-samples", PostMatSampleAsync)
           .WithName("AddMatSample")
           .WithSummary("A piece cut out of a screenshot becomes a new member of Enums.MatSamples in the "
               + "source of the bot: its picture goes to Src/Texture and the enum gets a [SampleFile] "
               + "member, with a search area if one is given")
           .WithTags(MatSampleTag)
           .Produces<MatSampleAddedDto>().ProducesProblem(StatusCodes.Status400BadRequest).ProducesProblem(StatusCodes.Status409Conflict).ProducesProblem(StatusCodes.Status500InternalServerError);

        app.MapGet("/api/developer/mat-samples", GetMatSamplesAsync)
           .WithName("GetMatSamples")
           .WithSummary("The samples the bot has: the ones a [SampleFile] defines (editable on a dev "
               + "checkout) and the ones made in code (only shown), with their threshold and search area")
           .WithTags(MatSampleTag)
           .Produces<MatSampleListDto>();

        // The {name} segment binds to the name parameter of GetMatSampleImageAsync.
        app.MapGet("/api/developer/mat-samples/{name}/image", GetMatSampleImageAsync)
           .WithName("GetMatSampleImage")
           .WithSummary("The picture of a sample as a PNG, so a person can see what the bot looks for")
           .WithTags(MatSampleTag)
           .Produces(StatusCodes.Status200OK, contentType: "image/png").ProducesProblem(StatusCodes.Status404NotFound);

        app.MapPut("/api/developer/mat-samples/{name}", PutMatSampleAsync)
           .WithName("UpdateMatSample")
           .WithSummary("Changes the threshold and search area of a sample that a [SampleFile] defines, and its picture if one is sent")
           .WithTags(MatSampleTag)
           .Produces<MatSampleAddedDto>().ProducesProblem(StatusCodes.Status400BadRequest).ProducesProblem(StatusCodes.Status404NotFound).ProducesProblem(StatusCodes.Status409Conflict).ProducesProblem(StatusCodes.Status500InternalServerError);

        app.MapGet("/api/developer/mat-sample-folders", GetMatSampleFolders)
           .WithName("GetMatSampleFolders")
           .WithSummary("The subfolders of Src/Texture there are already, for a person to pick one instead of typing it; empty if this daemon is not a dev checkout")
           .WithTags(MatSampleTag)
           .Produces<MatSampleFoldersDto>();

        // Sits under an instance id because the match runs against that bot's own last screenshot.
        app.MapPost("/api/instances/{id}/developer/mat-sample-find", FindMatSampleAsync)
           .WithName("FindMatSample")
           .WithSummary("Where a piece cut out of a screenshot, or a sample the bot has already, is on the "
               + "last screenshot of the device and how sure the bot is; changes nothing")
           .WithTags(MatSampleTag)
           .Produces<EventPackFindDto>().ProducesProblem(StatusCodes.Status400BadRequest).ProducesProblem(StatusCodes.Status404NotFound)
           .ProducesProblem(StatusCodes.Status409Conflict).ProducesProblem(StatusCodes.Status500InternalServerError).ProducesProblem(StatusCodes.Status503ServiceUnavailable);

        return app;
    }

    /// <summary>
    /// Turns an uploaded base64 PNG into the normalized sample and measures it.
    /// </summary>
    private static IResult? DecodePicture(string imageBase64, out byte[] png, out (int Width, int Height) size)
    {
        // Both out values must be set before any return, so every failure path leaves an empty
        // array and a 0×0 size.
        png = [];
        size = (0, 0);
        byte[] raw;
        // A null picture becomes zero bytes for NormalizeSample instead of an
        // ArgumentNullException from the base64 decoder.
        try { raw = Convert.FromBase64String(imageBase64 ?? string.Empty); }
        catch (FormatException)
        { return Results.Problem("The picture is not valid base64.", statusCode: StatusCodes.Status400BadRequest, title: "Not a picture"); }
        // Only EventPackException is turned into a 400 here; any other exception from normalizing
        // propagates to the caller.
        try { png = CEventPackStore.NormalizeSample(raw); }
        catch (EventPackException e)
        { return Results.Problem(e.Message, statusCode: StatusCodes.Status400BadRequest, title: "Not a picture"); }
        size = CMatSampleTool.ImageSize(png);
        // Null means success, and callers read png and size only in that case.
        return null;
    }

    private static async Task<IResult> PostMatSampleAsync(AddMatSampleRequest body)
    {
        // A null root means there is no source tree to write into, so nothing else is attempted.
        var root = CMatSampleTool.FindRepoRoot();
        if (root is null)
        {
            return Results.Problem(
                "This daemon was not started from a checkout of the bot's source: there is no Enums.cs "
                + "to add the member to.",
                statusCode: StatusCodes.Status409Conflict, title: "Not a dev checkout");
        }

        // These locals are filled through out inside the lambda; awaiting the task before reading
        // them guarantees the writes have happened.
        byte[] png = [];
        var size = (Width: 0, Height: 0);
        var bad = await Task.Run(() => DecodePicture(body.ImageBase64, out png, out size));
        if (bad is not null) return bad;

        // The request check runs first and the area check runs only if it passes, so the first
        // error found is the one reported.
        var error = CMatSampleTool.Validate(root, body) ?? CMatSampleTool.ValidateArea(body.SearchArea, size.Width, size.Height);
        if (error is not null)
        { return Results.Problem(error, statusCode: StatusCodes.Status400BadRequest, title: "Wrong sample"); }

        try
        {
            // Only IO and access failures from writing become a 500; any other exception is not
            // caught here.
            var added = await Task.Run(() => CMatSampleTool.Add(root, body, png));
            return Results.Ok(added);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        { return Results.Problem(e.Message, statusCode: StatusCodes.Status500InternalServerError, title: "Can not add the sample"); }
    }

    private static async Task<IResult> GetMatSamplesAsync()
    {
        // Unlike the writing handlers, listing goes ahead with a null root and passes it on to
        // List as is.
        var root = CMatSampleTool.FindRepoRoot();
        var list = await Task.Run(() => CMatSampleTool.List(root));
        return Results.Ok(new MatSampleListDto(list));
    }

    private static async Task<IResult> GetMatSampleImageAsync(string name)
    {
        // A null result from ReadImage is the only case that answers 404.
        var png = await Task.Run(() => CMatSampleTool.ReadImage(CMatSampleTool.FindRepoRoot(), name));
        return png is null
            ? Results.Problem($"The bot has no sample '{name}'.", statusCode: StatusCodes.Status404NotFound, title: "No such sample")
            : Results.File(png, "image/png");
    }

    private static async Task<IResult> PutMatSampleAsync(string name, UpdateMatSampleRequest body)
    {
        var root = CMatSampleTool.FindRepoRoot();
        if (root is null)
        {
            return Results.Problem(
                "This daemon was not started from a checkout of the bot's source: there is no Enums.cs to change.",
                statusCode: StatusCodes.Status409Conflict, title: "Not a dev checkout");
        }

        // The picture is optional on update; png and size stay null when none is sent, and
        // ValidateUpdate and Update receive them that way.
        byte[]? png = null;
        (int Width, int Height)? size = null;
        if (body.ImageBase64 is not null)
        {
            // A tuple local is used so its fields can be out targets captured by the lambda and
            // read after the await.
            var decoded = (png: Array.Empty<byte>(), size: (Width: 0, Height: 0));
            var bad = await Task.Run(() => DecodePicture(body.ImageBase64, out decoded.png, out decoded.size));
            if (bad is not null) return bad;
            png = decoded.png;
            size = decoded.size;
        }

        // The missing and readOnly flags are tested before the plain error, so they decide the
        // status code first: 404, then 409, then 400.
        var error = CMatSampleTool.ValidateUpdate(root, name, body, size, out var missing, out var readOnly);
        if (missing) return Results.Problem(error, statusCode: StatusCodes.Status404NotFound, title: "No such sample");
        if (readOnly) return Results.Problem(error, statusCode: StatusCodes.Status409Conflict, title: "Not editable");
        if (error is not null) return Results.Problem(error, statusCode: StatusCodes.Status400BadRequest, title: "Wrong sample");

        try
        {
            await Task.Run(() => CMatSampleTool.Update(root, name, body, png));
            // The source file is looked up again after the update; if it cannot be found the
            // response carries an empty string.
            var where = CMatSampleTool.FindSource(root, name)?.Source.File;
            return Results.Ok(new MatSampleAddedDto(name, where ?? string.Empty));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        { return Results.Problem(e.Message, statusCode: StatusCodes.Status500InternalServerError, title: "Can not change the sample"); }
    }

    private static IResult GetMatSampleFolders()
    {
        var root = CMatSampleTool.FindRepoRoot();
        // Without a checkout the folder list is simply empty rather than a 409.
        IReadOnlyList<string> folders = root is null ? [] : CMatSampleTool.ListFolders(root);
        return Results.Ok(new MatSampleFoldersDto(folders));
    }

    /// <summary>
    /// 400 unless the threshold is from 0 to 1. Written as a negated range test so that NaN fails too,
    /// because every comparison with NaN is false.
    /// </summary>
    private static IResult? WrongThreshold(double threshold) => threshold >= 0d && threshold <= 1d ? null
        : Results.Problem("The threshold is from 0 to 1.", statusCode: StatusCodes.Status400BadRequest, title: "Wrong threshold");

    private static async Task<IResult> FindMatSampleAsync(string id, MatSampleFindRequest body, DaemonRuntime runtime, IBots bots)
    {
        // An unknown or unavailable bot ends the request before anything in the body is looked at.
        if (FindBot(runtime, id, bots, out var bot).Error is { } error) return error;

        // The threshold is checked before any decoding, so a bad threshold never costs a base64
        // decode.
        if (WrongThreshold(body.Threshold) is { } wrong) return wrong;

        byte[] png = [];
        // An uploaded picture takes precedence; Name is read only when no picture is sent.
        if (body.ImageBase64 is not null)
        {
            var size = (Width: 0, Height: 0);
            var bad = await Task.Run(() => DecodePicture(body.ImageBase64, out png, out size));
            if (bad is not null) return bad;
            // The search area is checked against the uploaded piece's size only on this path;
            // named samples skip this check.
            var areaError = CMatSampleTool.ValidateArea(body.SearchArea, size.Width, size.Height);
            if (areaError is not null)
                return Results.Problem(areaError, statusCode: StatusCodes.Status400BadRequest, title: "Wrong area");
        }
        else if (string.IsNullOrEmpty(body.Name))
        {
            return Results.Problem("Send a picture, or the name of a sample the bot has.",
                statusCode: StatusCodes.Status400BadRequest, title: "Nothing to look for");
        }

        // The path is read once so every later step uses the same screenshot.
        var screenshot = bot.ScreenshotPath;
        if (screenshot is null)
        {
            return Results.Problem(
                "The bot has not taken a screenshot of this device yet.",
                statusCode: StatusCodes.Status404NotFound, title: "No screenshot");
        }

        // The request's area is copied field by field into the matcher's area type; a missing area
        // stays null.
        var area = body.SearchArea is null ? null : new CEventPackArea
        {
            X = body.SearchArea.X, Y = body.SearchArea.Y,
            Width = body.SearchArea.Width, Height = body.SearchArea.Height,
        };

        // Named samples are matched by their own files, so no temporary file is needed on this
        // path.
        if (body.ImageBase64 is null)
            return await Task.Run(() => FindNamedSample(body, screenshot, area));

        // The piece too goes to a file, because the matcher finds it by file.
        var tempPath = Path.Combine(Path.GetTempPath(), $"swbot-mat-sample-find-{Guid.NewGuid():N}.png");
        try
        {
            await File.WriteAllBytesAsync(tempPath, png);
            // Found means score at or above the request threshold, e.g. score 0.93 with threshold
            // 0.9 is found, 0.85 is not.
            var match = await Task.Run(() => EventPackMatcher.Find(screenshot, tempPath, body.Threshold, area));
            return Results.Ok(new EventPackFindDto(match.Score, match.Score >= body.Threshold,
                match.CenterX, match.CenterY));
        }
        catch (IOException)
        {
            // Any IOException in this block answers 503, including one from writing the temporary
            // file.
            return Results.Problem("The screenshot is being replaced, try again.",
                statusCode: StatusCodes.Status503ServiceUnavailable, title: "Busy");
        }
        catch (Exception e)
        { return Results.Problem(e.Message, statusCode: StatusCodes.Status500InternalServerError, title: "Can not look for the sample"); }
        finally { try { File.Delete(tempPath); } catch (IOException) { } }
    }

    /// <summary>
    /// Looks for the picture of a sample the bot has, where the sample is: the one a dev checkout
    /// defines, and the one that is only made in code, because both let a person try what they pass the bot.
    /// </summary>
    private static IResult FindNamedSample(MatSampleFindRequest body, string screenshot, CEventPackArea? area)
    {
        // Name is non-null here because the caller reaches this method only when no picture was
        // sent and Name is not empty.
        var name = body.Name!;
        try
        {
            var root = CMatSampleTool.FindRepoRoot();
            // A sample defined in the checkout wins over a code-made sample with the same name.
            var defined = root is null ? null : CMatSampleTool.FindSource(root, name);
            if (defined is not null)
            {
                // A defined sample whose picture file is absent answers 404 rather than calling
                // the matcher with no file.
                if (defined.Value.Image is null)
                    return Results.Problem($"The picture of '{name}' is not there.", statusCode: StatusCodes.Status404NotFound, title: "No such sample");
                var match = EventPackMatcher.Find(screenshot, defined.Value.Image, body.Threshold, area);
                return Results.Ok(new EventPackFindDto(match.Score, match.Score >= body.Threshold, match.CenterX, match.CenterY));
            }

            // Enum.TryParse also accepts numeric text such as "3", so IsDefined is needed to
            // reject numbers that name no member; the parse is case-sensitive.
            if (!Enum.TryParse<SwBot.Core.Profile.Enums.MatSamples>(name, out var made) || !Enum.IsDefined(made))
                return Results.Problem($"The bot has no sample '{name}'.", statusCode: StatusCodes.Status404NotFound, title: "No such sample");

            var sample = SwBot.Core.Profile.SMatSamples.Get(made);
            OpenCvSharp.Point point = default;
            // IdentifyPercent returns the score and writes the match location into point through
            // the ref parameter.
            var score = sample.IdentifyPercent(screenshot, ref point);
            // A NaN score is reported as 0, which makes found false and keeps the JSON a plain
            // number.
            if (double.IsNaN(score)) score = 0d;
            // For code-made samples, found is judged against the sample's own threshold, not the
            // threshold in the request.
            return Results.Ok(new EventPackFindDto(score, score >= sample.Threshold, point.X, point.Y));
        }
        catch (IOException)
        {
            return Results.Problem("The screenshot is being replaced, try again.",
                statusCode: StatusCodes.Status503ServiceUnavailable, title: "Busy");
        }
        catch (Exception e)
        { return Results.Problem(e.Message, statusCode: StatusCodes.Status500InternalServerError, title: "Can not look for the sample"); }
    }

    /// <summary>
    /// Settable at run time; it starts at 60 seconds.
    /// </summary>
    internal static TimeSpan ProfileSwitchTimeout { get; set; } = TimeSpan.FromSeconds(60);

    /// <summary>
    /// Bundles a lock object with delegates to export, apply and save a settings text, where Save
    /// reports success as a bool.
    /// </summary>
    private sealed record SettingsTarget(object Gate, Func<string> Export, Action<string> Apply, Func<bool> Save);
}
