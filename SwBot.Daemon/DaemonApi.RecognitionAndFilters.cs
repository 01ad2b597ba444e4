/*
 * HTTP handlers that let a client read energy, price and Arena glory from a bot's last screenshot,
 * file that screenshot with confirmed values as test data, and view, replace or preview its rune,
 * artifact and grind filters. Each handler first resolves the bot with FindBot and returns its
 * error unchanged. A reading returns the value with an id computed from the screenshot bytes. The
 * client sends that id back with an Add request, and Add rereads the file and refuses unless the
 * ids match. Filter updates replace the bot's list before saving it. Impact previews apply an
 * unsaved list to recent rewards.
 */
using System.Diagnostics;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using SwBot.Model;
using SwBot.Daemon.Contracts;
using SwBot.Core;
using SwBot.Core.Recognition;
using SwBot.Core.Rewards;
using SwBot.Core.Runes;

namespace SwBot.Daemon;

internal static partial class DaemonApi {

    /// <summary>
    /// Files the bot's last screenshot with a Repeat Battle window the client confirmed. The checks
    /// run in order: bot, request, screenshot path, file read, id match, test-data folder.
    /// RepeatBattleTests.Add is the only call that writes, so any earlier failure returns a problem
    /// result before anything is filed.
    /// </summary>
    private static IResult AddRepeatBattleTest(string id, AddRepeatBattleTestRequest request, DaemonRuntime runtime, IBots bots, IConfiguration configuration) {

        // bot is meaningful only when found.Error is null; every handler returns the error before
        // touching bot.
        Found found = FindBot(runtime, id, bots, out IBot bot);
        if (found.Error is not null)
            return found.Error;

        // The request is validated before any disk access, so a malformed request gets a 400 even
        // when the bot has no screenshot.
        string? error = RepeatBattleTests.Validate(request);
        if (error is not null)
            return Results.Problem(error, statusCode: StatusCodes.Status400BadRequest, title: "Wrong window of Repeat Battle");

        string? path = bot.ScreenshotPath;
        if (path is null)
            return Results.Problem("The bot has not taken a screenshot of this device yet.", statusCode: StatusCodes.Status404NotFound, title: "No screenshot");

        byte[] screenshot;
        try {
            // File.ReadAllBytes throws FileNotFoundException, an IOException, when the file is
            // missing. A screenshot that is being swapped out therefore comes back as a retryable
            // 503 rather than a 500.
            screenshot = File.ReadAllBytes(path);
        } catch (IOException) {
            return Results.Problem("The screenshot is being replaced, try again.", statusCode: StatusCodes.Status503ServiceUnavailable, title: "Busy");
        }
        // The window RepeatBattleTests files must be the one this daemon read.
        if (InventoryRuneTests.ScreenshotId(screenshot) != request.ScreenshotId)
            return Conflict("The last screenshot of the device is not the one that was read: read the window again.");

        // TestDataFolder.Root only resolves the folder from configuration. The folder is not
        // created here, and a missing one is reported for the user to make.
        string root = TestDataFolder.Root(configuration);
        if (!Directory.Exists(root))
            return Conflict($"There is no folder of the test data: {root}. Make it (or set SWBOT_TESTDATA_DIR) and try again.");

        try {
            // The extension comes from the screenshot path with its leading dot, e.g. ".png" for
            // shot.png. The filing time is taken here, in UTC. Only the four exception types below
            // become a 500; any other exception passes out of the handler.
            return Results.Ok(RepeatBattleTests.Add(root, request, screenshot, Path.GetExtension(path), DateTimeOffset.UtcNow));
        } catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException or InvalidOperationException) {
            return Results.Problem(e.Message, statusCode: StatusCodes.Status500InternalServerError, title: "Can not add the window of Repeat Battle to the tests");
        }
    }

    // The energy read from the last screenshot of a screen. The
    // screenshot is not taken here: the reading of a screen is the screenshot that showed it,
    // and taking another would read another screen.
    private static async Task<IResult> RecognizeEnergyAsync(string id, RecognizeEnergyRequest request, DaemonRuntime runtime, IBots bots) {

        Found found = FindBot(runtime, id, bots, out IBot bot);
        if (found.Error is not null)
            return found.Error;

        // A numeric screen value that names no enum member can still bind to the enum.
        // Enum.IsDefined turns that into a 400 before DeveloperMapper.ToCore has to map it.
        if (!Enum.IsDefined(request.Screen))
            return Results.Problem($"There is no screen {request.Screen}.", statusCode: StatusCodes.Status400BadRequest, title: "Wrong screen");

        string? path = bot.ScreenshotPath;
        if (path is null)
            return Results.Problem("The bot has not taken a screenshot of this device yet.", statusCode: StatusCodes.Status404NotFound, title: "No screenshot");

        byte[] screenshot;
        try {
            // These bytes serve only to compute the screenshot id returned with the reading; the
            // recognizer is handed the path and opens the file itself.
            screenshot = File.ReadAllBytes(path);
        } catch (IOException) {
            return Results.Problem("The screenshot is being replaced, try again.", statusCode: StatusCodes.Status503ServiceUnavailable, title: "Busy");
        }

        // The stopwatch starts after the file read, so the milliseconds in the response cover
        // recognition alone.
        Stopwatch watch = Stopwatch.StartNew();
        int energy;
        try {
            // Task.Run keeps the synchronous recognizer off the request thread. Every exception it
            // throws becomes a 500 with its message, whereas the Add handlers convert only the
            // types they list.
            energy = await Task.Run(() => SEnergyRecognizer.Recognize(path, DeveloperMapper.ToCore(request.Screen)));
        } catch (Exception e) {
            return Results.Problem(e.Message, statusCode: StatusCodes.Status500InternalServerError, title: "Can not read the energy");
        }
        watch.Stop();

        // The client must send this screenshot id back with AddEnergyTest. There it is compared
        // with the id of the file as it is at that moment, so a screenshot taken in between is
        // refused.
        return Results.Ok(DeveloperMapper.ToDto(request.Screen, energy, watch.ElapsedMilliseconds, InventoryRuneTests.ScreenshotId(screenshot)));
    }

    // EnergyTests files the last screenshot, with the energy read from it.
    private static IResult AddEnergyTest(string id, AddEnergyTestRequest request, DaemonRuntime runtime, IBots bots, IConfiguration configuration) {

        // Follows the same steps as AddRepeatBattleTest, with EnergyTests doing the validation and
        // the filing.
        Found found = FindBot(runtime, id, bots, out IBot bot);
        if (found.Error is not null)
            return found.Error;

        // EnergyTests.Validate looks only at the request, before the bot's screenshot is touched.
        string? error = EnergyTests.Validate(request);
        if (error is not null)
            return Results.Problem(error, statusCode: StatusCodes.Status400BadRequest, title: "Wrong energy");

        string? path = bot.ScreenshotPath;
        if (path is null)
            return Results.Problem("The bot has not taken a screenshot of this device yet.", statusCode: StatusCodes.Status404NotFound, title: "No screenshot");

        byte[] screenshot;
        try {
            screenshot = File.ReadAllBytes(path);
        } catch (IOException) {
            return Results.Problem("The screenshot is being replaced, try again.", statusCode: StatusCodes.Status503ServiceUnavailable, title: "Busy");
        }
        // The screen EnergyTests files must be the one this daemon read.
        if (InventoryRuneTests.ScreenshotId(screenshot) != request.ScreenshotId)
            return Conflict("The last screenshot of the device is not the one that was read: read the energy again.");

        string root = TestDataFolder.Root(configuration);
        if (!Directory.Exists(root))
            return Conflict($"There is no folder of the test data: {root}. Make it (or set SWBOT_TESTDATA_DIR) and try again.");

        try {
            // EnergyTests.Add receives the bytes read above rather than the path. What it files is
            // therefore exactly the screenshot whose id was just matched; the path supplies only
            // the extension.
            return Results.Ok(EnergyTests.Add(root, request, screenshot, Path.GetExtension(path), DateTimeOffset.UtcNow));
        } catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException or InvalidOperationException) {
            return Results.Problem(e.Message, statusCode: StatusCodes.Status500InternalServerError, title: "Can not add the energy to the tests");
        }
    }

    // The price read from the last screenshot of a screen: the screenshot is not
    // taken here, as in the energy.
    private static async Task<IResult> RecognizePriceAsync(string id, RecognizePriceRequest request, DaemonRuntime runtime, IBots bots) {

        Found found = FindBot(runtime, id, bots, out IBot bot);
        if (found.Error is not null)
            return found.Error;

        // As for energy, an undefined screen value is refused before the recognizer or the mapper
        // sees it.
        if (!Enum.IsDefined(request.Screen))
            return Results.Problem($"There is no screen {request.Screen}.", statusCode: StatusCodes.Status400BadRequest, title: "Wrong screen");

        string? path = bot.ScreenshotPath;
        if (path is null)
            return Results.Problem("The bot has not taken a screenshot of this device yet.", statusCode: StatusCodes.Status404NotFound, title: "No screenshot");

        byte[] screenshot;
        try {
            screenshot = File.ReadAllBytes(path);
        } catch (IOException) {
            return Results.Problem("The screenshot is being replaced, try again.", statusCode: StatusCodes.Status503ServiceUnavailable, title: "Busy");
        }

        Stopwatch watch = Stopwatch.StartNew();
        int price;
        try {
            // SPriceRecognizer reads the file by path on a worker thread. Its result is a plain
            // int, passed to the DTO as it is.
            price = await Task.Run(() => SPriceRecognizer.Recognize(path, DeveloperMapper.ToCore(request.Screen)));
        } catch (Exception e) {
            return Results.Problem(e.Message, statusCode: StatusCodes.Status500InternalServerError, title: "Can not read the price");
        }
        watch.Stop();

        // The price, the time spent recognizing and the screenshot id go back together.
        // AddPriceTest later needs that id to match the file.
        return Results.Ok(DeveloperMapper.ToDto(request.Screen, price, watch.ElapsedMilliseconds, InventoryRuneTests.ScreenshotId(screenshot)));
    }

    // PriceTests files the last screenshot, with the price read from it.
    private static IResult AddPriceTest(string id, AddPriceTestRequest request, DaemonRuntime runtime, IBots bots, IConfiguration configuration) {

        Found found = FindBot(runtime, id, bots, out IBot bot);
        if (found.Error is not null)
            return found.Error;

        // PriceTests.Validate runs before the screenshot is read, so a wrong price fails with 400
        // without any file access.
        string? error = PriceTests.Validate(request);
        if (error is not null)
            return Results.Problem(error, statusCode: StatusCodes.Status400BadRequest, title: "Wrong price");

        string? path = bot.ScreenshotPath;
        if (path is null)
            return Results.Problem("The bot has not taken a screenshot of this device yet.", statusCode: StatusCodes.Status404NotFound, title: "No screenshot");

        byte[] screenshot;
        try {
            screenshot = File.ReadAllBytes(path);
        } catch (IOException) {
            return Results.Problem("The screenshot is being replaced, try again.", statusCode: StatusCodes.Status503ServiceUnavailable, title: "Busy");
        }
        // The screen PriceTests files must be the one this daemon read.
        if (InventoryRuneTests.ScreenshotId(screenshot) != request.ScreenshotId)
            return Conflict("The last screenshot of the device is not the one that was read: read the price again.");

        string root = TestDataFolder.Root(configuration);
        if (!Directory.Exists(root))
            return Conflict($"There is no folder of the test data: {root}. Make it (or set SWBOT_TESTDATA_DIR) and try again.");

        try {
            // Filing gets the matched bytes, the extension with its dot, and the current UTC time.
            // An exception outside the four listed types is not turned into a problem result.
            return Results.Ok(PriceTests.Add(root, request, screenshot, Path.GetExtension(path), DateTimeOffset.UtcNow));
        } catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException or InvalidOperationException) {
            return Results.Problem(e.Message, statusCode: StatusCodes.Status500InternalServerError, title: "Can not add the price to the tests");
        }
    }

    // The glory SCurrencyRecognizer reads from the last screenshot of the Arena screen. As the
    // other readings here, this call reads the last screenshot and takes no new one.
    private static async Task<IResult> RecognizeArenaGloryAsync(string id, DaemonRuntime runtime, IBots bots) {

        // There is no request body or screen check here. The recognizer is only ever called for
        // the Arena screen.
        Found found = FindBot(runtime, id, bots, out IBot bot);
        if (found.Error is not null)
            return found.Error;

        string? path = bot.ScreenshotPath;
        if (path is null)
            return Results.Problem("The bot has not taken a screenshot of this device yet.", statusCode: StatusCodes.Status404NotFound, title: "No screenshot");

        byte[] screenshot;
        try {
            screenshot = File.ReadAllBytes(path);
        } catch (IOException) {
            return Results.Problem("The screenshot is being replaced, try again.", statusCode: StatusCodes.Status503ServiceUnavailable, title: "Busy");
        }

        Stopwatch watch = Stopwatch.StartNew();
        int glory;
        try {
            // RecognizeArenaGlory may return null. The null-conditional and the ?? turn that into
            // -1, so a response of -1 stands for a null result, not for a count that was read.
            glory = await Task.Run(() => SCurrencyRecognizer.RecognizeArenaGlory(path)?.Count ?? -1);
        } catch (Exception e) {
            return Results.Problem(e.Message, statusCode: StatusCodes.Status500InternalServerError, title: "Can not read the glory");
        }
        watch.Stop();

        // This ToDto overload takes no screen, unlike the energy and price ones, because the
        // reading is tied to one screen.
        return Results.Ok(DeveloperMapper.ToDto(glory, watch.ElapsedMilliseconds, InventoryRuneTests.ScreenshotId(screenshot)));
    }

    // The last screenshot, with the glory read from it.
    private static IResult AddArenaGloryTest(string id, AddArenaGloryTestRequest request, DaemonRuntime runtime, IBots bots, IConfiguration configuration) {

        Found found = FindBot(runtime, id, bots, out IBot bot);
        if (found.Error is not null)
            return found.Error;

        // ArenaGloryTests.Validate decides which glory values may be filed; a refusal is a 400
        // before any disk access.
        string? error = ArenaGloryTests.Validate(request);
        if (error is not null)
            return Results.Problem(error, statusCode: StatusCodes.Status400BadRequest, title: "Wrong glory");

        string? path = bot.ScreenshotPath;
        if (path is null)
            return Results.Problem("The bot has not taken a screenshot of this device yet.", statusCode: StatusCodes.Status404NotFound, title: "No screenshot");

        byte[] screenshot;
        try {
            screenshot = File.ReadAllBytes(path);
        } catch (IOException) {
            return Results.Problem("The screenshot is being replaced, try again.", statusCode: StatusCodes.Status503ServiceUnavailable, title: "Busy");
        }
        // The screen ArenaGloryTests files must be the one this daemon read.
        if (InventoryRuneTests.ScreenshotId(screenshot) != request.ScreenshotId)
            return Conflict("The last screenshot of the device is not the one that was read: read the glory again.");

        string root = TestDataFolder.Root(configuration);
        if (!Directory.Exists(root))
            return Conflict($"There is no folder of the test data: {root}. Make it (or set SWBOT_TESTDATA_DIR) and try again.");

        try {
            // As in the other Add handlers, only the bytes whose id matched are filed, together
            // with the path's extension and the current UTC time.
            return Results.Ok(ArenaGloryTests.Add(root, request, screenshot, Path.GetExtension(path), DateTimeOffset.UtcNow));
        } catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException or InvalidOperationException) {
            return Results.Problem(e.Message, statusCode: StatusCodes.Status500InternalServerError, title: "Can not add the glory to the tests");
        }
    }

    /// <summary>
    /// Files a rune reading against the last screenshot. Unlike the other Add handlers, it passes
    /// the device's display name and no file extension to InventoryRuneTests.Add. It also turns a
    /// KeyNotFoundException from that call into a 500.
    /// </summary>
    private static IResult AddInventoryRuneTest(string id, AddRuneTestRequest request, DaemonRuntime runtime, IBots bots, IConfiguration configuration) {

        Found found = FindBot(runtime, id, bots, out IBot bot);
        if (found.Error is not null)
            return found.Error;

        string? error = InventoryRuneTests.Validate(request);
        if (error is not null)
            return Results.Problem(error, statusCode: StatusCodes.Status400BadRequest, title: "Wrong rune");

        string? path = bot.ScreenshotPath;
        if (path is null)
            return Results.Problem("The bot has not taken a screenshot of this device yet.", statusCode: StatusCodes.Status404NotFound, title: "No screenshot");

        byte[] screenshot;
        try {
            screenshot = File.ReadAllBytes(path);
        } catch (IOException) {
            return Results.Problem("The screenshot is being replaced, try again.", statusCode: StatusCodes.Status503ServiceUnavailable, title: "Busy");
        }
        // The rune has to be filed from the screenshot it was read from.
        if (InventoryRuneTests.ScreenshotId(screenshot) != request.ScreenshotId)
            return Conflict("The last screenshot of the device is not the one that was read: read the rune again.");

        string root = TestDataFolder.Root(configuration);
        if (!Directory.Exists(root))
            return Conflict($"There is no folder of the test data: {root}. Make it (or set SWBOT_TESTDATA_DIR) and try again.");

        try {
            // found.Device is read here, so this handler relies on FindBot having filled Device
            // whenever Error is null.
            return Results.Ok(InventoryRuneTests.Add(root, found.Device.Info.Device.DisplayName, screenshot, request,
                DateTimeOffset.UtcNow));
        } catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException
                                         or KeyNotFoundException or InvalidOperationException) {
            return Results.Problem(e.Message, statusCode: StatusCodes.Status500InternalServerError,
                title: "Can not add the rune to the tests");
        }
    }

    /// <summary>
    /// Maps the bot's current rune filters to the contract DTO for the client.
    /// </summary>
    private static IResult GetRuneFilters(string id, DaemonRuntime runtime, IBots bots) {

        Found found = FindBot(runtime, id, bots, out IBot bot);
        if (found.Error is not null)
            return found.Error;

        return Results.Ok(RuneFilterMapper.ToDto(bot.RuneFilters.RuneFilters));
    }

    /// <summary>
    /// Replaces the bot's rune filters and then saves them. The new list is assigned before Save,
    /// so when saving fails the bot holds the new filters while the disk may not. The 500 message
    /// tells the client exactly that.
    /// </summary>
    private static IResult PutRuneFilters(string id, RuneFiltersDto list, DaemonRuntime runtime, IBots bots) {

        Found found = FindBot(runtime, id, bots, out IBot bot);
        if (found.Error is not null)
            return found.Error;

        string? error = RuneFilterMapper.Validate(list);
        if (error is not null)
            return Results.Problem(error, statusCode: StatusCodes.Status400BadRequest, title: "Wrong list of filters");

        bot.RuneFilters.RuneFilters = RuneFilterMapper.ToModel(list);

        try {
            bot.RuneFilters.Save();
        } catch (Exception e) when (e is IOException or UnauthorizedAccessException) {
            return Results.Problem($"The filters are changed but could not be saved to disk: {e.Message}",
                statusCode: StatusCodes.Status500InternalServerError, title: "Not saved");
        }

        // Mapping ToDto over the model just assigned lets the client see any change the round trip
        // through ToModel made to its list.
        return Results.Ok(RuneFilterMapper.ToDto(bot.RuneFilters.RuneFilters));
    }

    /// <summary>
    /// Previews what a filter list would do to the runes the bot received over the last
    /// ApiRoutes.ImpactDays days. The list is neither assigned to the bot nor saved.
    /// </summary>
    private static IResult PostRuneFiltersImpact(string id, RuneFiltersDto list, DaemonRuntime runtime, IBots bots) {

        Found found = FindBot(runtime, id, bots, out IBot bot);
        if (found.Error is not null)
            return found.Error;

        // This may be unsaved: ask about it all the same, and check it the way before saving.
        string? error = RuneFilterMapper.Validate(list);
        if (error is not null)
            return Results.Problem(error, statusCode: StatusCodes.Status400BadRequest, title: "Wrong list of filters");

        CRuneFilter[] filters = RuneFilterMapper.ToModel(list);
        // Impact gets a list built once from RunesOf, so it works on a fixed set of runes rather
        // than a lazily evaluated sequence.
        return Results.Ok(RuneFilterMapper.Impact(filters, RewardMapper.RunesOf(bot.Rewards, ApiRoutes.ImpactDays).ToList()));
    }

    /// <summary>
    /// Returns bot.TelegramRegisterCommand and TelegramBotUrl together in one TelegramDto; neither
    /// is computed here.
    /// </summary>
    private static IResult GetTelegram(string id, DaemonRuntime runtime, IBots bots) {

        Found found = FindBot(runtime, id, bots, out IBot bot);
        if (found.Error is not null)
            return found.Error;

        return Results.Ok(new TelegramDto(bot.TelegramRegisterCommand, TelegramBotUrl));
    }

    // SEE ArtifactFilterMapper.
    private static IResult GetArtifactFilters(string id, DaemonRuntime runtime, IBots bots) {

        Found found = FindBot(runtime, id, bots, out IBot bot);
        if (found.Error is not null)
            return found.Error;

        // Maps the bot's current artifact filters to the contract DTO.
        return Results.Ok(ArtifactFilterMapper.ToDto(bot.ArtifactFilters.ArtifactFilters));
    }

    // SEE ArtifactFilterMapper.
    private static IResult PutArtifactFilters(string id, ArtifactFiltersDto list, DaemonRuntime runtime, IBots bots) {

        Found found = FindBot(runtime, id, bots, out IBot bot);
        if (found.Error is not null)
            return found.Error;

        string? error = ArtifactFilterMapper.Validate(list);
        if (error is not null)
            return Results.Problem(error, statusCode: StatusCodes.Status400BadRequest, title: "Wrong list of filters");

        // The assignment comes before Save, so a failed save leaves the bot with filters the disk
        // may not hold, as the 500 message says.
        bot.ArtifactFilters.ArtifactFilters = ArtifactFilterMapper.ToModel(list);

        try {
            bot.ArtifactFilters.Save();
        } catch (Exception e) when (e is IOException or UnauthorizedAccessException) {
            return Results.Problem($"The filters are changed but could not be saved to disk: {e.Message}",
                statusCode: StatusCodes.Status500InternalServerError, title: "Not saved");
        }

        // The response is rebuilt from the assigned model, so it reflects the ToModel round trip.
        return Results.Ok(ArtifactFilterMapper.ToDto(bot.ArtifactFilters.ArtifactFilters));
    }

    private static IResult PostArtifactFiltersImpact(string id, ArtifactFiltersDto list,
            DaemonRuntime runtime, IBots bots) {

        Found found = FindBot(runtime, id, bots, out IBot bot);
        if (found.Error is not null)
            return found.Error;

        string? error = ArtifactFilterMapper.Validate(list);
        if (error is not null)
            return Results.Problem(error, statusCode: StatusCodes.Status400BadRequest, title: "Wrong list of filters");

        CArtifactFilter[] filters = ArtifactFilterMapper.ToModel(list);
        // The collection expression copies the artifacts of the last ImpactDays days into a list
        // before Impact runs, as the rune preview does with ToList.
        List<CArtifact> artifacts = [.. RewardMapper.ArtifactsOf(bot.Rewards, ApiRoutes.ImpactDays)];
        return Results.Ok(ArtifactFilterMapper.Impact(filters, artifacts));
    }

    /// <summary>
    /// Turns an uploaded filters file into the DTO the client edits. It needs no bot and stores
    /// nothing.
    /// </summary>
    private static async Task<IResult> PostArtifactFiltersImportAsync(HttpRequest request) {

        // The size check uses the declared Content-Length and runs before any of the body is read.
        if (request.ContentLength > MaxSettingsDocumentBytes)
            return Results.Problem($"The file is larger than {MaxSettingsDocumentBytes} bytes.",
                statusCode: StatusCodes.Status413PayloadTooLarge, title: "Too large");

        using StreamReader reader = new(request.Body);
        string json = await reader.ReadToEndAsync();

        try {
            // ParseFile signals a bad file with FormatException, which becomes a 400. Any other
            // exception is not caught here.
            return Results.Ok(ArtifactFilterMapper.ParseFile(json));
        } catch (FormatException e) {
            return Results.Problem(e.Message, statusCode: StatusCodes.Status400BadRequest, title: "Not a file of filters");
        }
    }

    /// <summary>
    /// The reverse of the import: validates a list and returns it as file text from
    /// ArtifactFilterMapper.ToFile. No bot is involved and nothing is saved.
    /// </summary>
    private static IResult PostArtifactFiltersExport(ArtifactFiltersDto list) {

        // The same body the server takes.
        string? error = ArtifactFilterMapper.Validate(list);
        if (error is not null)
            return Results.Problem(error, statusCode: StatusCodes.Status400BadRequest, title: "Wrong list of filters");

        // Results.Content sends the string unchanged with the JSON media type, so ToFile's text is
        // not encoded a second time as a JSON string.
        return Results.Content(ArtifactFilterMapper.ToFile(list), "application/json");
    }

    /// <summary>
    /// Maps the bot's current grind filters to the contract DTO.
    /// </summary>
    private static IResult GetGrindFilters(string id, DaemonRuntime runtime, IBots bots) {

        Found found = FindBot(runtime, id, bots, out IBot bot);
        if (found.Error is not null)
            return found.Error;

        return Results.Ok(GrindFilterMapper.ToDto(bot.GrindFilters.GrindFilters));
    }

    private static IResult PutGrindFilters(string id, GrindFiltersDto list, DaemonRuntime runtime, IBots bots) {

        Found found = FindBot(runtime, id, bots, out IBot bot);
        if (found.Error is not null)
            return found.Error;

        string? error = GrindFilterMapper.Validate(list);
        if (error is not null)
            return Results.Problem(error, statusCode: StatusCodes.Status400BadRequest, title: "Wrong list of filters");

        // As with the other filter kinds, the list is assigned before Save. A failed save
        // therefore leaves the bot using filters the disk may not hold.
        bot.GrindFilters.GrindFilters = GrindFilterMapper.ToModel(list);

        try {
            bot.GrindFilters.Save();
        } catch (Exception e) when (e is IOException or UnauthorizedAccessException) {
            return Results.Problem($"The filters are changed but could not be saved to disk: {e.Message}",
                statusCode: StatusCodes.Status500InternalServerError, title: "Not saved");
        }

        // Echo what was stored, not what was sent.
        return Results.Ok(GrindFilterMapper.ToDto(bot.GrindFilters.GrindFilters));
    }
}
