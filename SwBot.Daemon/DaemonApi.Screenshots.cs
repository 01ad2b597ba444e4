/*
 * Serves the daemon's HTTP endpoints for its own listen setting, the Windows Defender exclusion,
 * starting and reconnecting a device's farm, logs, screenshot timings, screenshots, and the
 * developer readers of runes, rewards, currency and Repeat Battle windows. Most handlers first
 * resolve the id through Find or FindBot and return that error result unchanged when it is set.
 * Each then checks the device or its farm and answers with a conflict or a problem result before
 * doing any work. Blocking work such as opening a bot, reconnecting, capturing, loading or
 * recognizing runs through Task.Run. The recognizers read the bot's current screenshot file, whose
 * bytes also give a screenshot id that the add-test handlers compare with the id sent back by the
 * phone.
 */
using GarneRia.Engine.Device;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SwBot.Core;
using SwBot.Core.Actions;
using SwBot.Core.FarmControl;
using SwBot.Core.Hosting;
using SwBot.Core.Licensing;
using SwBot.Core.Rewards;
using SwBot.Core.Settings;
using SwBot.Daemon.Contracts;
using System.Diagnostics;
using System.Net;
using System.Text.Json;

namespace SwBot.Daemon;

/// <summary>The api of the daemon: the phone connects to it and it answers about the bot.</summary>
internal static partial class DaemonApi
{
    // ---------------------------------------------------------------- network

    static DaemonSettingsDto ToDto(
        DaemonSettings settings,
        IConfiguration configuration,
        IDefenderExclusion defender) =>
        new(
            ListenOnNetwork: settings.ListenOnNetwork,
            ListenAddressIsFixed: configuration["urls"] is not null,
            NetworkAddresses: NetworkAddresses.Local(),
            DefenderExclusionSupported: defender.IsSupported);

    /// <summary>
    /// Defender support is checked before the caller's origin, so a system without Defender answers
    /// the same 409 to local and remote callers. Only after both checks is the exclusion requested.
    /// </summary>
    static async Task<IResult> AddDefenderExclusionAsync(
        HttpContext context, IDefenderExclusion defender, CancellationToken cancellationToken)
    {
        if (!defender.IsSupported)
            return Conflict("There is no Windows Defender on this system.");
        if (!IsFromThisPc(context))
            return Conflict("Windows asks for administrator rights on the bot PC: open the bot on that PC to do it.");

        // TrimEnd removes every trailing separator, so a folder given as ending in a separator is
        // handed to Defender without it.
        var folder = SwBot.Core.Paths.AppPaths.LocalApplicationFolder.TrimEnd(System.IO.Path.DirectorySeparatorChar);
        var result = await defender.AddAsync(folder, cancellationToken);
        // Added becomes 204 with no body and Declined becomes 409; any other status becomes 500,
        // with result.Error as the detail.
        return result.Status switch
        {
            DefenderExclusionStatus.Added => Results.NoContent(),
            DefenderExclusionStatus.Declined => Conflict("Administrator rights were not given, so nothing was changed."),
            _ => Results.Problem(result.Error, statusCode: StatusCodes.Status500InternalServerError, title: "Windows Defender did not take the exclusion"),
        };
    }

    /// <summary>The request reached the daemon from this very PC, not through the network.</summary>
    static bool IsFromThisPc(HttpContext context)
    {
        // Both the connection and the Host header must look local: a request from another machine
        // fails here, and a loopback connection that names a non-loopback host fails on the next
        // line. A null remote address is not refused here, so then only the Host header decides.
        var remote = context.Connection.RemoteIpAddress;
        if (remote is not null && !IPAddress.IsLoopback(remote))
            return false;
        return NetworkAddresses.IsLoopbackHost(context.Request.Host.Host);
    }

