/*
 * Serves the daemon's HTTP handlers for grind filters, rune profiles and filters, RTA monster
 * lists, rewards, day stats, the daily routine and activity. Most handlers first resolve the
 * device and bot from the id and return that lookup's ready-made error result when it fails. Input
 * is then checked by the matching mapper's Validate, where a non-null message becomes a 400.
 * Import handlers read the raw body as text and turn a FormatException from parsing into a 400,
 * while export handlers return the mapper's file text unchanged as JSON. Reward, stats and
 * activity reads derive day boundaries from a GameDayRule, and routine commands dispatch on a kind
 * string that is either one of two option-backed checks or an EActionType name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using SwBot.Core.Actions;
using SwBot.Core.Actions.Models;
using SwBot.Core.EventPacks;
using SwBot.Core.FarmControl;
using SwBot.Core.Rewards;
using SwBot.Core.Routine;
using SwBot.Core.Stats;
using SwBot.Daemon.Contracts;
using SwBot.Model;
using RoutineCadence = SwBot.Core.Routine.RoutineCadence;

namespace SwBot.Daemon;

internal static partial class DaemonApi
{
  /// <summary>
  /// Only a list that Validate accepts reaches ToModel. The impact is measured against the bot's
  /// grind rewards from the last ApiRoutes.ImpactDays, and those rewards are materialized with
  /// ToList before the call.
  /// </summary>
  private static IResult PostGrindFiltersImpact(string id, GrindFiltersDto list, DaemonRuntime runtime, IBots bots)
  {
    // FindBot gives both the bot and a ready error result, and the out bot is only used when that
    // error is null.
    var found = FindBot(runtime, id, bots, out var bot);
    if (found.Error is not null)
    {
      return found.Error;
    }

    var message = GrindFilterMapper.Validate(list);
    if (message is not null)
    {
      return Results.Problem(message, statusCode: StatusCodes.Status400BadRequest, title: "Wrong list of filters");
    }

    return Results.Ok(GrindFilterMapper.Impact(GrindFilterMapper.ToModel(list),
                                               RewardMapper.GrindsOf(bot.Rewards, ApiRoutes.ImpactDays).ToList()));
  }

  private static async Task<IResult> PostGrindFiltersImportAsync(HttpRequest request)
  {
    // The size limit is checked against the declared Content-Length before anything is read, so an
    // oversized upload is refused with 413 without buffering its body.
    if (request.ContentLength > MaxSettingsDocumentBytes)
    {
      return Results.Problem($"The file is larger than {MaxSettingsDocumentBytes} bytes.",
                             statusCode: StatusCodes.Status413PayloadTooLarge,
                             title: "Too large");
    }

    string json;
    using (var reader = new StreamReader(request.Body))
    {
      json = await reader.ReadToEndAsync();
    }
    try
    {
      // The parsed filters are returned to the caller and are not stored on any bot. Only
      // FormatException is mapped to 400, so any other exception from parsing propagates.
      return Results.Ok(GrindFilterMapper.ParseFile(json));
    }
    catch (FormatException error)
    {
      return Results.Problem(error.Message, statusCode: StatusCodes.Status400BadRequest, title: "Not a file of filters");
    }
  }

  /// <summary>
  /// No bot is needed, because the posted list is validated and turned straight into file text.
  /// </summary>
  private static IResult PostGrindFiltersExport(GrindFiltersDto list)
  {
    var message = GrindFilterMapper.Validate(list);
    if (message is not null)
    {
      return Results.Problem(message, statusCode: StatusCodes.Status400BadRequest, title: "Wrong list of filters");
    }
    // Results.Content writes the string as the body verbatim, so ToFile's JSON is not serialized a
    // second time as a JSON string literal.
    return Results.Content(GrindFilterMapper.ToFile(list), "application/json");
  }

  private static IResult GetRuneProfiles(string id, DaemonRuntime runtime, IBots bots)
  {
    var found = FindBot(runtime, id, bots, out var bot);
    if (found.Error is not null)
    {
      return found.Error;
    }
    return Results.Ok(RuneProfileMapper.ToDto(bot.RuneProfiles.Settings));
  }

  private static IResult PutRuneProfiles(string id, RuneProfilesDto list, DaemonRuntime runtime, IBots bots)
  {
    var found = FindBot(runtime, id, bots, out var bot);
    if (found.Error is not null)
    {
      return found.Error;
    }

    var message = RuneProfileMapper.Validate(list);
    if (message is not null)
    {
      return Results.Problem(message, statusCode: StatusCodes.Status400BadRequest, title: "Wrong profiles");
    }

    // The old settings are kept so that a failed save can put them back, and the in-memory
    // profiles then stay as they were before the request.
    var previous = bot.RuneProfiles.Settings;
    bot.RuneProfiles.Settings = RuneProfileMapper.ToModel(list);
    try
    {
      // The new settings are assigned before Save because Save works from
      // bot.RuneProfiles.Settings. On an IOException or UnauthorizedAccessException the previous
      // settings are restored and a 500 is returned, while other exception types are not caught
      // here.
      bot.RuneProfiles.Save();
    }
    catch (Exception error) when (error is IOException or UnauthorizedAccessException)
    {
      bot.RuneProfiles.Settings = previous;
      return Results.Problem("The profiles could not be saved to disk: " + error.Message,
                             statusCode: StatusCodes.Status500InternalServerError, title: "Not saved");
    }
    // The response is mapped back from the stored model rather than echoed from the request, so
    // the client sees the settings as they were kept.
    return Results.Ok(RuneProfileMapper.ToDto(bot.RuneProfiles.Settings));
  }
  private static IResult GetRtaMonsters(string id, string mode, DaemonRuntime runtime, IBots bots)
  {
    var found = FindBot(runtime, id, bots, out var bot);
    if (found.Error is not null)
    {
      return found.Error;
    }

    // ParseMode returns null for an unknown mode string, and that case is answered with 404 rather
    // than 400.
    var parsed = RtaMonstersMapper.ParseMode(mode);
    if (parsed is null)
    {
      return Results.Problem($"There is no mode \"{mode}\" of RTA.",
                             statusCode: StatusCodes.Status404NotFound, title: "Unknown mode");
    }

    // The same parsed mode drives both the read and the DTO, so the response is labelled with the
    // mode that was actually read.
    return Results.Ok(RtaMonstersMapper.ToDto(parsed.Value, bot.RtaMonsters.Read(parsed.Value)));
  }

  private static IResult PutRtaMonsters(string id, string mode, RtaMonstersPriorityRequest request,
                                        DaemonRuntime runtime, IBots bots)
  {
    var found = FindBot(runtime, id, bots, out var bot);
    if (found.Error is not null)
    {
      return found.Error;
    }

    var parsed = RtaMonstersMapper.ParseMode(mode);
    if (parsed is null)
    {
      return Results.Problem($"There is no mode \"{mode}\" of RTA.",
                             statusCode: StatusCodes.Status404NotFound, title: "Unknown mode");
    }

    // A missing Ids list is treated as an empty list, and SetPriority decides whether an empty
    // list is acceptable.
    var ids = request.Ids ?? new List<string>();
    // A false return from SetPriority becomes a 400. On success the list is read back from the
    // store, so the response shows what was saved and not the raw request.
    if (!bot.RtaMonsters.SetPriority(parsed.Value, ids))
    {
      return Results.Problem(
        "The monsters can not be set: an id is not in the list (it was changed by the last run), " +
        "a monster is there twice, or there are more than 10.",
        statusCode: StatusCodes.Status400BadRequest, title: "Wrong list of monsters");
    }
    return Results.Ok(RtaMonstersMapper.ToDto(parsed.Value, bot.RtaMonsters.Read(parsed.Value)));
  }

  private static IResult PutRtaMonsterLeaders(string id, string mode, RtaMonstersLeadersRequest request,
                                              DaemonRuntime runtime, IBots bots)
  {
    var found = FindBot(runtime, id, bots, out var bot);
    if (found.Error is not null)
    {
      return found.Error;
    }

    var parsed = RtaMonstersMapper.ParseMode(mode);
    if (parsed is null)
    {
      return Results.Problem($"There is no mode \"{mode}\" of RTA.",
                             statusCode: StatusCodes.Status404NotFound, title: "Unknown mode");
    }

    // As with priorities, null Ids becomes an empty list before it is handed to SetLeaders.
    var ids = request.Ids ?? new List<string>();
    if (!bot.RtaMonsters.SetLeaders(parsed.Value, ids))
    {
      return Results.Problem(
        "The leaders can not be set: an id is not among the monsters picked first (the list was changed " +
        "meanwhile), a monster is there twice, or there are more than 5.",
        statusCode: StatusCodes.Status400BadRequest, title: "Wrong list of leaders");
    }
    // The state is read back after SetLeaders, so the reply reflects the stored leaders together
    // with the rest of the mode's data.
    return Results.Ok(RtaMonstersMapper.ToDto(parsed.Value, bot.RtaMonsters.Read(parsed.Value)));
  }

  /// <summary>
  /// The check needs no bot: the whole request, profiles and runes together, is validated before
  /// Check is run on it.
  /// </summary>
  private static IResult PostRuneProfilesCheck(RuneProfilesCheckRequest request)
  {
    var message = RuneProfileMapper.Validate(request);
    if (message is not null)
    {
      return Results.Problem(message, statusCode: StatusCodes.Status400BadRequest, title: "Wrong profiles or runes");
    }
    return Results.Ok(RuneProfileMapper.Check(request.Profiles, request.Runes));
  }

  /// <summary>
  /// A single rune is broken down against the posted profiles, with request.Profile passed
  /// alongside it, and only after Validate has accepted the whole request.
  /// </summary>
  private static IResult PostRuneProfilesBreakdown(RuneBreakdownRequest request)
  {
    var message = RuneProfileMapper.Validate(request);
    if (message is not null)
    {
      return Results.Problem(message, statusCode: StatusCodes.Status400BadRequest,
                             title: "Wrong profiles or rune");
    }
    return Results.Ok(RuneProfileMapper.Breakdown(request.Profiles, request.Rune, request.Profile));
  }

  private static async Task<IResult> PostRuneProfilesImportAsync(HttpRequest request)
  {
    // This is the same size gate as the grind filter import, so an oversized body is refused
    // before it is read.
    if (request.ContentLength > MaxSettingsDocumentBytes)
    {
      return Results.Problem($"The file is larger than {MaxSettingsDocumentBytes} bytes.",
                             statusCode: StatusCodes.Status413PayloadTooLarge,
                             title: "Too large");
    }

    string json;
    using (var reader = new StreamReader(request.Body))
    {
      json = await reader.ReadToEndAsync();
    }
    try
    {
      // Parsing only returns the profiles to the client, and PutRuneProfiles is the step that
      // stores them for a bot.
      return Results.Ok(RuneProfileMapper.ParseFile(json));
    }
    catch (FormatException error)
    {
      return Results.Problem(error.Message, statusCode: StatusCodes.Status400BadRequest, title: "Not a file of profiles");
    }
  }

  private static IResult PostRuneProfilesExport(RuneProfilesDto list)
  {
    var message = RuneProfileMapper.Validate(list);
    if (message is not null)
    {
      return Results.Problem(message, statusCode: StatusCodes.Status400BadRequest, title: "Wrong profiles");
    }
    return Results.Content(RuneProfileMapper.ToFile(list), "application/json");
  }
  private static IResult GetRuneFilterDefaults()
  {
    try
    {
      // Defaults can fail on file access or on format, and because no client input is involved
      // those three exception kinds become a 500 rather than a 400.
      return Results.Ok(RuneFilterMapper.Defaults());
    }
    catch (Exception error) when (error is IOException or UnauthorizedAccessException or FormatException)
    {
      return Results.Problem(error.Message, statusCode: StatusCodes.Status500InternalServerError,
                             title: "No default filters");
    }
  }

  private static async Task<IResult> PostRuneFiltersImportAsync(HttpRequest request)
  {
    // This is the same size gate and read path as the other two imports.
    if (request.ContentLength > MaxSettingsDocumentBytes)
    {
      return Results.Problem($"The file is larger than {MaxSettingsDocumentBytes} bytes.",
                             statusCode: StatusCodes.Status413PayloadTooLarge,
                             title: "Too large");
    }

    string json;
    using (var reader = new StreamReader(request.Body))
    {
      json = await reader.ReadToEndAsync();
    }
    try
    {
      return Results.Ok(RuneFilterMapper.ParseFile(json));
    }
    catch (FormatException error)
    {
      return Results.Problem(error.Message, statusCode: StatusCodes.Status400BadRequest, title: "Not a file of filters");
    }
  }

  private static IResult PostRuneFiltersExport(RuneFiltersDto list)
  {
    // The filters are validated before they are written out, so an export never carries a list
    // that Validate rejects.
    var message = RuneFilterMapper.Validate(list);
    if (message is not null)
    {
      return Results.Problem(message, statusCode: StatusCodes.Status400BadRequest, title: "Wrong list of filters");
    }
    return Results.Content(RuneFilterMapper.ToFile(list), "application/json");
  }

  private static IResult GetRewards(string id, DaemonRuntime runtime, IBots bots, long afterSeq = 0, long beforeSeq = 0, int days = ApiRoutes.RewardsMaxDays)
  {
    // Find is used instead of FindBot, so a device with no open bot still gets a page, built from
    // null rewards and empty default profiles.
    var found = Find(runtime, id);
    if (found.Error is not null)
    {
      return found.Error;
    }
    var bot = bots.TryGet(found.Device);
    var profiles = bot?.RuneProfiles.Settings ?? new CRuneProfileSettings();
    // A positive beforeSeq selects an older page bounded by days. For example, beforeSeq=120 asks
    // for rewards before sequence 120, while beforeSeq=0 falls back to the newer-than-afterSeq
    // page, which starts from the beginning when afterSeq=0.
    return Results.Ok(beforeSeq > 0
      ? RewardMapper.ToOlderPage(bot?.Rewards, beforeSeq, days, profiles)
      : RewardMapper.ToPage(bot?.Rewards, afterSeq, profiles));
  }

  private static IResult GetDayStats(string id, DaemonRuntime runtime, IBots bots, CEventPackStore packs)
  {
    var found = Find(runtime, id);
    if (found.Error is not null)
    {
      return found.Error;
    }
    var bot = bots.TryGet(found.Device);
    // With no bot there are no bot settings, so local time defines the game day and the reward
    // list is empty.
    var rule = bot is null ? GameDayRule.LocalTime() : GameDayRule.From(bot.MainSettings);
    var rewards = bot?.Rewards.Items ?? Array.Empty<CRewardModel>();
    // The expected event rewards are passed as a function, so the calculator asks for the
    // expectation of each day it builds.
    var stats = DayStatsCalculator.Last(rewards, ApiRoutes.DayStatsCount, rule, TimeProvider.System, ExpectedEventRewards(bot, packs),
                                        GameDayRule.Events);
    // Each day carries its UTC window: the start of the day and the start of the next day, which
    // is taken as the end, so consecutive days share a boundary and leave no gap.
    return Results.Ok(stats.Select(day => new DayStatsDto(day.Date,
      day.WorldBoss, day.GuildRival, day.DimensionHole, day.GwShopChecks, day.MagicShopChecks,
      day.EventRewardsCollected, day.EventRewardsExpected,
      rule.StartOf(day.Date).UtcDateTime,
      rule.StartOf(day.Date.AddDays(1)).UtcDateTime)).ToList());
  }

  private static IResult GetRoutine(string id, DaemonRuntime runtime, IBots bots)
  {
    var found = Find(runtime, id);
    if (found.Error is not null)
    {
      return found.Error;
    }
    var bot = bots.TryGet(found.Device);
    if (bot is null)
    {
      // A missing bot is a 409 conflict, and the message separates a connected device whose bot is
      // not open yet from a disconnected device, which carries its error text.
      return Conflict(found.Device.IsConnected
        ? "The bot is not opened on this device yet."
        : "The device is not connected: " + found.Device.Error);
    }
    return Results.Ok(RoutineOf(bot));
  }

  /// <summary>Turns one routine thing on or off.</summary>
  private static IResult PutRoutineItem(string id, string kind, RoutineItemRequest request, DaemonRuntime runtime, IBots bots)
  {
    var found = Find(runtime, id);
    if (found.Error is not null)
    {
      return found.Error;
    }
    if (bots.TryGet(found.Device) is not { } bot)
    {
      return Conflict(found.Device.IsConnected
        ? "The bot is not opened on this device yet."
        : "The device is not connected: " + found.Device.Error);
    }
    bool saved;
    // Two kinds are backed by option objects, each with its own save method that reports success.
    // Any other kind has to be an exact, case-sensitive EActionType name, and a false return from
    // SetRoutineEnabled also falls through to the 404.
    if (kind == RoutineMapper.MagicShop)
    {
      bot.MagicShopOptions.IsTurnOn = request.Enabled;
      saved = bot.SaveMagicShopOptions();
    }
    else if (kind == RoutineMapper.Arena)
    {
      bot.ArenaOptions.IsTurnOn = request.Enabled;
      saved = bot.SaveArenaOptions();
    }
    else if (Enum.GetNames<EActionType>().Contains(kind) && bot.SetRoutineEnabled(Enum.Parse<EActionType>(kind), request.Enabled))
    {
      saved = true;
    }
    else
    {
      return Results.Problem($"There is no thing '{kind}' in the daily routine. Take the kind from the routine.",
                             statusCode: StatusCodes.Status404NotFound, title: "Unknown thing of the routine");
    }
    // When saving fails the in-memory change is kept, so the 500 says the routine changed but was
    // not persisted.
    if (!saved)
    {
      return Results.Problem("The routine is changed but could not be saved to disk (see the log of the daemon).",
                             statusCode: StatusCodes.Status500InternalServerError, title: "Not saved");
    }
    return Results.Ok(RoutineOf(bot));
  }

  /// <summary>Reset, mark done / not done, or make due again.</summary>
  private static IResult RoutineCommand(string id, string kind, RoutineCommandKind command,
                                        DaemonRuntime runtime, IBots bots)
  {
    var found = Find(runtime, id);
    if (found.Error is not null)
    {
      return found.Error;
    }
    if (bots.TryGet(found.Device) is not { } bot)
    {
      return Conflict(found.Device.IsConnected
        ? "The bot is not opened on this device yet."
        : "The device is not connected: " + found.Device.Error);
    }

    // Done and Undone are the day-based commands, while Reset and Due act on timers or due state.
    var daily = command is RoutineCommandKind.Done or RoutineCommandKind.Undone;
    RoutineDuty? duty;
    if (kind == RoutineMapper.MagicShop || kind == RoutineMapper.Arena)
    {
      // These two kinds only have timers, so Done and Undone are refused. Reset restarts the
      // timer, and any other command, which here is Due, expires it.
      if (daily)
      {
        return NotDaily(kind);
      }
      var check = kind == RoutineMapper.MagicShop ? BotCheck.MagicShop : BotCheck.Arena;
      if (command == RoutineCommandKind.Reset)
      {
        bot.ResetTimer(check);
      }
      else
      {
        bot.ExpireTimer(check);
      }
      return Results.Ok(RoutineOf(bot));
    }
    // An unknown or non-enum kind gives a null duty, which makes the lookup failure and a missing
    // catalog entry the same 404.
    duty = Enum.GetNames<EActionType>().Contains(kind) ? RoutineCatalog.Find(Enum.Parse<EActionType>(kind)) : null;
    if (duty is null)
    {
      return Results.Problem($"There is no thing '{kind}' in the daily routine. Take the kind from the routine.",
                             statusCode: StatusCodes.Status404NotFound, title: "Unknown thing of the routine");
    }
    // Reset needs an Interval cadence, and Done or Undone need a Daily cadence, while Due passes
    // for any cadence. For example, Reset on a Daily duty is answered with "No timer", and Done on
    // an Interval duty with NotDaily.
    if (command == RoutineCommandKind.Reset && duty.Cadence != RoutineCadence.Interval)
    {
      return Results.Problem($"'{kind}' is done a number of times a day, it has no timer to start over.",
                             statusCode: StatusCodes.Status400BadRequest, title: "No timer");
    }
    if (daily && duty.Cadence != RoutineCadence.Daily)
    {
      return NotDaily(kind);
    }
    switch (command)
    {
      case RoutineCommandKind.Reset: bot.RestartRoutine(duty.Kind); break;
      case RoutineCommandKind.Due: bot.MakeRoutineDue(duty.Kind); break;
      // The default branch covers only Done and Undone, and the bool is true for Done and false
      // for Undone.
      default: bot.MarkRoutineDone(duty.Kind, command == RoutineCommandKind.Done); break;
    }
    return Results.Ok(RoutineOf(bot));
  }

  /// <summary>
  /// Both routine paths share this problem so that the wording and the 400 status stay the same.
  /// </summary>
  private static IResult NotDaily(string kind)
    => Results.Problem($"'{kind}' is on a timer, it has no day to mark done or not done.",
                       statusCode: StatusCodes.Status400BadRequest, title: "Not a daily thing");

  /// <summary>
  /// The routine view combines the routine, the current status and all rewards, using the bot's own
  /// game-day rule and the current UTC time.
  /// </summary>
  private static RoutineDto RoutineOf(IBot bot)
    => RoutineMapper.ToDto(bot.ReadRoutine(), bot.ReadStatus(), bot.Rewards.Items,
                           GameDayRule.From(bot.MainSettings), DateTime.UtcNow);

  private static IResult GetActivity(string id, DaemonRuntime runtime, IBots bots, int days = 0)
  {
    var found = Find(runtime, id);
    if (found.Error is not null)
    {
      return found.Error;
    }
    // Unlike the routine handlers, a missing bot gives an empty list here and not a conflict.
    if (bots.TryGet(found.Device) is not { } bot)
    {
      return Results.Ok(Array.Empty<ActivityDayDto>());
    }

    // A negative days value is clamped, so Math.Max(0, -5) gives 0. Activity days are cut by local
    // time, not by the bot's game-day setting.
    var activityDays = ActivityCalculator.Days(bot.Rewards.Times(Math.Max(0, days)), GameDayRule.LocalTime());
    return Results.Ok(activityDays.Select(day => new ActivityDayDto(day.Date, day.Runs, day.WorkedMinutes)).ToList());
  }

  /// <summary>One day's rewards. Wrong date → 400.</summary>
  private static IResult GetActivityDay(string id, string date, DaemonRuntime runtime, IBots bots)
  {
    var found = Find(runtime, id);
    if (found.Error is not null)
    {
      return found.Error;
    }
    // The parse is exact and culture-invariant, so a date with single-digit month or day parts, or
    // with a time part, is rejected with 400.
    if (!DateOnly.TryParseExact(date, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture,
                                System.Globalization.DateTimeStyles.None, out var day))
    {
      return Results.Problem("The date is to be yyyy-MM-dd.", statusCode: StatusCodes.Status400BadRequest,
                             title: "Wrong date");
    }
    var rule = GameDayRule.LocalTime();
    // The window of the day runs from its local start to the start of the next day, and it is
    // converted to UTC both for the query and for the response.
    var start = rule.StartOf(day);
    var end = rule.StartOf(day.AddDays(1));
    var bot = bots.TryGet(found.Device);
    // Without a bot the reply still carries the day's window, with an empty reward list and
    // default profiles.
    var profiles = bot?.RuneProfiles.Settings ?? new CRuneProfileSettings();
    IReadOnlyList<RewardDto> rewards = bot is null
      ? Array.Empty<RewardDto>()
      : bot.Rewards.Between(start.UtcDateTime, end.UtcDateTime)
           .Select(reward => RewardMapper.ToDto(reward, profiles)).ToList();
    return Results.Ok(new ActivityDayDetailsDto(day, start.ToUniversalTime(), end.ToUniversalTime(), rewards));
  }

  /// <summary>The event rewards expected on a day from the bot's enabled event packs.</summary>
  private static Func<DateOnly, int> ExpectedEventRewards(IBot? bot, CEventPackStore packs)
  {
    // A missing bot means no event packs are enabled, so every day's expectation comes from an
    // empty id list.
    var enabled = bot?.EnabledEventPackIds ?? Array.Empty<string>();
    // The day becomes midnight as a DateTime, and the closure holds the enabled ids and the store
    // until the calculator calls it.
    return day => packs.RewardsOn(enabled, day.ToDateTime(TimeOnly.MinValue));
  }

  /// <summary>The screenshot of a reward, by index.</summary>
  private static IResult GetRewardScreen(string id, long seq, DaemonRuntime runtime, IBots bots, HttpResponse response, int index = 0)
  {
    var found = Find(runtime, id);
    if (found.Error is not null)
    {
      return found.Error;
    }
    // The path is null when there is no bot, no reward with this seq, or no screenshot at this
    // index, and all three cases give the same 404.
    var path = RewardMapper.Find(bots.TryGet(found.Device)?.Rewards, seq) is { } reward ? RewardMapper.ScreenPath(reward, index) : null;
    if (path is null)
    {
      return Results.Problem("There is no screenshot of this reward.", statusCode: StatusCodes.Status404NotFound,
                             title: "No screenshot");
    }
    byte[] image;
    try
    {
      // The whole image is read into memory. FileNotFoundException derives from IOException, so a
      // file that disappears after the path lookup also gets the 503.
      image = File.ReadAllBytes(path);
    }
    catch (IOException)
    {
      return Results.Problem("The screenshot is being replaced, try again.", statusCode: StatusCodes.Status503ServiceUnavailable,
                             title: "Busy");
    }
    // The bytes of a given seq and index are served with a private cache of one day.
    response.Headers.CacheControl = "private, max-age=86400";
    // Only a .jpg extension, matched case-insensitively, is served as JPEG, and every other path
    // is served as PNG.
    return Results.Bytes(image, string.Equals(Path.GetExtension(path), ".jpg", StringComparison.OrdinalIgnoreCase) ? "image/jpeg" : "image/png");
  }
}
