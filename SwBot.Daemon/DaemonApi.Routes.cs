/*
 * Registers every HTTP endpoint of the daemon on one route builder and returns that same builder.
 * The routes cover the daemon's own lifetime and update, the devices and their farms, profiles,
 * filters, schedules and developer tools. Most routes pass the request to a handler method of this
 * partial class as a method group, so ASP.NET Core binds route values, query, body and services
 * from that method's own parameters. Some small routes are lambdas that read a service and map it
 * to a DTO on the spot. Every route also gets an endpoint name, a summary, a tag and the response
 * types it documents for OpenAPI, and three more groups are added partway through by their own map
 * methods.
 */
using GarneRia.Engine.Device;
using SwBot.Core.Resources;
using SwBot.Daemon.Contracts;
using SwBot.Daemon.Updating;

namespace SwBot.Daemon;

internal static partial class DaemonApi
{
	/// <summary>All that the daemon serves: its own lifetime, the devices, and their farms. </summary>
	public static IEndpointRouteBuilder MapDaemonApi(this IEndpointRouteBuilder app)
	{
		// Every parameter here is a service taken from dependency injection, so nothing is read
		// from the request. The DTO is rebuilt on each call from the runtime, the updater's
		// current status and whether developer mode is on. This is the route through which
		// updater.Current reaches a client, so it is where a client sees the result of a check or
		// a download it started.
		app.MapGet("/api/daemon", (DaemonRuntime runtime, AppUpdater updater, DeveloperMode developer) =>
				runtime.ToDto(updater.Current, developer.IsOn))
			.WithName("GetDaemon")
			.WithSummary("How far the start of the daemon got, and where its update is")
			.WithTags(DaemonTag)
			.Produces<DaemonDto>();

		// The update routes read updater.Current or IsReady once, when the request arrives. A
		// later change of state is only seen by the next request.
		app.MapPost("/api/daemon/update/check", (AppUpdater updater) =>
			{
				// Unsupported is the only state refused here. Every other state, including one
				// where a check is already under way, calls CheckAsync again.
				if (updater.Current.State == UpdateState.Unsupported)
					return Conflict("This bot is not installed by the installer, so it does not update itself.");

				// A check looks at the network for a while, it is not the answer to the request.
				updater.CheckAsync();
				// The 202 carries no body and no location. To follow the check, a client asks GET
				// /api/daemon again, because the DaemonDto there is built from updater.Current.
				return Results.Accepted();
			})
			.WithName("CheckDaemonUpdate")
			.WithSummary("Looks for a newer version and downloads it in the background")
			.WithTags(DaemonTag)
			.Produces(StatusCodes.Status202Accepted)
			.ProducesProblem(StatusCodes.Status409Conflict);

		// lang is an optional query value that is passed to the notes source as it is, including
		// null. The CancellationToken is the request's abort token, so both awaits can end early
		// when the client goes away.
		app.MapGet("/api/daemon/update/notes", async (AppUpdater updater, ReleaseNotesSource source,
				CancellationToken cancellationToken, string? lang = null) =>
			{
				// An empty list skips the notes source entirely. For example, when versions.Count
				// is 0, notes stays null without any call to source.GetAsync, and the answer is
				// the 404 below.
				var versions = await updater.VersionsToUpdateAsync(cancellationToken);
				var notes = versions.Count == 0
					? null
					: await source.GetAsync(versions, lang, cancellationToken);
				// Two cases give the same 404: there are no versions to update to, or the source
				// found no notes for them. A client cannot tell these apart from the response.
				// Results.Problem writes a problem-details body with the given title and status.
				return notes is null
					? Results.Problem("There are no release notes of the version that is being updated to.",
						statusCode: StatusCodes.Status404NotFound, title: "No release notes")
					: Results.Ok(notes);
			})
			.WithName("GetUpdateNotes")
			.WithSummary("The notes of the versions the update brings (the one that is downloaded or being downloaded and the ones skipped on the way to it), read from their pages on the site of the bot")
			.WithTags(DaemonTag)
			.Produces<ReleaseNotesDto>()
			.ProducesProblem(StatusCodes.Status404NotFound);

		// The handler mixes services (the updater and the host lifetime) with the HttpResponse of
		// the current request, which minimal APIs hand in directly without registration.
		app.MapPost("/api/daemon/update/apply", (AppUpdater updater, IHostApplicationLifetime lifetime,
				HttpResponse response) =>
			{
				// IsReady guards everything below it. Without a downloaded version nothing is
				// registered on ApplicationStopped, no stop is scheduled, and the bot keeps
				// running while the client gets a 409.
				if (!updater.IsReady)
					return Conflict("There is no downloaded version to put in place.");

				// Whatever stops the bot, the new version is put in place while it does, and started again.
				lifetime.ApplicationStopped.Register(updater.ApplyOnExit);

				// Only once this answer is with the client: stopping at once, while the body is still being written to its client, makes it be dropped in the middle.
				response.OnCompleted(() =>
				{
					// StopApplication only asks the host to begin a graceful shutdown and then
					// returns. The host raises ApplicationStopping, stops its hosted services, and
					// only then raises ApplicationStopped, which runs the ApplyOnExit callback
					// registered above.
					lifetime.StopApplication();
					// OnCompleted takes a callback that returns a Task. StopApplication is
					// synchronous, so an already completed task is handed back.
					return Task.CompletedTask;
				});
				// The stop and the replacement both happen after this 202 has been sent. The
				// client gets its answer first and then sees the daemon go away.
				return Results.Accepted();
			})
			.WithName("ApplyDaemonUpdate")
			.WithSummary("Stops the bot, puts the downloaded version in place and starts the bot again")
			.WithTags(DaemonTag)
			.Produces(StatusCodes.Status202Accepted)
			.ProducesProblem(StatusCodes.Status409Conflict);

		// This uses the same deferred stop as the apply route, but it has no precondition and
		// registers nothing on ApplicationStopped.
		app.MapPost("/api/daemon/shutdown", (IHostApplicationLifetime lifetime, HttpResponse response) =>
			{
				// Only once this answer is with the client. Stopping at once while it is still writing the body to its client makes it kill the transport instead, and the client is left a close of the connection where an answer was due.
				response.OnCompleted(() =>
				{
					lifetime.StopApplication();
					return Task.CompletedTask;
				});
				// A 202 rather than a 200 or 204 tells the client that the stop is still to come
				// when it reads the status.
				return Results.Accepted();
			})
			.WithName("ShutdownDaemon")
			.WithSummary("Stops the farms and ends the daemon")
			.WithTags(DaemonTag)
			.Produces(StatusCodes.Status202Accepted);

		// ToDto here is this class's own three-argument overload, not one of the mapper classes
		// used elsewhere. It combines the stored daemon settings, the configuration and the
		// Defender exclusion service into one DaemonSettingsDto.
		app.MapGet("/api/daemon/settings", (DaemonSettings settings, IConfiguration configuration,
				IDefenderExclusion defender) =>
				ToDto(settings, configuration, defender))
			.WithName("GetDaemonSettings")
			.WithSummary("The settings of the daemon itself")
			.WithTags(DaemonTag)
			.Produces<DaemonSettingsDto>();

		// This request does no sampling itself. ResourceMapper turns whatever monitor.State holds
		// at that moment into the DTO, so the request costs only the mapping.
		app.MapGet("/api/daemon/resources", (ResourceMonitor monitor) => ResourceMapper.ToDto(monitor.State))
			.WithName("GetDaemonResources")
			.WithSummary("The memory of the PC: the commit against its limit, the last two days of it, and who holds it; only reads what the daemon sampled")
			.WithTags(DaemonTag)
			.Produces<ResourcesDto>();

		// Handlers given as method groups, like PutDaemonSettings, have their parameters bound by
		// the minimal API rules from their own signatures. The Produces and ProducesProblem calls
		// that follow only document the endpoint for OpenAPI; they do not make the handler return
		// those codes.
		app.MapPut("/api/daemon/settings", PutDaemonSettings)
			.WithName("PutDaemonSettings")
			.WithSummary("Changes the settings of the daemon that are given; they are applied at once, with no restart")
			.WithTags(DaemonTag)
			.Produces<DaemonSettingsDto>(StatusCodes.Status200OK)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status500InternalServerError);