    /// <summary>
    /// The fixed-address conflict fires only when a value is sent, it differs from the stored one,
    /// and "urls" is configured. A request with no value, or with the stored value, still reaches
    /// Update and gets 200. For example, stored false, sent true and urls set gives 409, while sent
    /// false gives 200.
    /// </summary>
    static IResult PutDaemonSettings(
        DaemonSettingsRequest request,
        DaemonSettings settings,
        IConfiguration configuration,
        IDefenderExclusion defender)
    {
        // The address of a daemon started with --urls or ASPNETCORE_URLS is decided at
        // its start, and rewriting the file would change nothing until it is restarted.
        if (request.ListenOnNetwork.HasValue
            && request.ListenOnNetwork != settings.ListenOnNetwork
            && configuration["urls"] is not null)
            return Results.Problem(
                "The address of the daemon was given when it was started (--urls or ASPNETCORE_URLS), so this setting changes nothing.",
                statusCode: StatusCodes.Status409Conflict,
                title: "The address is fixed");

        try
        {
            // Only IO and access errors are turned into a 500 here; any other exception from
            // Update leaves the handler.
            settings.Update(request.ListenOnNetwork);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            return Results.Problem(error.Message, statusCode: StatusCodes.Status500InternalServerError, title: "Can not save the settings of the daemon");
        }
        // The answer is built after Update, so it reports the saved value together with the
        // current local addresses.
        return Results.Ok(ToDto(settings, configuration, defender));
    }

    // ---------------------------------------------------------------- farm control

    static async Task<IResult> StartAsync(
        string id,
        DaemonRuntime runtime,
        IBots bots,
        IProfiles profiles,
        DeveloperMode developer)
    {
        // The checks run in a fixed order and the first failure decides the answer: developer
        // mode, then connection, emulator, profile, and license last.
        var found = Find(runtime, id);
        if (found.Error is not null)
            return found.Error;
        var device = found.Device!;

        if (developer.IsOn)
            return Conflict("The developer daemon has no real device: the farm does not run here.");
        if (!device.IsConnected)
            return Conflict("The device is not connected: " + device.Error);
        if (device.EmulatorClosure is not null)
            return Conflict("The emulator of the device is closed: start it first.");
        if (profiles.Current(device.Serial) is null)
            return Conflict("The device has no profile: choose one for it first.");
        // When the runtime has no host, AllowsFarm is given a null license.
        if (!InstanceLimit.AllowsFarm(runtime.Host?.LastLicense))
            return Conflict("The license of the account is expired or does not allow this: renew it to start the farm.");

        IFarmController controller;
        try
        {
            // Opening the bot can block, so it runs on the thread pool; any exception from it is
            // reported as a 500 with its message.
            var bot = await Task.Run(() => bots.Open(device));
            controller = bot.Farm;
        }
        catch (Exception error)
        {
            return Results.Problem(error.Message, statusCode: StatusCodes.Status500InternalServerError, title: "Can not open the bot on the device");
        }

        // Only Enabled calls Start; every other state either reports the instance as it is or
        // refuses with a reason.
        switch (controller.GetToggleState())
        {
            case FarmToggleState.Enabled:
                controller.Start(StartOrigin.Toggle);
                return Results.Ok(InstanceMapper.ToDto(device, bots, profiles));
            case FarmToggleState.Disabled:
                return Conflict("The main farm is turned off in the settings of the device.");
            // A farm already running gets the same 200 as a fresh start, so a repeated start
            // request does not start it twice.
            case FarmToggleState.Running:
                return Results.Ok(InstanceMapper.ToDto(device, bots, profiles));
            case FarmToggleState.Stopping:
                return Conflict("The farm is stopping, wait.");
            case FarmToggleState.OtherAccount:
                return Conflict("Another farm is already going on this device.");
            // Any state not listed above is refused with a general conflict.
            default:
                return Conflict("The farm is not ready.");
        }
    }

    /// <summary>
    /// The reconnect is tried only for a device that is not connected, and the instance is returned
    /// either way; whether the reconnect worked shows in the returned instance, not in the status
    /// code.
    /// </summary>
    static async Task<IResult> ReconnectAsync(
        string id, DaemonRuntime runtime, IBots bots, IProfiles profiles, ILoggerFactory loggers)
    {
        var found = Find(runtime, id);
        if (found.Error is not null)
            return found.Error;
        var device = found.Device!;
        // This logger is passed to OpenConnected, so anything it reports while opening the bot is
        // logged under this category.
        var logger = loggers.CreateLogger("SwBot.Daemon.Api");

        if (!device.IsConnected)
            await Task.Run(() => found.Host.Devices.Reconnect(device));
        // Make sure a bot is open on the device once it is connected.
        await Task.Run(() => OpenConnected(bots, profiles, [device], logger));
        return Results.Ok(InstanceMapper.ToDto(device, bots, profiles));
    }

