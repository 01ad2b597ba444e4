/*
 * Exercises the daemon's HTTP routes for profiles, per-instance settings, the schedule and the
 * routine. The test client comes from DeveloperRouteTests. Each test opens the developer device's
 * bot through Instance and builds URLs under /api/instances/{id}. It checks success bodies with
 * Ok<T> and refusals by status code. The tests run in the AppPaths collection, one at a time with
 * others that move the AppPaths statics.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using SwBot.Daemon.Contracts;
using SwBot.Tests.Infra;

namespace SwBot.Tests.Farm;

/// <summary>The routes of profiles, settings, the schedule and the routine, through the daemon's Program in developer mode.</summary>
[Collection("AppPaths")]
public sealed class FarmRouteTests : DeveloperRouteTests
{
    /// <summary>The developer device once its bot is opened.</summary>
    private async Task<string> Instance() => (await Developer()).Id;

    /// <summary>
    /// The content type can be chosen so that a non-JSON body can be sent.
    /// </summary>
    private Task<HttpResponseMessage> Put(string url, string json, string type = "application/json") =>
        Client.PutAsync(url, new StringContent(json, Encoding.UTF8, type));

    [Fact]
    public async Task ProfilesAreMadeCopiedRenamedSwitchedAndDeleted()
    {
        var id = await Instance();
        var list = await Ok<ProfilesDto>(await Client.PostAsJsonAsync("/api/profiles", new CreateProfileRequest("Farm", null)));
        var farm = list.Items.Single(p => p.Name == "Farm");
        // "farm" clashes with "Farm", so profile names are compared without regard to case: 409.
        Assert.Equal(HttpStatusCode.Conflict, (await Client.PostAsJsonAsync("/api/profiles", new CreateProfileRequest("farm", null))).StatusCode);
        // A blank name gives 400, and copying from an unknown profile id gives 404.
        Assert.Equal(HttpStatusCode.BadRequest, (await Client.PostAsJsonAsync("/api/profiles", new CreateProfileRequest(" ", null))).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await Client.PostAsJsonAsync("/api/profiles", new CreateProfileRequest("X", Guid.NewGuid()))).StatusCode);
        await Ok<ProfilesDto>(await Client.PostAsJsonAsync("/api/profiles", new CreateProfileRequest("Copy", farm.Id)));
        // Renaming onto another profile's name gives 409.
        Assert.Equal(HttpStatusCode.Conflict, (await Client.PutAsJsonAsync($"/api/profiles/{farm.Id}", new RenameProfileRequest("Copy"))).StatusCode);
        await Ok<ProfilesDto>(await Client.PutAsJsonAsync($"/api/profiles/{farm.Id}", new RenameProfileRequest("Main farm")));

        // Switching the instance's profile returns the instance, now showing the renamed profile's
        // name and id.
        var switched = await Ok<InstanceDto>(await Client.PutAsJsonAsync($"/api/instances/{id}/profile", new SwitchProfileRequest(farm.Id, false)));
        Assert.Equal(("Main farm", farm.Id), (switched.Profile, switched.ProfileId));
        var developer = (await Ok<ProfilesDto>(await Client.GetAsync("/api/profiles"))).Items.Single(p => p.Name == "Developer");
        // The Developer profile is deleted after the switch. The remaining profiles keep their
        // creation order, and the first lists the instance as its user, by its id written in the
        // "N" format.
        var after = await Ok<ProfilesDto>(await Client.DeleteAsync($"/api/profiles/{developer.Id}"));
        Assert.Equal(["Main farm", "Copy"], after.Items.Select(p => p.Name));
        Assert.Equal(id, after.Items[0].UsedBy!.InstanceId!.Value.ToString("N"));
    }

    [Fact]
    public async Task SettingsTakeTheGivenMembersOrNothing()
    {
        var url = $"/api/instances/{await Instance()}/settings/arena";
        // The body names only periodSeconds, so isTurnOn keeps its value of true.
        var changed = await Ok<JsonElement>(await Put(url, """{"periodSeconds":600}"""));
        Assert.Equal((600, true), (changed.GetProperty("periodSeconds").GetInt32(), changed.GetProperty("isTurnOn").GetBoolean()));

        // A text/plain body gives 415. A JSON array gives 400, and so does an unknown member, even
        // next to a valid periodSeconds.
        Assert.Equal(HttpStatusCode.UnsupportedMediaType, (await Put(url, "{}", "text/plain")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await Put(url, "[1]")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await Put(url, """{"periodSeconds":60,"bogus":1}""")).StatusCode);
        // A body over a million characters gives 413.
        Assert.Equal(HttpStatusCode.RequestEntityTooLarge, (await Put(url, "{\"a\":\"" + new string('x', 1_000_001) + "\"}")).StatusCode);
        // An unknown settings name gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await Client.GetAsync(url.Replace("arena", "other"))).StatusCode);
        // The rejected requests changed nothing: periodSeconds is still 600, so a body is applied
        // whole or not at all.
        Assert.Equal(600, (await Ok<JsonElement>(await Client.GetAsync(url))).GetProperty("periodSeconds").GetInt32());
        // The main settings of a new profile read gameDayMode LocalTime.
        Assert.Equal("LocalTime", (await Ok<JsonElement>(await Client.GetAsync(url.Replace("arena", "main")))).GetProperty("gameDayMode").GetString());
        Assert.Equal("", (await Ok<TelegramDto>(await Client.GetAsync(url.Replace("settings/arena", "telegram")))).RegisterCommand);
    }

    [Fact]
    public async Task TheScheduleIsBuiltMovedAndTrimmed()
    {
        var url = $"/api/instances/{await Instance()}/schedule";
        var kinds = await Ok<ActionKindsDto>(await Client.GetAsync("/api/action-kinds"));
        // Compound is not offered among the kinds a compound may hold, which matches the 400 for a
        // nested compound below.
        Assert.DoesNotContain(kinds.Compound, kind => kind.Kind == "Compound");
        await Ok<ScheduleDto>(await Client.PostAsJsonAsync(url, new AddActionRequest("Hall")));
        var schedule = await Ok<ScheduleDto>(await Client.PostAsJsonAsync(url, new AddActionRequest("Compound")));
        // The compound is the second row added, after Hall.
        var compound = schedule.Rows[1].Id;
        // Passing the compound's id as parent puts Cairos inside it.
        schedule = await Ok<ScheduleDto>(await Client.PostAsJsonAsync(url, new AddActionRequest("Cairos", compound)));
        Assert.Equal(HttpStatusCode.BadRequest, (await Client.PostAsJsonAsync(url, new AddActionRequest("Compound", compound))).StatusCode);
        // Adding under Hall, which is not a compound, gives 400, and so does an unknown kind.
        Assert.Equal(HttpStatusCode.BadRequest, (await Client.PostAsJsonAsync(url, new AddActionRequest("Cairos", schedule.Rows[0].Id))).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await Client.PostAsJsonAsync(url, new AddActionRequest("Nothing"))).StatusCode);

        // One PUT disables the compound and moves it to the top. The disabled row reads Idle and
        // Hall, now the first due row, reads Next.
        schedule = await Ok<ScheduleDto>(await Client.PutAsJsonAsync($"{url}/{compound}", new ScheduleActionRequest(Enabled: false, Index: 0)));
        Assert.Equal([("Compound", false, ScheduleRowState.Idle), ("Hall", true, ScheduleRowState.Next)],
            schedule.Rows.Select(row => (row.Kind, row.Enabled, row.State)));
        // The main row can be neither moved nor deleted: both give 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await Client.PutAsJsonAsync($"{url}/{schedule.Main.Id}", new ScheduleActionRequest(Index: 0))).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await Client.DeleteAsync($"{url}/{schedule.Main.Id}")).StatusCode);
        // Deleting the compound takes its Cairos child with it, leaving only Hall.
        schedule = await Ok<ScheduleDto>(await Client.DeleteAsync($"{url}/{compound}"));
        Assert.Equal(["Hall"], schedule.Rows.Select(row => row.Kind));

        // Mail is refused as the main farm, while Essences is taken with the FireSprite art.
        Assert.Equal(HttpStatusCode.BadRequest, (await Client.PutAsJsonAsync(url.Replace("schedule", "main-farm"), new ChangeMainFarmRequest("Mail"))).StatusCode);
        schedule = await Ok<ScheduleDto>(await Client.PutAsJsonAsync(url.Replace("schedule", "main-farm"), new ChangeMainFarmRequest("Essences")));
        Assert.Equal(("Essences", FarmArt.FireSprite), (schedule.Main.Kind, schedule.Main.Art));
    }

    [Fact]
    public async Task ActionSettingsShowTheirPlacesAndChangeWhenTheyFit()
    {
        var url = $"/api/instances/{await Instance()}/schedule";
        var row = (await Ok<ScheduleDto>(await Client.PostAsJsonAsync(url, new AddActionRequest("Cairos")))).Rows[0].Id;
        var document = await Ok<JsonElement>(await Client.GetAsync($"{url}/{row}/settings"));
        // The settings document lists the allowed locations under options, each with its art.
        Assert.Equal("Cairos", document.GetProperty("options").GetProperty("location")[0].GetProperty("art").GetString());

        // A values object sets the location and the repeat count together.
        await Ok<JsonElement>(await Put($"{url}/{row}/settings", """{"values":{"location":"Dragon","repeatCount":2}}"""));
        // Hall_Fire is not a Cairos location, so it gives 400. An unknown row id gives 404.
        Assert.Equal(HttpStatusCode.BadRequest, (await Put($"{url}/{row}/settings", """{"values":{"location":"Hall_Fire"}}""")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await Client.GetAsync($"{url}/{Guid.NewGuid():N}/settings")).StatusCode);
        var shown = (await Ok<ScheduleDto>(await Client.GetAsync(url))).Rows[0];
        Assert.Equal(("Dragon", 2), (shown.DungeonName, shown.RepeatCount));
    }

    [Fact]
    public async Task RoutineCommandsChangeItsState()
    {
        var url = $"/api/instances/{await Instance()}/routine";
        // Picks one routine item out of a response by its kind.
        RoutineItemDto Item(RoutineDto routine, string kind) => routine.Items.Single(item => item.Kind == kind);

        // A PUT turns an item on or off. POSTs mark items done or undone, reset their timers or
        // make them due.
        Assert.Equal(RoutineItemState.Off, Item(await Ok<RoutineDto>(await Client.PutAsJsonAsync($"{url}/Mail", new RoutineItemRequest(false))), "Mail").State);
        Assert.Equal(RoutineItemState.Done, Item(await Ok<RoutineDto>(await Client.PostAsync($"{url}/Mission/done", null)), "Mission").State);
        Assert.Equal(RoutineItemState.Due, Item(await Ok<RoutineDto>(await Client.PostAsync($"{url}/Mission/undone", null)), "Mission").State);
        Assert.Equal(RoutineItemState.Scheduled, Item(await Ok<RoutineDto>(await Client.PostAsync($"{url}/Craft/reset", null)), "Craft").State);
        Assert.Equal(RoutineItemState.Due, Item(await Ok<RoutineDto>(await Client.PostAsync($"{url}/Craft/due", null)), "Craft").State);
        Assert.Equal(RoutineItemState.Scheduled, Item(await Ok<RoutineDto>(await Client.PostAsync($"{url}/Arena/reset", null)), "Arena").State);
        Assert.Equal(RoutineItemState.Due, Item(await Ok<RoutineDto>(await Client.PostAsync($"{url}/Arena/due", null)), "Arena").State);
        var off = await Ok<RoutineDto>(await Client.PutAsJsonAsync($"{url}/MagicShop", new RoutineItemRequest(false)));
        Assert.Equal(RoutineItemState.Off, Item(off, "MagicShop").State);

        // Mission has no timer to reset and Arena cannot be marked done: both give 400. Cairos is
        // not a routine item, so it gives 404.
        Assert.Equal(HttpStatusCode.BadRequest, (await Client.PostAsync($"{url}/Mission/reset", null)).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await Client.PostAsync($"{url}/Arena/done", null)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await Client.PostAsync($"{url}/Cairos/due", null)).StatusCode);
        // Turning MagicShop off in the routine also turns off its settings, so both routes show
        // the same flag.
        Assert.False((await Ok<JsonElement>(await Client.GetAsync(url.Replace("routine", "settings/magicshop")))).GetProperty("isTurnOn").GetBoolean());
    }
}