		// Success is documented as a 204 with no body, unlike the settings routes around it that
		// answer with a DTO.
		app.MapPost("/api/daemon/defender-exclusion", AddDefenderExclusionAsync)
			.WithName("AddDefenderExclusion")
			.WithSummary("Adds the data folder of the bot to the exclusions of Windows Defender; Windows asks for administrator rights on the bot PC")
			.WithTags(DaemonTag)
			.Produces(StatusCodes.Status204NoContent)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status500InternalServerError);

		// InstanceMapper.List builds the list of InstanceDto from three sources read at request
		// time: the runtime, the bots and the profiles.
		app.MapGet("/api/instances", (DaemonRuntime runtime, IBots bots, IProfiles profiles) => InstanceMapper.List(runtime, bots, profiles))
			.WithName("GetInstances")
			.WithSummary("The devices the bot knows about, with the state of the farm on each")
			.WithTags(InstancesTag)
			.Produces<IReadOnlyList<InstanceDto>>();

		// {id} is a route segment bound by name to an id parameter. The same template identifies
		// the device in every /api/instances route below.
		app.MapPost("/api/instances/{id}/start", StartAsync)
			.WithName("StartFarm")
			.WithSummary("Starts the farm on a device; a farm that already runs is left as it is")
			.WithTags(InstancesTag)
			.Produces<InstanceDto>()
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// Unlike start, stop documents no 409, which matches the summary's rule that a farm with
		// nothing to stop is not an error.
		app.MapPost("/api/instances/{id}/stop", StopAsync)
			.WithName("StopFarm")
			.WithSummary("Stops the farm on a device; nothing to stop is not an error")
			.WithTags(InstancesTag)
			.Produces<InstanceDto>()
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// Reconnect is documented with the same three outcomes as stop: the device, a 404, or a
		// 503.
		app.MapPost("/api/instances/{id}/reconnect", ReconnectAsync)
			.WithName("ReconnectDevice")
			.WithSummary("Tries again to open a device that could not be opened (the session, e.g. after the emulator was fixed) or whose bot could not be made")
			.WithTags(InstancesTag)
			.Produces<InstanceDto>()
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// The profile routes are not under /api/instances but carry the Instances tag, so OpenAPI
		// groups them with the device routes.
		app.MapGet("/api/profiles", GetProfiles)
			.WithName("GetProfiles")
			.WithSummary("The profiles of settings the devices can work under")
			.WithTags(InstancesTag)
			.Produces<ProfilesDto>();

		// Create, rename and delete all answer with the whole ProfilesDto. A client can replace
		// its list from the response without a second GET.
		app.MapPost("/api/profiles", PostProfile)
			.WithName("CreateProfile")
			.WithSummary("Makes a profile, empty or a copy of another; answers with the list of profiles")
			.WithTags(InstancesTag)
			.Produces<ProfilesDto>()
			.ProducesProblem(StatusCodes.Status400BadRequest)
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status500InternalServerError);

		app.MapPut("/api/profiles/{id}", PutProfileName)
			.WithName("RenameProfile")
			.WithSummary("Gives a profile another name; the profile and the devices that work under it stay the same")
			.WithTags(InstancesTag)
			.Produces<ProfilesDto>()
			.ProducesProblem(StatusCodes.Status400BadRequest)
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict);

		// Delete documents a 409, which the summary ties to a device with an opened bot working
		// under the profile.
		app.MapDelete("/api/profiles/{id}", DeleteProfile)
			.WithName("DeleteProfile")
			.WithSummary("Deletes a profile with its settings; refused for one that a device with an opened bot works under (a device with no bot is left without a profile)")
			.WithTags(InstancesTag)
			.Produces<ProfilesDto>()
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict);

		// The device is in the path and the target profile and takeOver come from the request,
		// which the handler binds. The 409 covers a profile already used by another device.
		app.MapPut("/api/instances/{id}/profile", PutProfileAsync)
			.WithName("SwitchProfile")
			.WithSummary("The device works under another profile; a farm that goes on it is stopped first. A profile that another device uses is refused, unless the bot there is not opened and takeOver is set")
			.WithTags(InstancesTag)
			.Produces<InstanceDto>()
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// fromUsn, named in the summary, is read by the handler. A client passes back a USN it
		// already holds to get only the steps that are new or changed after it.
		app.MapGet("/api/instances/{id}/logs", GetLogs)
			.WithName("GetLogs")
			.WithSummary("The steps of the log that are new or changed after fromUsn")
			.WithTags(InstancesTag)
			.Produces<LogPageDto>()
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// GET, POST and PUT share the /screenshot template. Endpoint routing chooses the endpoint
		// by HTTP method, so each verb reaches its own handler.
		app.MapGet("/api/instances/{id}/screenshot", GetScreenshot)
			.WithName("GetScreenshot")
			.WithSummary("The last screenshot the bot took of the device (not a fresh one: that would disturb the farm)")
			.WithTags(InstancesTag)
			.Produces(StatusCodes.Status200OK, contentType: "image/png")
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		app.MapGet("/api/instances/{id}/screenshot-speed", GetScreenshotSpeed)
			.WithName("GetScreenshotSpeed")
			.WithSummary("How long the last screenshots of the device took, the oldest first (last= asks for the newest few); only reads what the bot measured")
			.WithTags(InstancesTag)
			.Produces<ScreenshotSpeedDto>()
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// The POST documents a 409 where the GET does not. Taking a picture talks to the device,
		// while the GET only returns the picture already stored.
		app.MapPost("/api/instances/{id}/screenshot", TakeScreenshotAsync)
			.WithName("TakeScreenshot")
			.WithSummary("Takes a fresh screenshot of the device (it is then also the last one the bot took); it talks to the device, so it is refused while the farm runs")
			.WithTags(InstancesTag)
			.Produces(StatusCodes.Status200OK, contentType: "image/png")
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status500InternalServerError)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// Accepts lists the body types for OpenAPI: PNG, JPEG, BMP or raw bytes. A 413 is
		// documented for a body that is too large. This route carries the Developer tag although
		// it sits under the device path.
		app.MapPut("/api/instances/{id}/screenshot", PutScreenshotAsync)
			.WithName("LoadScreenshot")
			.WithSummary("Makes a picture from a disk the last screenshot of the device, so that the tools of the developer work on it; it is refused while the farm runs")
			.WithTags(DeveloperTag)
			.Accepts<byte[]>("image/png", "image/jpeg", "image/bmp", "application/octet-stream")
			.Produces(StatusCodes.Status204NoContent)
			.ProducesProblem(StatusCodes.Status400BadRequest)
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status413PayloadTooLarge)
			.ProducesProblem(StatusCodes.Status500InternalServerError);

		// The developer routes from here on come in pairs. A recognize route reads the stored
		// screenshot and changes nothing, and a matching tests route saves that screenshot with a
		// corrected result as test data.
		app.MapPost("/api/instances/{id}/developer/identify-inventory-rune", IdentifyInventoryRuneAsync)
			.WithName("IdentifyInventoryRune")
			.WithSummary("Reads the last screenshot of the device as the screen of a rune in the inventory and answers with the texts the OCR read and the rune made of them; changes nothing")
			.WithTags(DeveloperTag)
			.Produces<IdentifyRuneDto>()
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status500InternalServerError)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// Like the other recognize routes, this one reads the last screenshot rather than taking a
		// new one, so the farm is not disturbed by it.
		app.MapPost("/api/instances/{id}/developer/recognize-reward", RecognizeRewardAsync)
			.WithName("RecognizeReward")
			.WithSummary("Reads the last screenshot of the device as the window of a reward and answers with what the bot makes of it; changes nothing")
			.WithTags(DeveloperTag)
			.Produces<RecognizeRewardDto>()
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status500InternalServerError)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// The tests routes document a 400 that the recognize routes mostly lack, because they take
		// a corrected result in the body that the handler can refuse.
		app.MapPost("/api/instances/{id}/developer/reward-tests", AddRewardTest)
			.WithName("AddRewardTest")
			.WithSummary("Adds a reward (as a person corrected it) with the last screenshot of the device to the tests of the recognition of rewards: the screenshot is saved in the test data and the reward put in its rewards.json")
			.WithTags(DeveloperTag)
			.Produces<RewardTestAddedDto>()
			.ProducesProblem(StatusCodes.Status400BadRequest)
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status500InternalServerError)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// This route answers with the four currencies named in the summary, read from the victory
		// screen.
		app.MapPost("/api/instances/{id}/developer/recognize-currency", RecognizeCurrencyAsync)
			.WithName("RecognizeCurrency")
			.WithSummary("Reads the last screenshot of the device as the victory screen and answers with the currency (mana, energy, crystals, glory) the bot makes of it; changes nothing")
			.WithTags(DeveloperTag)
			.Produces<RecognizeCurrencyDto>()
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status500InternalServerError)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		app.MapPost("/api/instances/{id}/developer/currency-tests", AddCurrencyTest)
			.WithName("AddCurrencyTest")
			.WithSummary("Adds the currency (as a person corrected it) with the last screenshot of the device to the tests of the recognition of currency: the screenshot is saved in the test data and the row put in its currency.json")
			.WithTags(DeveloperTag)
			.Produces<CurrencyTestAddedDto>()
			.ProducesProblem(StatusCodes.Status400BadRequest)
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status500InternalServerError)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// The answer has three parts: the runs done, the currency of the batch, and whether a
		// defeat stopped it.
		app.MapPost("/api/instances/{id}/developer/recognize-repeat-battle", RecognizeRepeatBattleAsync)
			.WithName("RecognizeRepeatBattle")
			.WithSummary("Reads the last screenshot of the device as the window of Repeat Battle and answers with the runs done, the currency of the batch and whether a defeat stopped it; changes nothing")
			.WithTags(DeveloperTag)
			.Produces<RecognizeRepeatBattleDto>()
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status500InternalServerError)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		app.MapPost("/api/instances/{id}/developer/repeat-battle-tests", AddRepeatBattleTest)
			.WithName("AddRepeatBattleTest")
			.WithSummary("Adds the window of Repeat Battle (as a person corrected it) with the last screenshot of the device to the tests of its recognition: the screenshot is saved in the test data and the row put in its repeatbattle.json")
			.WithTags(DeveloperTag)
			.Produces<RepeatBattleTestAddedDto>()
			.ProducesProblem(StatusCodes.Status400BadRequest)
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status500InternalServerError)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// recognize-energy and recognize-price also document a 400, since their body names which
		// screen the picture shows. The other recognize routes take no such choice and do not list
		// it.
		app.MapPost("/api/instances/{id}/developer/recognize-energy", RecognizeEnergyAsync)
			.WithName("RecognizeEnergy")
			.WithSummary("Reads the last screenshot of the device as the screen the body names (main screen, Repeat Battle, end of a battle) and answers with the energy the bot makes of it; changes nothing")
			.WithTags(DeveloperTag)
			.Produces<RecognizeEnergyDto>()
			.ProducesProblem(StatusCodes.Status400BadRequest)
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status500InternalServerError)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		app.MapPost("/api/instances/{id}/developer/energy-tests", AddEnergyTest)
			.WithName("AddEnergyTest")
			.WithSummary("Adds the energy (as a person corrected it) with the last screenshot of the device to the tests of the recognition of the energy on its screen: the screenshot is saved in the test data of that screen and the row put in its energy.json")
			.WithTags(DeveloperTag)
			.Produces<EnergyTestAddedDto>()
			.ProducesProblem(StatusCodes.Status400BadRequest)
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status500InternalServerError)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// The body names the Sell dialog or the shop's Buy dialog, and the price is read from that
		// dialog's button.
		app.MapPost("/api/instances/{id}/developer/recognize-price", RecognizePriceAsync)
			.WithName("RecognizePrice")
			.WithSummary("Reads the last screenshot of the device as the screen the body names (the Sell dialog of a rune that dropped, the Buy dialog of a shop) and answers with the price in mana the bot makes of its button; changes nothing")
			.WithTags(DeveloperTag)
			.Produces<RecognizePriceDto>()
			.ProducesProblem(StatusCodes.Status400BadRequest)
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status500InternalServerError)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		app.MapPost("/api/instances/{id}/developer/price-tests", AddPriceTest)
			.WithName("AddPriceTest")
			.WithSummary("Adds the price (as a person corrected it) with the last screenshot of the device to the tests of the recognition of the price on its screen: the screenshot is saved in the test data of that screen and the row put in its prices.json")
			.WithTags(DeveloperTag)
			.Produces<PriceTestAddedDto>()
			.ProducesProblem(StatusCodes.Status400BadRequest)
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status500InternalServerError)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// This route reads only the Glory row of the arena result screen.
		app.MapPost("/api/instances/{id}/developer/recognize-arena-glory", RecognizeArenaGloryAsync)
			.WithName("RecognizeArenaGlory")
			.WithSummary("Reads the last screenshot of the device as the result screen of an arena battle and answers with the glory of its Glory row the bot makes of it; changes nothing")
			.WithTags(DeveloperTag)
			.Produces<RecognizeArenaGloryDto>()
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status500InternalServerError)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		app.MapPost("/api/instances/{id}/developer/arena-glory-tests", AddArenaGloryTest)
			.WithName("AddArenaGloryTest")
			.WithSummary("Adds the glory (as a person corrected it) with the last screenshot of the device to the tests of the recognition of the glory of an arena battle: the screenshot is saved in the test data and the row put in its glory.json")
			.WithTags(DeveloperTag)
			.Produces<ArenaGloryTestAddedDto>()
			.ProducesProblem(StatusCodes.Status400BadRequest)
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status500InternalServerError)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// These three groups are added by their own methods of this partial class. Their place in
		// the list does not affect matching, because endpoint routing picks by template and
		// method, not by registration order.
		MapEventPackApi(app);
		MapBugReportApi(app);
		MapMatSampleApi(app);

		// This tests route pairs with identify-inventory-rune further up. Registering it after the
		// three group calls has no effect on how requests are matched.
		app.MapPost("/api/instances/{id}/developer/inventory-rune-tests", AddInventoryRuneTest)
			.WithName("AddInventoryRuneTest")
			.WithSummary("Adds a rune (as a person corrected it) with the last screenshot of the device to the tests of the recognition of runes of the inventory: the screenshot is saved in the test data and the rune put in its runes.json")
			.WithTags(DeveloperTag)
			.Produces<RuneTestAddedDto>()
			.ProducesProblem(StatusCodes.Status400BadRequest)
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status500InternalServerError)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// afterSeq and beforeSeq are query values that choose the source. Rewards numbered above
		// afterSeq come from the list in memory, and those before beforeSeq come from the
		// database, limited to the last days.
		app.MapGet("/api/instances/{id}/rewards", GetRewards)
			.WithName("GetRewards")
			.WithSummary("The rewards of the profile of the device that are numbered above afterSeq (the list in memory), or, with beforeSeq, the older ones of the last days from the database; the oldest first")
			.WithTags(InstancesTag)
			.Produces<RewardPageDto>()
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// Game days are cut by the profile's gameDayMode, so two devices under different profiles
		// can split the same hours into different days.
		app.MapGet("/api/instances/{id}/day-stats", GetDayStats)
			.WithName("GetDayStats")
			.WithSummary("What the bot did in the last game days (today first), counted by its rewards; where a day begins is the setting of the profile (gameDayMode of the main settings)")
			.WithTags(InstancesTag)
			.Produces<IReadOnlyList<DayStatsDto>>()
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// A 409 is documented here, as on the other routes that read a device's settings.
		app.MapGet("/api/instances/{id}/routine", GetRoutine)
			.WithName("GetRoutine")
			.WithSummary("The daily routine of the device: what the bot does every game day on its own (each thing on or off, done of its goal, waiting until when), then the Magic Shop and the arena with their timers")
			.WithTags(InstancesTag)
			.Produces<RoutineDto>()
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// The four routine commands share one lambda shape and differ only in the
		// RoutineCommandKind they pass. kind arrives from the route as a plain string, so
		// recognising it is left to RoutineCommand.
		app.MapPost("/api/instances/{id}/routine/{kind}/reset", (string id, string kind, DaemonRuntime runtime, IBots bots) =>
			RoutineCommand(id, kind, RoutineCommandKind.Reset, runtime, bots))
			.WithName("RestartRoutineItem")
			.WithSummary("Starts the timer of a thing of the routine on a timer over, as if it was done just now; answers with the routine as it is now")
			.WithTags(InstancesTag)
			.Produces<RoutineDto>()
			.ProducesProblem(StatusCodes.Status400BadRequest)
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// RoutineCommand's result is the response itself, so each command answers with the routine
		// as RoutineCommand returns it after the change.
		app.MapPost("/api/instances/{id}/routine/{kind}/due", (string id, string kind, DaemonRuntime runtime, IBots bots) =>
			RoutineCommand(id, kind, RoutineCommandKind.Due, runtime, bots))
			.WithName("MakeRoutineItemDue")
			.WithSummary("Makes a thing of the routine due now (its wait is dropped); the farm takes it up between two battles; answers with the routine as it is now")
			.WithTags(InstancesTag)
			.Produces<RoutineDto>()
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// Done blocks the item until its next game day, while Undone below resets the count to
		// zero and makes the item due at once.
		app.MapPost("/api/instances/{id}/routine/{kind}/done", (string id, string kind, DaemonRuntime runtime, IBots bots) =>
			RoutineCommand(id, kind, RoutineCommandKind.Done, runtime, bots))
			.WithName("MarkRoutineItemDone")
			.WithSummary("Marks the day of a daily thing of the routine done by hand: the bot does not do it again before its next day; answers with the routine as it is now")
			.WithTags(InstancesTag)
			.Produces<RoutineDto>()
			.ProducesProblem(StatusCodes.Status400BadRequest)
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		app.MapPost("/api/instances/{id}/routine/{kind}/undone", (string id, string kind, DaemonRuntime runtime, IBots bots) =>
			RoutineCommand(id, kind, RoutineCommandKind.Undone, runtime, bots))
			.WithName("MarkRoutineItemUndone")
			.WithSummary("Marks the day of a daily thing of the routine not done by hand: its count goes back to zero and it is due at once; answers with the routine as it is now")
			.WithTags(InstancesTag)
			.Produces<RoutineDto>()
			.ProducesProblem(StatusCodes.Status400BadRequest)
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// Unlike the four commands above, this route saves the switch, and a 500 is documented.
		// For the Magic Shop and the arena, the switch is the one in their own settings.
		app.MapPut("/api/instances/{id}/routine/{kind}", PutRoutineItem)
			.WithName("PutRoutineItem")
			.WithSummary("Turns a thing of the daily routine on or off and saves it; the switch of the Magic Shop and the arena is the one of their own settings. Answers with the routine as it is now")
			.WithTags(InstancesTag)
			.Produces<RoutineDto>()
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status500InternalServerError)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// A count of days equal to 0 means every day in the database, not none. Days are cut by
		// this computer's clock, not by game days as in day-stats.
		app.MapGet("/api/instances/{id}/activity", GetActivity)
			.WithName("GetActivity")
			.WithSummary("How many rewards the bot got and how long it worked in each day (by the clock of this computer) of the last days (0: of all of them), the oldest first, counted by the times of the rewards in the database")
			.WithTags(InstancesTag)
			.Produces<IReadOnlyList<ActivityDayDto>>()
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// {date} is a yyyy-MM-dd string read by this computer's clock, and a 400 is documented for
		// it.
		app.MapGet("/api/instances/{id}/activity/{date}", GetActivityDay)
			.WithName("GetActivityDay")
			.WithSummary("One day of the activity (by the clock of this computer, date is yyyy-MM-dd): when it begins and ends, and its rewards from the database, the oldest first")
			.WithTags(InstancesTag)
			.Produces<ActivityDayDetailsDto>()
			.ProducesProblem(StatusCodes.Status400BadRequest)
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// {seq} is the reward's number, and the picture is chosen among that reward's screens. The
		// answer is raw PNG, not JSON.
		app.MapGet("/api/instances/{id}/rewards/{seq}/screen", GetRewardScreen)
			.WithName("GetRewardScreen")
			.WithSummary("A screenshot the bot took when it got the reward, by its number among the screens of the reward")
			.WithTags(InstancesTag)
			.Produces(StatusCodes.Status200OK, contentType: "image/png")
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// The rune, artifact and grind filter routes follow the same pattern: GET and PUT per
		// device, a POST for impact, and device-free defaults, import and export.
		app.MapGet("/api/instances/{id}/rune-filters", GetRuneFilters)
			.WithName("GetRuneFilters")
			.WithSummary("The filters of runes of the device, in the order a person keeps them in")
			.WithTags(InstancesTag)
			.Produces<RuneFiltersDto>()
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// PUT replaces the whole list. A list that is refused leaves the saved one as it was, so a
		// client must send every filter, not only the changed ones.
		app.MapPut("/api/instances/{id}/rune-filters", PutRuneFilters)
			.WithName("PutRuneFilters")
			.WithSummary("Replaces the whole list of the filters of runes and saves it; a wrong list changes nothing")
			.WithTags(InstancesTag)
			.Produces<RuneFiltersDto>()
			.ProducesProblem(StatusCodes.Status400BadRequest)
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status500InternalServerError)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// impact is a POST only because it carries a list in its body. It saves nothing.
		app.MapPost("/api/instances/{id}/rune-filters/impact", PostRuneFiltersImpact)
			.WithName("GetRuneFiltersImpact")
			.WithSummary("What a list of filters of runes would do to the runes the bot has got; changes nothing")
			.WithTags(InstancesTag)
			.Produces<RuneFiltersImpactDto>()
			.ProducesProblem(StatusCodes.Status400BadRequest)
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// The rune defaults go through a handler that can answer 500, while the artifact and grind
		// defaults below are inline lambdas with no error declared.
		app.MapGet("/api/rune-filters/defaults", GetRuneFilterDefaults)
			.WithName("GetRuneFilterDefaults")
			.WithSummary("The filters of runes a new device starts with")
			.WithTags(InstancesTag)
			.Produces<RuneFiltersDto>()
			.ProducesProblem(StatusCodes.Status500InternalServerError);

		// Import only parses the text and returns the list. Storing it takes a following PUT to a
		// device. A 413 is documented for text that is too large.
		app.MapPost("/api/rune-filters/import", PostRuneFiltersImportAsync)
			.WithName("ImportRuneFilters")
			.WithSummary("The text of a file of filters of the desktop app as a list; changes nothing")
			.WithTags(InstancesTag)
			.Accepts<string>("text/plain", "application/json")
			.Produces<RuneFiltersDto>()
			.ProducesProblem(StatusCodes.Status400BadRequest)
			.ProducesProblem(StatusCodes.Status413PayloadTooLarge);

		// Export is the reverse of import: a list in, and the text of a file out as
		// application/json.
		app.MapPost("/api/rune-filters/export", PostRuneFiltersExport)
			.WithName("ExportRuneFilters")
			.WithSummary("A list of filters of runes as the text of a file the desktop app reads; changes nothing")
			.WithTags(InstancesTag)
			.Produces(StatusCodes.Status200OK, contentType: "application/json")
			.ProducesProblem(StatusCodes.Status400BadRequest);

		app.MapGet("/api/instances/{id}/artifact-filters", GetArtifactFilters)
			.WithName("GetArtifactFilters")
			.WithSummary("The filters of artifacts of the device, in the order a person keeps them in")
			.WithTags(InstancesTag)
			.Produces<ArtifactFiltersDto>()
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		app.MapPut("/api/instances/{id}/artifact-filters", PutArtifactFilters)
			.WithName("PutArtifactFilters")
			.WithSummary("Replaces the whole list of the filters of artifacts and saves it; a wrong list changes nothing")
			.WithTags(InstancesTag)
			.Produces<ArtifactFiltersDto>()
			.ProducesProblem(StatusCodes.Status400BadRequest)
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status500InternalServerError)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		app.MapPost("/api/instances/{id}/artifact-filters/impact", PostArtifactFiltersImpact)
			.WithName("GetArtifactFiltersImpact")
			.WithSummary("What a list of filters of artifacts would do to the artifacts the bot has got; changes nothing")
			.WithTags(InstancesTag)
			.Produces<ArtifactFiltersImpactDto>()
			.ProducesProblem(StatusCodes.Status400BadRequest)
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// This is a lambda without parameters. The defaults do not depend on any device, so there
		// is no {id} and no 404 or 503.
		app.MapGet("/api/artifact-filters/defaults", () => Results.Ok(ArtifactFilterMapper.Defaults()))
			.WithName("GetArtifactFilterDefaults")
			.WithSummary("The filters of artifacts a new device starts with")
			.WithTags(InstancesTag)
			.Produces<ArtifactFiltersDto>();

		app.MapPost("/api/artifact-filters/import", PostArtifactFiltersImportAsync)
			.WithName("ImportArtifactFilters")
			.WithSummary("The text of a file of filters of artifacts of the desktop app as a list; changes nothing")
			.WithTags(InstancesTag)
			.Accepts<string>("text/plain", "application/json")
			.Produces<ArtifactFiltersDto>()
			.ProducesProblem(StatusCodes.Status400BadRequest)
			.ProducesProblem(StatusCodes.Status413PayloadTooLarge);

		app.MapPost("/api/artifact-filters/export", PostArtifactFiltersExport)
			.WithName("ExportArtifactFilters")
			.WithSummary("A list of filters of artifacts as the text of a file the desktop app reads; changes nothing")
			.WithTags(InstancesTag)
			.Produces(StatusCodes.Status200OK, contentType: "application/json")
			.ProducesProblem(StatusCodes.Status400BadRequest);

		app.MapGet("/api/instances/{id}/grind-filters", GetGrindFilters)
			.WithName("GetGrindFilters")
			.WithSummary("The filters of grindstones and enchanted gems of the device, in the order a person keeps them in")
			.WithTags(InstancesTag)
			.Produces<GrindFiltersDto>()
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		app.MapPut("/api/instances/{id}/grind-filters", PutGrindFilters)
			.WithName("PutGrindFilters")
			.WithSummary("Replaces the whole list of the filters of grindstones and gems and saves it; a wrong list changes nothing")
			.WithTags(InstancesTag)
			.Produces<GrindFiltersDto>()
			.ProducesProblem(StatusCodes.Status400BadRequest)
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status500InternalServerError)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		app.MapPost("/api/instances/{id}/grind-filters/impact", PostGrindFiltersImpact)
			.WithName("GetGrindFiltersImpact")
			.WithSummary("What a list of filters of grindstones would do to the grindstones and gems the bot has got; changes nothing")
			.WithTags(InstancesTag)
			.Produces<GrindFiltersImpactDto>()
			.ProducesProblem(StatusCodes.Status400BadRequest)
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// This mirrors the artifact defaults route: an inline lambda without parameters that wraps
		// the mapper's list in a 200.
		app.MapGet("/api/grind-filters/defaults", () => Results.Ok(GrindFilterMapper.Defaults()))
			.WithName("GetGrindFilterDefaults")
			.WithSummary("The filters of grindstones and gems a new device starts with")
			.WithTags(InstancesTag)
			.Produces<GrindFiltersDto>();

		app.MapPost("/api/grind-filters/import", PostGrindFiltersImportAsync)
			.WithName("ImportGrindFilters")
			.WithSummary("The text of a file of filters of grindstones of the desktop app as a list; changes nothing")
			.WithTags(InstancesTag)
			.Accepts<string>("text/plain", "application/json")
			.Produces<GrindFiltersDto>()
			.ProducesProblem(StatusCodes.Status400BadRequest)
			.ProducesProblem(StatusCodes.Status413PayloadTooLarge);

		app.MapPost("/api/grind-filters/export", PostGrindFiltersExport)
			.WithName("ExportGrindFilters")
			.WithSummary("A list of filters of grindstones as the text of a file the desktop app reads; changes nothing")
			.WithTags(InstancesTag)
			.Produces(StatusCodes.Status200OK, contentType: "application/json")
			.ProducesProblem(StatusCodes.Status400BadRequest);

		// The profiles and the minimum percent belong to the device's settings set. A device
		// decides by them when it is set to the smart filters.
		app.MapGet("/api/instances/{id}/rune-profiles", GetRuneProfiles)
			.WithName("GetRuneProfiles")
			.WithSummary("The profiles of runes (builds a rune is valued for) and the minimum percent of the ideal rune, of the settings set of the device")
			.WithTags(InstancesTag)
			.Produces<RuneProfilesDto>()
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		app.MapPut("/api/instances/{id}/rune-profiles", PutRuneProfiles)
			.WithName("PutRuneProfiles")
			.WithSummary("Replaces all the profiles of runes and the minimum percent of the settings set of the device and saves them; wrong ones change nothing. The bot decides by them when the device is set to the smart filters")
			.WithTags(InstancesTag)
			.Produces<RuneProfilesDto>()
			.ProducesProblem(StatusCodes.Status400BadRequest)
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status500InternalServerError)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// {mode} chooses one RTA mode. The picked-first list and the leaders are kept per mode,
		// each under its own path.
		app.MapGet("/api/instances/{id}/rta-monsters/{mode}", GetRtaMonsters)
			.WithName("GetRtaMonsters")
			.WithSummary("The monsters RTA picks from, of one mode: the list the bot saw on its last run and the monsters chosen to be picked first")
			.WithTags(InstancesTag)
			.Produces<RtaMonstersDto>()
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		app.MapPut("/api/instances/{id}/rta-monsters/{mode}", PutRtaMonsters)
			.WithName("PutRtaMonsters")
			.WithSummary("Sets the monsters of one mode of RTA that are picked first, in the order wanted; a wrong list (an unknown id, too many) changes nothing")
			.WithTags(InstancesTag)
			.Produces<RtaMonstersDto>()
			.ProducesProblem(StatusCodes.Status400BadRequest)
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// The leaders must be among the monsters picked first, so a client that changes both sets
		// the picked-first list before the leaders.
		app.MapPut("/api/instances/{id}/rta-monsters/{mode}/leaders", PutRtaMonsterLeaders)
			.WithName("PutRtaMonsterLeaders")
			.WithSummary("Sets the monsters of one mode of RTA to make the leader of the team, in the order of the attempts; they are among the monsters picked first, a wrong list changes nothing")
			.WithTags(InstancesTag)
			.Produces<RtaMonstersDto>()
			.ProducesProblem(StatusCodes.Status400BadRequest)
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// check scores every rune in the body against every profile in the body in one answer. For
		// example, 500 runes and 4 profiles give 2,000 scores in one response.
		app.MapPost("/api/rune-profiles/check", PostRuneProfilesCheck)
			.WithName("CheckRuneProfiles")
			.WithSummary("What each of the runes in the body (up to 500) scores in each of the profiles in the body (percent of the ideal rune of the profile), in one request; changes nothing")
			.WithTags(InstancesTag)
			.Produces<RuneProfilesCheckDto>()
			.ProducesProblem(StatusCodes.Status400BadRequest);

		app.MapPost("/api/rune-profiles/breakdown", PostRuneProfilesBreakdown)
			.WithName("BreakdownRuneProfiles")
			.WithSummary("Where the points of the rune in the body come from in one of the profiles in the body, stat by stat, as the rune is now and after the best procs; changes nothing")
			.WithTags(InstancesTag)
			.Produces<RuneBreakdownDto>()
			.ProducesProblem(StatusCodes.Status400BadRequest);

		// This is the same device-free lambda shape as the other defaults routes, here for rune
		// profiles.
		app.MapGet("/api/rune-profiles/defaults", () => Results.Ok(RuneProfileMapper.Defaults()))
			.WithName("GetRuneProfileDefaults")
			.WithSummary("The profiles of runes the bot starts with")
			.WithTags(InstancesTag)
			.Produces<RuneProfilesDto>();

		app.MapPost("/api/rune-profiles/import", PostRuneProfilesImportAsync)
			.WithName("ImportRuneProfiles")
			.WithSummary("The text of a file of profiles of runes as the profiles; changes nothing")
			.WithTags(InstancesTag)
			.Accepts<string>("text/plain", "application/json")
			.Produces<RuneProfilesDto>()
			.ProducesProblem(StatusCodes.Status400BadRequest)
			.ProducesProblem(StatusCodes.Status413PayloadTooLarge);

		app.MapPost("/api/rune-profiles/export", PostRuneProfilesExport)
			.WithName("ExportRuneProfiles")
			.WithSummary("The profiles of runes as the text of a file; changes nothing")
			.WithTags(InstancesTag)
			.Produces(StatusCodes.Status200OK, contentType: "application/json")
			.ProducesProblem(StatusCodes.Status400BadRequest);

		// {kind} is 'main', 'arena' or 'magicshop' according to the summary. The settings go out
		// as a JSON document with no fixed DTO, so only a content type is declared.
		app.MapGet("/api/instances/{id}/settings/{kind}", GetSettings)
			.WithName("GetSettings")
			.WithSummary("The settings of the device of the given kind ('main', 'arena' or 'magicshop') as a JSON document")
			.WithTags(InstancesTag)
			.Produces(StatusCodes.Status200OK, contentType: "application/json")
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		app.MapGet("/api/instances/{id}/telegram", GetTelegram)
			.WithName("GetTelegram")
			.WithSummary("The text to send to the Telegram bot to connect the device to it")
			.WithTags(InstancesTag)
			.Produces<TelegramDto>()
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// Only the members present in the JSON document change. A 415 is documented for a body
		// that is not JSON, and a 413 for one that is too large.
		app.MapPut("/api/instances/{id}/settings/{kind}", PutSettingsAsync)
			.WithName("PutSettings")
			.WithSummary("Changes the members of the settings that the JSON document gives; a wrong document changes nothing")
			.WithTags(InstancesTag)
			.Accepts<object>("application/json")
			.Produces(StatusCodes.Status200OK, contentType: "application/json")
			.ProducesProblem(StatusCodes.Status400BadRequest)
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status413PayloadTooLarge)
			.ProducesProblem(StatusCodes.Status415UnsupportedMediaType)
			.ProducesProblem(StatusCodes.Status500InternalServerError)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// Every schedule change below answers with the whole ScheduleDto, so a client can redraw
		// the schedule from the response.
		app.MapGet("/api/instances/{id}/schedule", GetSchedule)
			.WithName("GetSchedule")
			.WithSummary("The schedule of the device: the actions in the order the bot takes them, the main farm, and where each stands now")
			.WithTags(InstancesTag)
			.Produces<ScheduleDto>()
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		app.MapPost("/api/instances/{id}/schedule", PostScheduleAction)
			.WithName("AddScheduleAction")
			.WithSummary("Adds a new action to the end of the schedule, or of a compound action; answers with the schedule as it is now")
			.WithTags(InstancesTag)
			.Produces<ScheduleDto>()
			.ProducesProblem(StatusCodes.Status400BadRequest)
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// {actionId} names an action of the schedule or the main farm. The answer holds the form,
		// the values and the lists to choose from, with no fixed DTO.
		app.MapGet("/api/instances/{id}/schedule/{actionId}/settings", GetActionSettings)
			.WithName("GetActionSettings")
			.WithSummary("The settings of an action of the schedule (or the main farm): the blocks of its form, the values and the lists to choose them from, as a JSON document")
			.WithTags(InstancesTag)
			.Produces(StatusCodes.Status200OK, contentType: "application/json")
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		app.MapPut("/api/instances/{id}/schedule/{actionId}/settings", PutActionSettingsAsync)
			.WithName("PutActionSettings")
			.WithSummary("Changes the members of the settings of an action that the JSON object gives; a wrong object changes nothing")
			.WithTags(InstancesTag)
			.Accepts<object>("application/json")
			.Produces(StatusCodes.Status200OK, contentType: "application/json")
			.ProducesProblem(StatusCodes.Status400BadRequest)
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status413PayloadTooLarge)
			.ProducesProblem(StatusCodes.Status415UnsupportedMediaType)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// The new kind must be one of the main kinds listed by GET /api/action-kinds.
		app.MapPut("/api/instances/{id}/main-farm", PutMainFarm)
			.WithName("PutMainFarm")
			.WithSummary("Makes the main farm a new action of another kind (one of the main kinds of GET /api/action-kinds); answers with the schedule as it is now")
			.WithTags(InstancesTag)
			.Produces<ScheduleDto>()
			.ProducesProblem(StatusCodes.Status400BadRequest)
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// The kinds do not depend on any device, so the list comes straight from ScheduleMapper
		// with no services.
		app.MapGet("/api/action-kinds", () => Results.Ok(ScheduleMapper.Kinds()))
			.WithName("GetActionKinds")
			.WithSummary("The kinds of action that can be added to the schedule, and to a compound action, each with its title and picture")
			.WithTags(InstancesTag)
			.Produces<ActionKindsDto>();

		app.MapPut("/api/instances/{id}/schedule/{actionId}", PutScheduleAction)
			.WithName("PutScheduleAction")
			.WithSummary("Turns an action of the schedule (or the main farm) on or off, and/or moves it to a place in its list; answers with the schedule as it is now")
			.WithTags(InstancesTag)
			.Produces<ScheduleDto>()
			.ProducesProblem(StatusCodes.Status400BadRequest)
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// Delete documents a 400, which the summary ties to the main farm, since that one cannot
		// be taken out.
		app.MapDelete("/api/instances/{id}/schedule/{actionId}", DeleteScheduleAction)
			.WithName("DeleteScheduleAction")
			.WithSummary("Takes an action out of the schedule (a compound action with what is in it; not the main farm); answers with the schedule as it is now")
			.WithTags(InstancesTag)
			.Produces<ScheduleDto>()
			.ProducesProblem(StatusCodes.Status400BadRequest)
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// Refresh answers with the whole device list, the same shape as GET /api/instances.
		app.MapPost("/api/devices/refresh", RefreshAsync)
			.WithName("RefreshDevices")
			.WithSummary("Looks for devices again; returns the whole list")
			.WithTags(DevicesTag)
			.Produces<IReadOnlyList<InstanceDto>>()
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// The emulator list includes instances that are off, each with the device the bot found on
		// it.
		app.MapGet("/api/emulators", (IEmulatorInstances emulators, DaemonRuntime runtime) => EmulatorMapper.List(emulators, runtime))
			.WithName("GetEmulators")
			.WithSummary("The instances of the emulators on this PC, the ones that are off too, each with the device the bot found on it")
			.WithTags(DevicesTag)
			.Produces<IReadOnlyList<EmulatorDto>>();

		// watcher.StartAsync is passed as a delegate, not called here. EmulatorCommandAsync
		// decides when to call it and with which key, and its result is the whole emulator list.
		app.MapPost("/api/emulators/{id}/start", (string id, EmulatorWatcher watcher, IEmulatorInstances emulators,
				DaemonRuntime runtime) =>
				EmulatorCommandAsync(id, watcher.StartAsync, emulators, runtime))
			.WithName("StartEmulator")
			.WithSummary("Opens the window of an emulator; its device is connected by itself once it has booted (the farm is not started)")
			.WithTags(DevicesTag)
			.Produces<IReadOnlyList<EmulatorDto>>()
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status500InternalServerError);

		// Stop documents a 409 where start does not, because the farm on the device is stopped
		// first and the emulator is left open if that does not finish in time.
		app.MapPost("/api/emulators/{id}/stop", (string id, EmulatorWatcher watcher, IEmulatorInstances emulators,
				DaemonRuntime runtime) =>
				EmulatorCommandAsync(id, watcher.StopAsync, emulators, runtime))
			.WithName("StopEmulator")
			.WithSummary("Closes an emulator; the farm on its device is stopped first, and if it does not stop in time the emulator is left open")
			.WithTags(DevicesTag)
			.Produces<IReadOnlyList<EmulatorDto>>()
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status500InternalServerError);

		// preset is nullable, and with none given GetValueOrDefault passes
		// default(EmulatorPreset). The lambda captures preset, so this value reaches the watcher
		// whenever EmulatorCommandAsync calls it.
		app.MapPost("/api/emulators/{id}/fix-settings", (string id, EmulatorPreset? preset, EmulatorWatcher watcher,
				IEmulatorInstances emulators, DaemonRuntime runtime) =>
				EmulatorCommandAsync(id, key => watcher.FixSettingsAsync(key,
					preset.GetValueOrDefault()), emulators, runtime))
			.WithName("FixEmulatorSettings")
			.WithSummary("Puts right the settings of an emulator the bot needs, with the memory and the cores of the preset (Recommended if not given); one that runs is closed for it (its farm is stopped first) and started again, the farm is not")
			.WithTags(DevicesTag)
			.Produces<IReadOnlyList<EmulatorDto>>()
			.ProducesProblem(StatusCodes.Status400BadRequest)
			.ProducesProblem(StatusCodes.Status404NotFound)
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status500InternalServerError);

		// There is no route id here. The lambda discards the key it receives and calls
		// EnableAdbAsync, so no 404 is declared.
		app.MapPost("/api/emulators/enable-adb", (EmulatorWatcher watcher, IEmulatorInstances emulators,
				DaemonRuntime runtime) =>
				EmulatorCommandAsync("", _ => watcher.EnableAdbAsync(), emulators, runtime))
			.WithName("EnableEmulatorAdb")
			.WithSummary("Lets adb connect to the emulators: all that run are closed for it (their farms are stopped first) and started again, the farms are not")
			.WithTags(DevicesTag)
			.Produces<IReadOnlyList<EmulatorDto>>()
			.ProducesProblem(StatusCodes.Status409Conflict)
			.ProducesProblem(StatusCodes.Status500InternalServerError);

		// This route documents a 400 that refresh does not, since the handler gets an address to
		// connect to from the request.
		app.MapPost("/api/devices", AddDeviceAsync)
			.WithName("AddDevice")
			.WithSummary("Connects to a device by hand (adb connect); returns the whole list")
			.WithTags(DevicesTag)
			.Produces<IReadOnlyList<InstanceDto>>()
			.ProducesProblem(StatusCodes.Status400BadRequest)
			.ProducesProblem(StatusCodes.Status503ServiceUnavailable);

		// Returning the builder lets the caller chain further mappings on it.
		return app;
	}
}