    /// <summary>
    /// Negative counts are clamped to zero before they reach the mapper; for example lastActions=-3
    /// becomes 0. fromUsn is passed as given and is 0 when omitted.
    /// </summary>
    static IResult GetLogs(
        string id, DaemonRuntime runtime, IBots bots,
        ulong fromUsn = 0, int lastActions = 0, int maxSteps = 0)
    {
        var found = Find(runtime, id);
        if (found.Error is not null)
            return found.Error;
        // TryGet may give no bot for the device; ToLogPage receives that result as it is.
        return Results.Ok(InstanceMapper.ToLogPage(
            bots.TryGet(found.Device!), fromUsn, Math.Max(lastActions, 0), Math.Max(maxSteps, 0)));
    }

    /// <summary>
    /// An omitted last asks for the whole capacity, and a negative one is clamped to zero. With a
    /// capacity of 50, no last gives 50 and last=-1 gives 0.
    /// </summary>
    static IResult GetScreenshotSpeed(string id, DaemonRuntime runtime, IBots bots, int? last = null)
    {
        var found = FindBot(runtime, id, bots, out var bot);
        if (found.Error is not null)
            return found.Error;

        var samples = bot.RecentScreenshotTimings(Math.Max(last ?? bot.ScreenshotTimingsCapacity, 0));
        // The capacity is sent with the samples so the phone can tell how many timings the bot
        // keeps at most.
        return Results.Ok(new ScreenshotSpeedDto(
            Samples: samples.Select(timing => new ScreenshotSampleDto(
                timing.AtUtc, timing.CaptureMs, timing.TotalMs)).ToList(),
            Capacity: bot.ScreenshotTimingsCapacity));
    }

    // ---------------------------------------------------------------- screenshots

    static IResult GetScreenshot(string id, DaemonRuntime runtime, IBots bots, HttpResponse response)
    {
        // The image is taken by the bot on its device and kept as a .png: it is handed
        // to the phone as it is.
        var found = Find(runtime, id);
        if (found.Error is not null)
            return found.Error;
        // A missing bot and a bot without a screenshot both give a null path, so both get the same
        // 404.
        var path = bots.TryGet(found.Device!)?.ScreenshotPath;
        if (path is null)
            return Results.Problem(
                "The bot has not taken a screenshot of this device yet.",
                statusCode: StatusCodes.Status404NotFound, title: "No screenshot");

        byte[] bytes;
        try
        {
            // The whole file is read into memory before the answer is built. Only IOException is
            // turned into 503 below; other exceptions leave the handler.
            bytes = File.ReadAllBytes(path);
        }
        catch (IOException)
        {
            // The bot is replacing the file right now: the phone asks again.
            return Results.Problem("The screenshot is being replaced, try again.", statusCode: StatusCodes.Status503ServiceUnavailable, title: "Busy");
        }

        // The picture moves while the farm runs: none of these may be kept.
        response.Headers.CacheControl = "no-store";
        // The bytes are sent as image/png without their content being checked.
        return Results.Bytes(bytes, "image/png");
    }

    /// <summary>
    /// FindBot resolves the device and its bot first, so an unknown id is answered before developer
    /// mode or the farm state is looked at.
    /// </summary>
    static async Task<IResult> TakeScreenshotAsync(
        string id, DaemonRuntime runtime, IBots bots, HttpResponse response, DeveloperMode developer)
    {
        var found = FindBot(runtime, id, bots, out var bot);
        if (found.Error is not null)
            return found.Error;
        // In developer mode no capture is tried, even when the farm is stopped.
        if (developer.IsOn)
            return Conflict("The developer daemon has no real device: load a screenshot from the disk.");
        // A farm that runs or is stopping refuses; one that never ran or has stopped does not.
        if (bot.Farm.Status is ETaskStatus.Running or ETaskStatus.Stopping)
            return Conflict("The farm is running on this device, stop it to take a screenshot.");

        byte[] bytes;
        try
        {
            // Synchronous and slow: never on the request loop of the daemon.
            bytes = await Task.Run(bot.CaptureScreenshot);
        }
        catch (Exception error)
        {
            return Results.Problem(error.Message, statusCode: StatusCodes.Status500InternalServerError, title: "Can not take a screenshot");
        }

        // The same no-store header as the stored screenshot, since every capture can differ from
        // the last.
        response.Headers.CacheControl = "no-store";
        return Results.Bytes(bytes, "image/png");
    }

