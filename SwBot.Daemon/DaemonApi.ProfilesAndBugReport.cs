/*
 * Serves the HTTP handlers that delete a settings profile, switch the profile a device uses, and
 * build a support zip. Profile handlers find the device through Find, check which device holds the
 * profile and whether a bot is opened there, and then either assign the profile and open the bot
 * or stop the farm and switch it. Find and FindBot return a Found that carries either the device
 * or a ready problem result, so every handler returns at once when Error is set. The bug report
 * checks the request, optionally resolves one device, and then feeds text entries and file paths
 * to BugReportArchive.Write on a worker thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Logging;
using GarneRia.Engine.Device;
using SwBot.Core.Actions;
using SwBot.Core.Hosting;
using SwBot.Core.Services;
using SwBot.Core.Settings;
using SwBot.Daemon.Contracts;

namespace SwBot.Daemon;

internal static partial class DaemonApi
{
    /// <summary>
    /// A non-GUID id and an id that matches no profile both end in UnknownProfile.
    /// </summary>
    private static IResult DeleteProfile(string id, DaemonRuntime runtime, IBots bots, IProfiles profiles)
    {
        var existing = Guid.TryParse(id, out var profileId)
            ? profiles.Items().FirstOrDefault(item => item.Id == profileId)
            : null;
        if (existing is null)
            return UnknownProfile(id);

        // Only devices whose bot is opened and whose current profile is this one block the delete;
        // a device that has the profile but no opened bot does not. With no host, no device
        // counts.
        var users = (runtime.Host?.Devices.Devices ?? [])
            .Where(device => bots.TryGet(device) is not null
                             && profiles.Current(device.Serial)?.Id == existing.Id)
            .Select(device => device.Info.Device.DisplayName).ToArray();
        if (users.Length > 0)
            return Conflict($"The profile '{existing.Name}' is used by {string.Join(", ", users)}. Switch the devices to another profile first.");
        // Any result other than Ok is reported as an unknown profile; on success the refreshed
        // profile list is returned.
        return profiles.Delete(existing.Id) switch
        {
            ProfileDeleteResult.Ok    => Results.Ok(ProfileList(runtime, bots, profiles)),
            _                         => UnknownProfile(id)
        };
    }

    /// <summary>
    /// Order of checks: the device must exist and be connected and the profile must exist before
    /// anything changes. When the profile is already the device's current one, nothing is touched
    /// and the current state is returned.
    /// </summary>
    private static async Task<IResult> PutProfileAsync(string id, SwitchProfileRequest request,
        DaemonRuntime runtime, IBots bots, IProfiles profiles, ILoggerFactory loggers)
    {
        var found = Find(runtime, id);
        if (found.Error is not null) return found.Error;
        var device = found.Device!;
        var profile = profiles.Items().FirstOrDefault(item => item.Id == request.ProfileId);
        if (profile is null) return UnknownProfile(request.ProfileId.ToString());
        if (!device.IsConnected)
            return Conflict("The device is not connected: " + device.Error);
        if (profiles.Current(device.Serial)?.Id != profile.Id)
        {
            // The holder check runs before the bot is touched, so a refusal leaves both devices
            // unchanged; a farm that then does not stop gives the holder its profile back.
            var holders = profiles.Holders();
            // With takeOver this may release the profile from another device, which is why a later
            // failure has to reassign it.
            if (TakeFromHolder(runtime, bots, profiles, device, profile, request.TakeOver) is { } conflict)
                return conflict;
            var bot = bots.TryGet(device);
            // Without an opened bot, the profile is assigned first, because OpenConnected only
            // opens devices that already have a current profile.
            if (bot is null)
            {
                profiles.Assign(device.Serial, profile.Id);
                // Open runs off the request thread; a failure to open is only logged by
                // OpenConnected, so the response still reports success with the new profile.
                await Task.Run(() => OpenConnected(bots, profiles, [device], loggers.CreateLogger("SwBot.Daemon.Api")));
            }
            else
            {
                // Stop is asked for and then the status is polled until it reads Stopped or
                // ProfileSwitchTimeout passes; the result is true only when it stopped.
                bool stopped = await Task.Run(() =>
                {
                    bot.Farm.Stop();
                    return SpinWait.SpinUntil(() => bot.Farm.Status == ETaskStatus.Stopped, ProfileSwitchTimeout);
                });
                // When SpinUntil times out, the profile is left unchanged, the holder gets back
                // what TakeFromHolder released, and the farm stays stopped.
                if (!stopped)
                {
                    // The holders map was read before TakeFromHolder ran, so it still names the
                    // device the profile was taken from; a profile that had no holder has nothing
                    // to restore.
                    if (holders.TryGetValue(profile.Id, out var holder))
                        profiles.Assign(holder, profile.Id);
                    return Conflict("The farm did not stop in time, so the profile was not changed. Try again in a moment.");
                }
                // SwitchProfile is called only after the farm has stopped.
                await Task.Run(() => bot.SwitchProfile(profile.Id));
            }
        }
        return Results.Ok(InstanceMapper.ToDto(device, bots, profiles));
    }

    /// <summary>
    /// Frees a profile that another device holds: refused while the bot is opened there; without
    /// "takeOver" a conflict tells which device holds it, with it that device releases the profile.
    /// </summary>
    private static IResult? TakeFromHolder(DaemonRuntime runtime, IBots bots, IProfiles profiles,
        DeviceEntry device, SettingsProfile profile, bool takeOver)
    {
        // Null means no conflict: either nobody holds the profile or the requesting device holds
        // it itself.
        if (!profiles.Holders().TryGetValue(profile.Id, out var holderSerial) || holderSerial == device.Serial)
            return null;
        var holder = runtime.Host?.Devices.Devices.FirstOrDefault(entry => entry.Serial == holderSerial);
        // When the holder serial matches no known device, or there is no host, the message shows
        // the raw serial.
        var holderName = holder?.Info.Device.DisplayName ?? holderSerial;
        if (holder is not null && bots.TryGet(holder) is not null)
            return Conflict($"The profile '{profile.Name}' is used by {holderName}, where the bot is opened. Switch that device to another profile first.");
        if (!takeOver)
            return Conflict($"The profile '{profile.Name}' is used by {holderName}. Ask again with takeOver to take it from there.");
        // Release happens only after both refusals are ruled out, and null lets the caller go on
        // to assign the profile.
        profiles.Release(holderSerial);
        return null;
    }

    /// <summary>Opens the bot on each connected device that already has a profile.</summary>
    public static void OpenConnected(IBots bots, IProfiles profiles, IEnumerable<DeviceEntry> devices, ILogger logger)
    {
        // Disconnected devices and devices without a profile are skipped; each Open is wrapped on
        // its own, so one failure does not stop the rest.
        foreach (var device in devices.Where(device => device.IsConnected && profiles.Current(device.Serial) is not null))
            try { bots.Open(device); }
            catch (Exception exception) { logger.LogError(exception, "Can not open the bot on {Device}.", device.Serial); }
    }

    /// <summary>
    /// The out bot is null on every error path. The error tells a disconnected device apart from a
    /// connected one whose bot is not opened.
    /// </summary>
    private static Found FindBot(DaemonRuntime runtime, string id, IBots bots, out IBot? bot)
    {
        bot = null;
        var found = Find(runtime, id);
        if (found.Error is not null) return found;
        bot = bots.TryGet(found.Device!);
        // The with expression keeps the host and device and only sets Error to a 409.
        return bot is null
            ? found with { Error = Conflict(found.Device!.IsConnected ? "The bot is not opened on this device yet."
                                                                     : "The device is not connected: " + found.Device.Error) }
            : found;
    }

    /// <summary>
    /// With no host the result is 503; otherwise exactly one of Device and Error is set. An id that
    /// is not a GUID gets the same 404 as an unknown one.
    /// </summary>
    private static Found Find(DaemonRuntime runtime, string id)
    {
        var host = runtime.Host;
        if (host is null) return new Found(null, null, NotRunning(runtime));
        var device = Guid.TryParse(id, out var guid)
            ? host.Devices.Devices.FirstOrDefault(entry => entry.Id == guid)
            : null;
        return device is null
            ? new Found(host, null, Results.Problem(
                $"There is no instance {id}. Take the id from the list of instances.",
                statusCode: StatusCodes.Status404NotFound, title: "Unknown instance"))
            : new Found(host, device, null);
    }

    private static IResult NotRunning(DaemonRuntime runtime) => Results.Problem(
        $"The daemon is not running yet: {runtime.State}.",
        statusCode: StatusCodes.Status503ServiceUnavailable, title: "Not running");

    private static IResult Conflict(string detail) =>
        Results.Problem(detail, statusCode: StatusCodes.Status409Conflict, title: "Conflict");

    /// <summary>
    /// A report for support, one zip: the description, a report on the account, the device and
    /// the bot, the logs and the last device screens. It changes nothing in the bot.
    /// </summary>
    public static IEndpointRouteBuilder MapBugReportApi(this IEndpointRouteBuilder app)
    {
        // Registers the POST route with its OpenAPI name, summary and the problem statuses the
        // handler can return.
        app.MapPost("/api/bug-report", PostBugReportAsync)
            .WithName("CreateBugReport")
            .WithTags(DaemonTag)
            .WithSummary("A zip for support: the description, the last screenshot of the device, its settings and logs; it takes nothing from the device")
            .Produces(StatusCodes.Status200OK, contentType: "application/zip")
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status404NotFound)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .ProducesProblem(StatusCodes.Status503ServiceUnavailable);
        return app;
    }

    private static async Task<IResult> PostBugReportAsync(BugReportRequest request, DaemonRuntime runtime,
        IBots bots, IProfiles profiles, IBugReportFiles files)
    {
        // Empty or whitespace-only descriptions are refused.
        if (string.IsNullOrWhiteSpace(request.Description))
            return Results.Problem("Say what went wrong.",
                statusCode: StatusCodes.Status400BadRequest, title: "No description");
        // The length is checked before trimming, so leading and trailing spaces count toward
        // MaxDescriptionLength.
        if (request.Description.Length > MaxDescriptionLength)
            return Results.Problem($"The description is longer than {MaxDescriptionLength} characters.",
                statusCode: StatusCodes.Status400BadRequest, title: "Too long");
        DeviceEntry? device = null;
        // The instance is optional; when given but unknown, the whole request fails with 404
        // instead of making a report without a device.
        if (request.InstanceId is not null)
        {
            var found = Find(runtime, request.InstanceId);
            if (found.Error is not null) return found.Error;
            device = found.Device;
        }
        // One timestamp is taken so the file name and the summary show the same moment.
        var now = DateTime.Now;
        var description = request.Description.Trim();
        try
        {
            return await Task.Run(() =>
            {
                // The zip is built fully in memory and its bytes are copied out with ToArray
                // before the stream is disposed.
                using var archive = new MemoryStream();
                BugReportArchive.Write(archive, Texts(), Paths());
                return Results.File(archive.ToArray(), "application/zip", FileName(now));
            });
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return Results.Problem(exception.Message,
                statusCode: StatusCodes.Status500InternalServerError, title: "Can not make the report");
        }

        // This iterator runs lazily inside BugReportArchive.Write, so the summary and settings are
        // gathered on the worker thread.
        IEnumerable<BugReportText> Texts()
        {
            yield return new BugReportText("Description.txt", description);
            yield return new BugReportText("Report.txt", BugReportSummary(device, runtime, bots, profiles, now));
            var profile = device is null ? null : profiles.Current(device.Serial);
            // Settings entries are grouped under the profile's name, and only when the device has
            // a current profile.
            if (profile is not null)
                foreach (var (name, text) in files.Settings(profile.Id))
                    yield return new BugReportText("Settings/" + profile.Name + "/" + name, text);
            // The task log is added only when a bot is opened on the device, one line per step
            // with time, action, status and message separated by bars.
            if ((device is null ? null : bots.TryGet(device)) is { } current)
                yield return new BugReportText("TaskLog.txt", string.Join(Environment.NewLine, current.Log.ExportSteps(0)
                    .Select(step => $"{step.Time:yyyy-MM-dd HH:mm:ss} | {step.Action} | {step.Status} | {step.Message}")));
        }

        // Besides the main log and the resources, the picked device adds its own log and the last screens of its bot.
        IEnumerable<BugReportFile> Paths()
        {
            // The main log and the resources file are always included, with or without a device.
            yield return new BugReportFile("Logs/" + files.MainLogName + ".log", files.LogFile(files.MainLogName));
            yield return new BugReportFile("Logs/Resources.csv", files.ResourcesFile);
            if (device is null) yield break;
            // The device log is looked up by the device's friendly name, and the entry is named
            // the same way.
            var deviceLog = DeviceInfoEx.GetFriendlyName(device.Info.Device.Info);
            yield return new BugReportFile("Logs/" + deviceLog + ".log", files.LogFile(deviceLog));
            // Screens come only from an opened bot, at most BugReportScreenshots of them, and each
            // is stored under its bare file name.
            foreach (var screen in bots.TryGet(device)?.RecentScreenshots(BugReportScreenshots) ?? [])
                yield return new BugReportFile("Screens/" + Path.GetFileName(screen), screen);
        }
    }

    /// <summary>
    /// What the help team should know first: account, platform, the device itself and the
    /// other devices with their profiles.
    /// </summary>
    private static string BugReportSummary(DeviceEntry? device, DaemonRuntime runtime, IBots bots, IProfiles profiles, DateTime now)
    {
        var text = new System.Text.StringBuilder();
        // Both local and UTC time are written so support can line up the report with logs in
        // either zone.
        text.AppendLine($"Time: {now:yyyy-MM-dd HH:mm:ss} (local), {now.ToUniversalTime():yyyy-MM-dd HH:mm:ss} (UTC)");
        text.AppendLine($"Bot version: {SwBotServices.Version}");
        text.AppendLine($"System: {RuntimeInformation.OSDescription}");
        // Without a host, the nickname is left blank.
        text.AppendLine($"Account: {runtime.Host?.User.Nickname}");
        text.AppendLine($"Daemon: {runtime.State}");
        text.AppendLine();
        if (device is null)
            text.AppendLine("Device: none (the problem was not reported for a device)");
        else
        {
            text.AppendLine("Device the problem is on:");
            AppendDevice(device);
        }
        // Every other known device is listed after the reported one; with no device picked, all of
        // them appear as other devices.
        var others = (runtime.Host?.Devices.Devices ?? []).Where(entry => entry != device);
        foreach (var other in others)
        {
            text.AppendLine();
            text.AppendLine("Other device:");
            AppendDevice(other);
        }
        return text.ToString();

        void AppendDevice(DeviceEntry entry)
        {
            var bot = bots.TryGet(entry);
            text.AppendLine($"  Name: {entry.Info.DisplayName}");
            text.AppendLine($"  Serial: {entry.Serial}");
            text.AppendLine($"  Profile: {profiles.Current(entry.Serial)?.Name ?? "none"}");
            text.AppendLine($"  Connected: {entry.IsConnected}{(entry.Error is null ? "" : " (" + entry.Error + ")")}");
            // The open error is asked for only when no bot is opened, and it is printed in
            // brackets only when one is present.
            var botProblem = bot is null ? bots.OpenError(entry) : null;
            text.AppendLine($"  Bot opened: {bot is not null}{(botProblem is null ? "" : " (" + botProblem + ")")}");
            if (bot is not null)
                text.AppendLine($"  Farm: {bot.Farm.Status}");
        }
    }

    /// <summary>
    /// The zip name: when the report was made, in local time.
    /// </summary>
    private static string FileName(DateTime now) => $"BugReport_{now:yyyyMMdd_HHmmss}.zip";
}
