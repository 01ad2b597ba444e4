/*
 * Serves the profiles, the settings documents of a device, and its schedule of actions. Every
 * settings kind is wrapped in a SettingsTarget, which holds a gate to lock, an export to JSON, an
 * apply from JSON and a save. A GET exports under the gate. A PUT reads a JSON object from the
 * body, merges it over the exported document, and applies and saves the result under that same
 * gate. Schedule edits lock the bot's schedule and change its rows, the main farm or the children
 * of a compound action; each edit then saves and answers with the schedule read back. Profile
 * edits answer with the whole list of profiles.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using SwBot.Core.Actions;

namespace SwBot.Daemon;

/// <summary>The profiles, the settings of a device and its schedule.</summary>
internal static partial class DaemonApi
{
    /// <summary>
    /// These are the profile document options, with unknown members refused. A merged document with
    /// a misspelt property throws a JsonException, which MergeSettings answers with 400.
    /// </summary>
    private static readonly JsonSerializerOptions StrictSettings =
        new(SwBot.Core.Settings.ProfileDocuments.Json) { UnmappedMemberHandling = System.Text.Json.Serialization.JsonUnmappedMemberHandling.Disallow };

    private static IResult UnknownProfile(string id) => Results.Problem(
        $"There is no profile {id}. Take the id from the list of profiles.",
        statusCode: StatusCodes.Status404NotFound, title: "Unknown profile");

    /// <summary>The profiles, each with the device that works under it.</summary>
    private static ProfilesDto ProfileList(DaemonRuntime runtime, IBots bots, IProfiles profiles)
    {
        // Holders is keyed by profile id and gives the serial of the device that holds that
        // profile.
        var holders = profiles.Holders();
        // Without a host there are no devices. Each holder is then shown by its serial, with no
        // device id.
        var devices = runtime.Host?.Devices.Devices ?? [];
        return new ProfilesDto(profiles.Items().Select(profile => new ProfileDto(profile.Id, profile.Name,
            holders.TryGetValue(profile.Id, out var serial) ? UserOf(serial) : null)).ToList());

        ProfileUserDto UserOf(string serial)
        {
            var device = devices.FirstOrDefault(entry => entry.Serial == serial);
            // A serial with no matching device keeps the serial as its display name. The last flag
            // is true only when the device has a bot.
            return new ProfileUserDto(device?.Id, device?.Info.DisplayName ?? serial, device is not null && bots.TryGet(device) is not null);
        }
    }

    private static IResult GetProfiles(DaemonRuntime runtime, IBots bots, IProfiles profiles) =>
        Results.Ok(ProfileList(runtime, bots, profiles));

    private static IResult PostProfile(CreateProfileRequest request, DaemonRuntime runtime, IBots bots, IProfiles profiles)
    {
        // A blank name is refused before Create. Create is given the trimmed name.
        if (string.IsNullOrWhiteSpace(request.Name))
            return BlankName();
        // Any result not named here is treated as a failed save and answered with 500.
        return profiles.Create(request.Name.Trim(), request.CopyFromId, out _) switch
        {
            ProfileCreateResult.Ok => Results.Ok(ProfileList(runtime, bots, profiles)),
            ProfileCreateResult.NameTaken => NameTaken(request.Name),
            ProfileCreateResult.SourceNotFound => UnknownProfile(request.CopyFromId.ToString()!),
            ProfileCreateResult.InvalidName => BlankName(),
            _ => Results.Problem("The profile could not be saved (see the log of the daemon).",
                statusCode: StatusCodes.Status500InternalServerError, title: "Not saved"),
        };
    }

    private static IResult PutProfileName(string id, RenameProfileRequest request, DaemonRuntime runtime, IBots bots, IProfiles profiles)
    {
        // The id must parse and belong to a profile before the name is checked. So an unknown id
        // answers 404 even when the name is blank too.
        if (!Guid.TryParse(id, out var profileId) || profiles.Items().All(profile => profile.Id != profileId))
            return UnknownProfile(id);
        if (string.IsNullOrWhiteSpace(request.Name))
            return BlankName();
        // Any other result from Rename is answered as an unknown profile.
        return profiles.Rename(profileId, request.Name.Trim(), out _) switch
        {
            ProfileRenameResult.Ok => Results.Ok(ProfileList(runtime, bots, profiles)),
            ProfileRenameResult.NameTaken => NameTaken(request.Name),
            ProfileRenameResult.InvalidName => BlankName(),
            _ => UnknownProfile(id),
        };
    }

    private static IResult BlankName() => Results.Problem("Give the profile a name.",
        statusCode: StatusCodes.Status400BadRequest, title: "No name");

    /// <summary>
    /// The message trims the name, matching the trimmed name that Create and Rename were given.
    /// </summary>
    private static IResult NameTaken(string name) => Conflict($"There is a profile '{name.Trim()}' already.");

    /// <summary>The document of the settings of that kind, or null for an unknown kind.</summary>
    private static SettingsTarget? SettingsOf(IBot bot, string kind) => kind switch
    {
        SettingsKinds.Main => new SettingsTarget(bot.MainSettings, () => JsonSerializer.Serialize(bot.MainSettings, StrictSettings),
            json => bot.MainSettings.GameDayMode = Strict<CMainSettings>(json).GameDayMode, bot.SaveMainSettings),
        SettingsKinds.Arena => CheckSettings(bot.ArenaOptions, bot.SaveArenaOptions),
        SettingsKinds.MagicShop => CheckSettings(bot.MagicShopOptions, bot.SaveMagicShopOptions),
        _ => null,
    };

    /// <summary>
    /// Apply copies only IsTurnOn and PeriodSeconds onto the live options. Other members are
    /// checked by the strict read and then dropped.
    /// </summary>
    private static SettingsTarget CheckSettings(CCheckOptions options, Func<bool> save) =>
        new(options, () => JsonSerializer.Serialize(options, StrictSettings), json =>
        {
            // The whole document is read first, so a read that fails leaves both fields unchanged.
            var read = Strict<CCheckOptions>(json);
            (options.IsTurnOn, options.PeriodSeconds) = (read.IsTurnOn, read.PeriodSeconds);
        }, save);

    /// <summary>
    /// A document that is the JSON literal null makes Deserialize return null. It is turned into a
    /// JsonException so that it also answers 400.
    /// </summary>
    private static T Strict<T>(string json) => JsonSerializer.Deserialize<T>(json, StrictSettings) ?? throw new JsonException("The settings are null.");

    private static IResult UnknownSettings(string kind) => Results.Problem(
        $"There are no settings '{kind}'. Ask for main, arena or magicshop.",
        statusCode: StatusCodes.Status404NotFound, title: "Unknown settings");

    private static IResult GetSettings(string id, string kind, DaemonRuntime runtime, IBots bots)
    {
        if (FindBot(runtime, id, bots, out var bot).Error is { } error) return error;
        if (SettingsOf(bot!, kind) is not { } target) return UnknownSettings(kind);
        // The export is taken under the gate, so it never shows a document halfway through an
        // apply.
        lock (target.Gate)
            return Results.Content(target.Export(), "application/json");
    }

    private static async Task<IResult> PutSettingsAsync(string id, string kind, HttpRequest request, DaemonRuntime runtime, IBots bots)
    {
        if (FindBot(runtime, id, bots, out var bot).Error is { } error) return error;
        if (SettingsOf(bot!, kind) is not { } target) return UnknownSettings(kind);
        // Exactly one of patch and bad is set, so the null-forgiving patch is used only when there
        // is no error.
        var (patch, bad) = await ReadPatchAsync(request);
        return bad ?? MergeSettings(target, patch!);
    }

    /// <summary>The JSON object of the body: 415 for another type, 413 past the limit, 400 for no object.</summary>
    private static async Task<(JsonObject? Patch, IResult? Error)> ReadPatchAsync(HttpRequest request)
    {
        // The content type is checked before the body is read.
        if (!request.HasJsonContentType())
            return (null, Results.Problem("Send the settings as application/json.", statusCode: StatusCodes.Status415UnsupportedMediaType, title: "Not JSON"));
        if (await ReadBodyAsync(request, MaxSettingsDocumentBytes) is not { } body)
            return (null, Results.Problem($"The settings are larger than {MaxSettingsDocumentBytes} bytes.",
                statusCode: StatusCodes.Status413PayloadTooLarge, title: "Too large"));
        try
        {
            // Invalid JSON, an array and a bare value all fall through to the same 400.
            if (JsonNode.Parse(body) is JsonObject patch) return (patch, null);
        }
        catch (JsonException) { }
        return (null, Results.Problem("The settings are to be a JSON object.", statusCode: StatusCodes.Status400BadRequest, title: "Not an object"));
    }

    /// <summary>
    /// The body, or null when it is larger than <paramref name="limit"/>: a declared length is refused
    /// before the body is read, and a chunked body, which declares none, is measured once read.
    /// </summary>
    private static async Task<byte[]?> ReadBodyAsync(HttpRequest request, int limit)
    {
        // ContentLength is null when the request declares no length, and then this comparison is
        // false.
        if (request.ContentLength > limit) return null;
        using var buffer = new MemoryStream();
        await request.Body.CopyToAsync(buffer);
        // A body without a declared length is copied into memory in full before its size is
        // checked against the limit.
        return buffer.Length > limit ? null : buffer.ToArray();
    }

    /// <summary>The given members over the current document; one that does not fit changes nothing.</summary>
    private static IResult MergeSettings(SettingsTarget target, JsonObject patch, Func<string, string>? view = null)
    {
        // The export, merge, apply and save all happen under one lock, so two PUTs on the same
        // target can not mix their changes.
        lock (target.Gate)
        {
            var document = JsonNode.Parse(target.Export())!.AsObject();
            // The patch is merged into a fresh copy of the export. The live settings change only
            // once Apply accepts the result.
            Merge(document, patch);
            try
            {
                target.Apply(document.ToJsonString());
            }
            catch (Exception error) when (error is JsonException or ArgumentException or InvalidOperationException or FormatException)
            {
                return Results.Problem(error.Message, statusCode: StatusCodes.Status400BadRequest, title: "Wrong settings");
            }
            // A false from Save comes after the apply, so the new values are live in memory and
            // the answer is 500.
            if (!target.Save())
                return Results.Problem("The settings are changed but could not be saved (see the log of the daemon).",
                    statusCode: StatusCodes.Status500InternalServerError, title: "Not saved");
            // The view changes only the response body. Apply and Save have already used the plain
            // document.
            return Results.Content(view is null ? target.Export() : view(target.Export()), "application/json");
        }
    }

    /// <summary>
    /// Merging {"A":{"y":3}} over {"A":{"x":1,"y":2}} gives {"A":{"x":1,"y":3}}. A value that is
    /// not an object, including null, replaces the whole member.
    /// </summary>
    private static void Merge(JsonObject document, JsonObject patch)
    {
        // The patch is copied to a list and each value is cloned, because a JsonNode can have only
        // one parent in System.Text.Json.
        foreach (var (name, value) in patch.ToList())
            if (value is JsonObject inner && document[name] is JsonObject current) Merge(current, inner);
            else document[name] = value?.DeepClone();
    }

    private static IResult GetSchedule(string id, DaemonRuntime runtime, IBots bots) =>
        FindBot(runtime, id, bots, out var bot).Error ?? Results.Ok(ScheduleMapper.ToDto(bot!.ReadSchedule()));

    /// <summary>The schedule as it is now, once the change is saved.</summary>
    private static IResult ScheduleSaved(IBot bot) => bot.SaveSchedule()
        ? Results.Ok(ScheduleMapper.ToDto(bot.ReadSchedule()))
        : Results.Problem("The schedule is changed but could not be saved (see the log of the daemon).",
            statusCode: StatusCodes.Status500InternalServerError, title: "Not saved");

    /// <summary>
    /// The name must match a member exactly. Enum.Parse alone would also accept a number such as
    /// "3".
    /// </summary>
    private static EActionType? KindOf(string? kind) =>
        kind is not null && Enum.GetNames<EActionType>().Contains(kind) ? Enum.Parse<EActionType>(kind) : null;

    private static IResult WrongKind(string? kind, string where) => Results.Problem(
        $"'{kind}' can not be {where}. Take a kind from GET /api/action-kinds.",
        statusCode: StatusCodes.Status400BadRequest, title: "Wrong kind");

    private static IResult UnknownAction(string actionId) => Results.Problem(
        $"There is no action {actionId} in the schedule.", statusCode: StatusCodes.Status404NotFound, title: "Unknown action");

    private static IResult PostScheduleAction(string id, AddActionRequest request, DaemonRuntime runtime, IBots bots)
    {
        if (FindBot(runtime, id, bots, out var bot).Error is { } error) return error;
        // Which kinds are offered depends on whether the action goes inside a compound action or
        // at the top level of the schedule.
        if (KindOf(request.Kind) is not { } kind || !ActionCatalog.OfferedTypes(request.ParentId is not null).Contains(kind))
            return WrongKind(request.Kind, request.ParentId is null ? "added to the schedule" : "added to a compound action");
        var schedule = bot!.Schedule;
        lock (schedule)
        {
            var list = schedule.Rows;
            if (request.ParentId is not null)
            {
                if (!Guid.TryParse(request.ParentId, out var parentId) || schedule.Find(parentId) is not { } parent)
                    return UnknownAction(request.ParentId);
                // The parent must be a compound action whose list is the schedule's own rows. A
                // compound action nested deeper, or the main farm, whose list is null, is refused.
                if (parent.Action.Kind != EActionType.Compound || parent.List != schedule.Rows)
                    return Results.Problem("Actions can be added only to a compound action of the schedule.",
                        statusCode: StatusCodes.Status400BadRequest, title: "Not a compound action");
                list = parent.Action.Children;
            }
            // The new action, made with its default settings by the factory, is added at the end
            // of the list.
            list.Add(SActionModelFactory.Create(kind));
            return ScheduleSaved(bot);
        }
    }

    private static IResult PutScheduleAction(string id, string actionId, ScheduleActionRequest request, DaemonRuntime runtime, IBots bots)
    {
        if (FindBot(runtime, id, bots, out var bot).Error is { } error) return error;
        var schedule = bot!.Schedule;
        lock (schedule)
        {
            if (!Guid.TryParse(actionId, out var guid) || schedule.Find(guid) is not { } found)
                return UnknownAction(actionId);
            var (action, list) = found;
            // A null RepeatDone compares as false here, so leaving it out is allowed.
            if (request.RepeatDone < 0)
                return Results.Problem("RepeatDone is 0 or more.", statusCode: StatusCodes.Status400BadRequest, title: "Wrong count");
            // All checks come before any change, so an answer of 400 leaves the action as it was.
            // With 4 actions in the list, places 0 to 3 are valid.
            if (request.Index is { } index && (list is null || index < 0 || index >= list.Count))
                return Results.Problem(list is null ? "The main farm has no place to move to." : $"The place is from 0 to {list.Count - 1}.",
                    statusCode: StatusCodes.Status400BadRequest, title: "Wrong place");
            if (request.Enabled is { } enabled) action.IsTurnedOn = enabled;
            if (request.RepeatDone is { } done) action.RepeatDone = done;
            if (request.Index is { } to)
            {
                // Moving A of [A,B,C] to place 2 removes it, giving [B,C], then inserts it at 2,
                // giving [B,C,A].
                list!.Remove(action);
                list.Insert(to, action);
            }
            return ScheduleSaved(bot);
        }
    }

    private static IResult DeleteScheduleAction(string id, string actionId, DaemonRuntime runtime, IBots bots)
    {
        if (FindBot(runtime, id, bots, out var bot).Error is { } error) return error;
        var schedule = bot!.Schedule;
        lock (schedule)
        {
            if (!Guid.TryParse(actionId, out var guid) || schedule.Find(guid) is not { } found)
                return UnknownAction(actionId);
            var (action, list) = found;
            // Only the main farm has no list. It is changed through PUT /main-farm instead.
            if (list is null)
                return Results.Problem("The main farm can not be taken out; PUT /main-farm replaces it.",
                    statusCode: StatusCodes.Status400BadRequest, title: "The main farm");
            list.Remove(action);
            return ScheduleSaved(bot);
        }
    }

    private static IResult PutMainFarm(string id, ChangeMainFarmRequest request, DaemonRuntime runtime, IBots bots)
    {
        if (FindBot(runtime, id, bots, out var bot).Error is { } error) return error;
        if (KindOf(request.Kind) is not { } kind || !ActionCatalog.MainActionTypes.Contains(kind))
            return WrongKind(request.Kind, "the main farm");
        lock (bot!.Schedule)
        {
            // The old main farm is replaced by a new action from the factory, so none of its
            // settings carry over.
            bot.Schedule.Main = SActionModelFactory.Create(kind);
            return ScheduleSaved(bot);
        }
    }

    /// <summary>The settings of an action of the schedule (or the main farm) or of a thing of the routine.</summary>
    private static SettingsTarget? ActionSettingsOf(IBot bot, string actionId)
    {
        // The schedule, including the main farm, is searched before the routine for the same id.
        if (!Guid.TryParse(actionId, out var guid)) return null;
        if (bot.Schedule.Find(guid) is { } found)
        {
            var (action, list) = found;
            var placement = list is null ? ActionPlacement.Main : ActionPlacement.Child;
            // Schedule actions use the schedule as their gate and are saved with the schedule. The
            // placement tells ActionSettings whether the action is the main farm or a child.
            return new SettingsTarget(bot.Schedule, () => ActionSettings.Export(action, placement),
                json => ActionSettings.Apply(action, json, placement), bot.SaveSchedule);
        }
        // A routine action uses the routine as its gate, is saved with SaveRoutine and always has
        // the Automation placement.
        return bot.Routine.FindAction(guid) is { } routine
            ? new SettingsTarget(bot.Routine, () => ActionSettings.Export(routine, ActionPlacement.Automation),
                json => ActionSettings.Apply(routine, json, ActionPlacement.Automation), bot.SaveRoutine)
            : null;
    }

    private static IResult GetActionSettings(string id, string actionId, DaemonRuntime runtime, IBots bots)
    {
        if (FindBot(runtime, id, bots, out var bot).Error is { } error) return error;
        if (ActionSettingsOf(bot!, actionId) is not { } target) return UnknownAction(actionId);
        // WithPictures changes only what is sent back, not the document that the target exports.
        lock (target.Gate)
            return Results.Content(ActionSettingsMapper.WithPictures(target.Export()), "application/json");
    }

    private static async Task<IResult> PutActionSettingsAsync(string id, string actionId, HttpRequest request, DaemonRuntime runtime, IBots bots)
    {
        if (FindBot(runtime, id, bots, out var bot).Error is { } error) return error;
        if (ActionSettingsOf(bot!, actionId) is not { } target) return UnknownAction(actionId);
        var (patch, bad) = await ReadPatchAsync(request);
        // WithPictures is passed as the view, so a PUT answers in the same form as the GET.
        return bad ?? MergeSettings(target, patch!, ActionSettingsMapper.WithPictures);
    }
}