    /// <summary>
    /// The farm state is checked before the body is read, so a running farm is refused without
    /// reading the upload.
    /// </summary>
    static async Task<IResult> PutScreenshotAsync(
        string id, HttpRequest request, DaemonRuntime runtime, IBots bots)
    {
        var found = FindBot(runtime, id, bots, out var bot);
        if (found.Error is not null)
            return found.Error;
        // The same rule applies here: a screenshot is loaded only while the farm does not run.
        if (bot.Farm.Status is ETaskStatus.Running or ETaskStatus.Stopping)
            return Conflict("The farm is running on this device, stop it to load a screenshot.");
        // The limit is 20000000 bytes, about 19 MiB.
        if (await ReadBodyAsync(request, MaxScreenshotBytes) is not { } image)
            return Results.Problem($"The picture is larger than {MaxScreenshotBytes} bytes.", statusCode: StatusCodes.Status413PayloadTooLarge, title: "Too large");

        try
        {
            // An ArgumentException from LoadScreenshot is read as a body that is not a picture and
            // gives 400. IO and access errors give 500, and any other exception leaves the
            // handler.
            await Task.Run(() => bot.LoadScreenshot(image));
        }
        catch (ArgumentException error)
        {
            return Results.Problem(error.Message, statusCode: StatusCodes.Status400BadRequest, title: "Not a picture");
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            return Results.Problem(error.Message, statusCode: StatusCodes.Status500InternalServerError, title: "Can not load the screenshot");
        }
        // The loaded picture is not sent back; the phone gets 204.
        return Results.NoContent();
    }

    // ---------------------------------------------------------------- developer

    static async Task<IResult> IdentifyInventoryRuneAsync(string id, DaemonRuntime runtime, IBots bots)
    {
        var found = FindBot(runtime, id, bots, out var bot);
        if (found.Error is not null)
            return found.Error;

        // The stopwatch covers the Task.Run below, so the time includes waiting for a pool thread
        // as well as the reading.
        var watch = Stopwatch.StartNew();
        InventoryRuneReading? reading;
        // The rune and the id are read from this one screenshot, whatever the bot takes meanwhile.
        var path = bot.ScreenshotPath;
        try
        {
            // Reading the screenshot and the rune is not work for the request loop.
            reading = await Task.Run(() => path is null ? null : InventoryRuneReading.Read(path));
        }
        catch (IOException)
        {
            // The bot is replacing the screenshot right now: the phone asks again.
            return Results.Problem("The screenshot is being replaced, try again.", statusCode: StatusCodes.Status503ServiceUnavailable, title: "Busy");
        }
        catch (Exception error)
        {
            return Results.Problem(error.Message, statusCode: StatusCodes.Status500InternalServerError, title: "Can not read the rune");
        }
        watch.Stop();

        // Reaching here with null means the path was null, since a failed read would have returned
        // above.
        if (reading is null)
            return Results.Problem("The bot has not taken a screenshot of this device yet.", statusCode: StatusCodes.Status404NotFound, title: "No screenshot");

        // The id is worked out from the same path that was read, after the timing has stopped, so
        // hashing the file is not counted in the elapsed time.
        return Results.Ok(DeveloperMapper.ToDto(
            reading, watch.ElapsedMilliseconds, ScreenshotIdOf(path), bot.RuneFilters, bot.RuneProfiles.Settings));
    }

    /// <summary>
    /// The id of the screenshot at <paramref name="path"/>, or empty when there is none or it can not be read.
    /// </summary>
    static string ScreenshotIdOf(string? path)
    {
        // Only IOException is caught here; any other exception from reading or from ScreenshotId
        // leaves this method.
        try
        {
            return path is null ? "" : InventoryRuneTests.ScreenshotId(File.ReadAllBytes(path));
        }
        catch (IOException)
        {
            return "";
        }
    }

    /// <summary>
    /// The file is read once for its id before recognition, so the id belongs to the file as it was
    /// before the reader was started.
    /// </summary>
    static async Task<IResult> RecognizeRewardAsync(string id, DaemonRuntime runtime, IBots bots)
    {
        var found = FindBot(runtime, id, bots, out var bot);
        if (found.Error is not null)
            return found.Error;

        var path = bot.ScreenshotPath;
        if (path is null)
            return Results.Problem("The bot has not taken a screenshot of this device yet.", statusCode: StatusCodes.Status404NotFound, title: "No screenshot");

        byte[] screenshot;
        try
        {
            screenshot = File.ReadAllBytes(path);
        }
        catch (IOException)
        {
            return Results.Problem(
                "The screenshot is being replaced, try again.", statusCode: StatusCodes.Status503ServiceUnavailable, title: "Busy");
        }

        // The timer starts after the file is read, so the reported milliseconds cover only the
        // recognizer on its pool thread.
        var watch = Stopwatch.StartNew();
        RewardRecognition recognition;
        try
        {
            // The recognizer is given the path, not the bytes read above, and opens the file
            // itself.
            recognition = await Task.Run(() => SRewardRecognizer.Recognize(path));
        }
        catch (Exception error)
        {
            return Results.Problem(error.Message, statusCode: StatusCodes.Status500InternalServerError, title: "Can not read the reward");
        }
        watch.Stop();

        return Results.Ok(DeveloperMapper.ToDto(
            recognition, watch.ElapsedMilliseconds, InventoryRuneTests.ScreenshotId(screenshot),
            bot.RuneProfiles.Settings));
    }

    /// <summary>
    /// The request is validated first, so a malformed request gets 400 even when the device has no
    /// screenshot or no test folder.
    /// </summary>
    static IResult AddRewardTest(
        string id, AddRewardTestRequest request,
        DaemonRuntime runtime, IBots bots, IConfiguration configuration)
    {
        var found = FindBot(runtime, id, bots, out var bot);
        if (found.Error is not null)
            return found.Error;

        // The request is checked before the screenshot is read.
        var problem = RewardTests.Validate(request);
        if (problem is not null)
            return Results.Problem(problem, statusCode: StatusCodes.Status400BadRequest, title: "Wrong reward");

        var path = bot.ScreenshotPath;
        if (path is null)
            return Results.Problem("The bot has not taken a screenshot of this device yet.", statusCode: StatusCodes.Status404NotFound, title: "No screenshot");

        byte[] screenshot;
        try
        {
            screenshot = File.ReadAllBytes(path);
        }
        catch (IOException)
        {
            return Results.Problem(
                "The screenshot is being replaced, try again.", statusCode: StatusCodes.Status503ServiceUnavailable, title: "Busy");
        }
        // For example, if the reward was read from one screenshot and the bot has captured another
        // since, the ids differ and the test is refused, so the stored picture always matches the
        // reward that was checked.
        if (InventoryRuneTests.ScreenshotId(screenshot) != request.ScreenshotId)
            return Conflict("The last screenshot of the device is not the one that was read: read the reward again.");

        // The folder comes from the configuration; the handler only checks that it exists and
        // never creates it.
        var folder = TestDataFolder.Root(configuration);
        if (!Directory.Exists(folder))
            return Conflict("There is no folder of the test data: " + folder + ". Make it (or set SWBOT_TESTDATA_DIR) and try again.");

        try
        {
            // The screenshot's extension is passed so the stored copy keeps the type of the file
            // it came from, and the current UTC time is passed in.
            var added = RewardTests.Add(
                folder, request, screenshot, Path.GetExtension(path), DateTimeOffset.UtcNow);
            return Results.Ok(added);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException
            or JsonException or InvalidOperationException)
        {
            return Results.Problem(error.Message, statusCode: StatusCodes.Status500InternalServerError, title: "Can not add the reward to the tests");
        }
    }

    /// <summary>
    /// Follows the same steps as the reward reader: read the file for its id, then time only the
    /// currency recognizer, which reads the path itself.
    /// </summary>
    static async Task<IResult> RecognizeCurrencyAsync(string id, DaemonRuntime runtime, IBots bots)
    {
        var found = FindBot(runtime, id, bots, out var bot);
        if (found.Error is not null)
            return found.Error;

        var path = bot.ScreenshotPath;
        if (path is null)
            return Results.Problem("The bot has not taken a screenshot of this device yet.", statusCode: StatusCodes.Status404NotFound, title: "No screenshot");

        byte[] screenshot;
        try
        {
            screenshot = File.ReadAllBytes(path);
        }
        catch (IOException)
        {
            return Results.Problem(
                "The screenshot is being replaced, try again.", statusCode: StatusCodes.Status503ServiceUnavailable, title: "Busy");
        }

        var watch = Stopwatch.StartNew();
        IReadOnlyList<CRewardDrop> drops;
        try
        {
            // The recognizer returns a list of drops; the list is handed to the mapper as it is.
            drops = await Task.Run(() => SCurrencyRecognizer.Recognize(path));
        }
        catch (Exception error)
        {
            return Results.Problem(error.Message, statusCode: StatusCodes.Status500InternalServerError, title: "Can not read the currency");
        }
        watch.Stop();

        return Results.Ok(DeveloperMapper.ToDto(
            drops, watch.ElapsedMilliseconds, InventoryRuneTests.ScreenshotId(screenshot)));
    }

    /// <summary>
    /// Follows the same order as the reward test: validate the request, find the screenshot, match
    /// its id, check the folder, then add the test.
    /// </summary>
    static IResult AddCurrencyTest(
        string id, AddCurrencyTestRequest request,
        DaemonRuntime runtime, IBots bots, IConfiguration configuration)
    {
        var found = FindBot(runtime, id, bots, out var bot);
        if (found.Error is not null)
            return found.Error;

        var problem = CurrencyTests.Validate(request);
        if (problem is not null)
            return Results.Problem(problem, statusCode: StatusCodes.Status400BadRequest, title: "Wrong currency");

        var path = bot.ScreenshotPath;
        if (path is null)
            return Results.Problem("The bot has not taken a screenshot of this device yet.", statusCode: StatusCodes.Status404NotFound, title: "No screenshot");

        byte[] screenshot;
        try
        {
            screenshot = File.ReadAllBytes(path);
        }
        catch (IOException)
        {
            return Results.Problem(
                "The screenshot is being replaced, try again.", statusCode: StatusCodes.Status503ServiceUnavailable, title: "Busy");
        }
        // A different id means the bot has replaced the screenshot since the currency was read, so
        // the phone must read it again before adding.
        if (InventoryRuneTests.ScreenshotId(screenshot) != request.ScreenshotId)
            return Conflict("The last screenshot of the device is not the one that was read: read the currency again.");

        var folder = TestDataFolder.Root(configuration);
        if (!Directory.Exists(folder))
            return Conflict("There is no folder of the test data: " + folder + ". Make it (or set SWBOT_TESTDATA_DIR) and try again.");

        try
        {
            // Add receives the bytes checked just above, not the path, so what is stored is the
            // screenshot whose id matched.
            var added = CurrencyTests.Add(
                folder, request, screenshot, Path.GetExtension(path), DateTimeOffset.UtcNow);
            return Results.Ok(added);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException
            or JsonException or InvalidOperationException)
        {
            return Results.Problem(error.Message, statusCode: StatusCodes.Status500InternalServerError, title: "Can not add the currency to the tests");
        }
    }

    static async Task<IResult> RecognizeRepeatBattleAsync(string id, DaemonRuntime runtime, IBots bots)
    {
        var found = FindBot(runtime, id, bots, out var bot);
        if (found.Error is not null)
            return found.Error;

        // Without a screenshot the answer is 404 before any file is read.
        var path = bot.ScreenshotPath;
        if (path is null)
            return Results.Problem("The bot has not taken a screenshot of this device yet.", statusCode: StatusCodes.Status404NotFound, title: "No screenshot");

        // The recognition does not run on the request loop.
        byte[] screenshot;
        try
        {
            // The bytes are used only for the screenshot id sent with the reading.
            screenshot = File.ReadAllBytes(path);
        }
        catch (IOException)
        {
            return Results.Problem(
                "The screenshot is being replaced, try again.", statusCode: StatusCodes.Status503ServiceUnavailable, title: "Busy");
        }

        // The timer covers only the reader, not the file read above.
        var watch = Stopwatch.StartNew();
        CRepeatBattleResult reading;
        try
        {
            // The reader opens the path itself; any exception it throws becomes a 500 with its
            // message.
            reading = await Task.Run(() => SRepeatBattleResultReader.Recognize(path));
        }
        catch (Exception error)
        {
            return Results.Problem(error.Message, statusCode: StatusCodes.Status500InternalServerError, title: "Can not read the window of Repeat Battle");
        }
        watch.Stop();

        return Results.Ok(DeveloperMapper.ToDto(
            reading, watch.ElapsedMilliseconds, InventoryRuneTests.ScreenshotId(screenshot)));
    }
}
