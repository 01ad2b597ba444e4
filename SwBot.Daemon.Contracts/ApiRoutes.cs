/*
 * Holds the daemon API's paths as constants and builds concrete request paths from the templated
 * ones. A template marks each variable segment with a brace placeholder such as {id} or {kind}.
 * Each builder fills those placeholders with string.Replace, and some builders then add a query
 * string. Most builders insert values exactly as given, while the emulator and mat-sample builders
 * first pass them through Uri.EscapeDataString. Paths without a placeholder are used as they
 * stand, and every path is written out in full rather than composed from a shared prefix.
 */
namespace SwBot.Daemon.Contracts;

/// <summary>
/// HTTP route constants and builders for the daemon API.
/// </summary>
public static class ApiRoutes
{
    /// <summary>
    /// The first four auth paths start at /auth, while AuthLogoutAll and AccountSwitch sit under
    /// /api, so the auth routes do not share one prefix.
    /// </summary>
    public const string AuthSession = "/auth/session";
    public const string AuthLogin = "/auth/login";
    public const string AuthRegister = "/auth/register";
    public const string AuthLogout = "/auth/logout";
    public const string AuthLogoutAll = "/api/auth/logout-all";
    public const string AccountSwitch = "/api/account/switch";

    /// <summary>
    /// This is the daemon group's base path, but the daemon routes below repeat its text literally
    /// rather than building on this constant, so changing it moves none of them.
    /// </summary>
    public const string Daemon = "/api/daemon";

    public const string DaemonShutdown = "/api/daemon/shutdown";
    public const string DaemonUpdateCheck = "/api/daemon/update/check";
    public const string DaemonUpdateApply = "/api/daemon/update/apply";
    public const string DaemonUpdateNotes = "/api/daemon/update/notes";
    public const string BugReport = "/api/bug-report";
    public const string DaemonSettings = "/api/daemon/settings";
    public const string DaemonResources = "/api/daemon/resources";
    public const string DaemonDefenderExclusion = "/api/daemon/defender-exclusion";

    /// <summary>
    /// The templated instance routes spell out /api/instances themselves, so renaming this constant
    /// does not change them.
    /// </summary>
    public const string Instances = "/api/instances";
    public const string InstanceStart = "/api/instances/{id}/start";
    public const string InstanceStop = "/api/instances/{id}/stop";
    public const string InstanceReconnect = "/api/instances/{id}/reconnect";
    public const string InstanceLogs = "/api/instances/{id}/logs";
    public const string InstanceScreenshot = "/api/instances/{id}/screenshot";
    public const string InstanceScreenshotSpeed = "/api/instances/{id}/screenshot-speed";
    public const string InstanceRewards = "/api/instances/{id}/rewards";
    public const string InstanceDayStats = "/api/instances/{id}/day-stats";

    /// <summary>
    /// How many days the day totals cover.
    /// </summary>
    public const int DayStatsCount = 3;
    /// <summary>
    /// The routine routes add a {kind} segment after {id}. RoutineItem, RoutineReset, RoutineDue,
    /// RoutineDone and RoutineUndone fill it.
    /// </summary>
    public const string InstanceRoutine = "/api/instances/{id}/routine";
    public const string InstanceRoutineItem = "/api/instances/{id}/routine/{kind}";
    public const string InstanceRoutineReset = "/api/instances/{id}/routine/{kind}/reset";
    public const string InstanceRoutineDue = "/api/instances/{id}/routine/{kind}/due";
    public const string InstanceRoutineDone = "/api/instances/{id}/routine/{kind}/done";
    public const string InstanceRoutineUndone = "/api/instances/{id}/routine/{kind}/undone";
    public const string InstanceActivity = "/api/instances/{id}/activity";
    /// <summary>
    /// ActivityDay fills {date} in yyyy-MM-dd form.
    /// </summary>
    public const string InstanceActivityDay = "/api/instances/{id}/activity/{date}";
    /// <summary>
    /// {seq} takes a long, which RewardScreen fills before it appends an index query.
    /// </summary>
    public const string InstanceRewardScreen = "/api/instances/{id}/rewards/{seq}/screen";
    /// <summary>
    /// These numbers are compile-time constants, so assemblies that reference them copy the value
    /// in at build time and must be rebuilt to see a change.
    /// </summary>
    public const int RewardsOverlap = 64;

    public const int RewardsMaxDays = 31;
    public const int ImpactDays = 7;

    /// <summary>
    /// Settings fills {kind} here, after it replaces {id}.
    /// </summary>
    public const string InstanceSettings = "/api/instances/{id}/settings/{kind}";
    public const string InstanceTelegram = "/api/instances/{id}/telegram";

    /// <summary>
    /// Each filter family (rune, artifact, grind) has an instance route, an instance impact route,
    /// and shared defaults, import and export routes that take no {id}.
    /// </summary>
    public const string InstanceRuneFilters = "/api/instances/{id}/rune-filters";
    public const string InstanceRuneFiltersImpact = "/api/instances/{id}/rune-filters/impact";
    public const string InstanceArtifactFilters = "/api/instances/{id}/artifact-filters";
    public const string InstanceArtifactFiltersImpact = "/api/instances/{id}/artifact-filters/impact";
    public const string ArtifactFilterDefaults = "/api/artifact-filters/defaults";
    public const string ArtifactFiltersImport = "/api/artifact-filters/import";
    public const string ArtifactFiltersExport = "/api/artifact-filters/export";
    public const string InstanceGrindFilters = "/api/instances/{id}/grind-filters";
    public const string InstanceGrindFiltersImpact = "/api/instances/{id}/grind-filters/impact";
    public const string GrindFilterDefaults = "/api/grind-filters/defaults";
    public const string GrindFiltersImport = "/api/grind-filters/import";
    public const string GrindFiltersExport = "/api/grind-filters/export";

    public const string RuneFilterDefaults = "/api/rune-filters/defaults";
    public const string RuneFiltersImport = "/api/rune-filters/import";
    public const string RuneFiltersExport = "/api/rune-filters/export";

    public const string InstanceRuneProfiles = "/api/instances/{id}/rune-profiles";
    /// <summary>
    /// RtaMonsters and RtaMonsterLeaders fill {mode} as given.
    /// </summary>
    public const string InstanceRtaMonsters = "/api/instances/{id}/rta-monsters/{mode}";
    public const string InstanceRtaMonsterLeaders = "/api/instances/{id}/rta-monsters/{mode}/leaders";

    public const string RuneProfilesCheck = "/api/rune-profiles/check";

    public const string RuneProfilesBreakdown = "/api/rune-profiles/breakdown";
    public const string RuneProfilesDefaults = "/api/rune-profiles/defaults";
    public const string RuneProfilesImport = "/api/rune-profiles/import";
    public const string RuneProfilesExport = "/api/rune-profiles/export";
    public const string InstanceSchedule = "/api/instances/{id}/schedule";
    public const string InstanceMainFarm = "/api/instances/{id}/main-farm";

    /// <summary>
    /// Both action routes extend the schedule path with {actionId}, which ActionSettings and
    /// ScheduleAction fill after {id}.
    /// </summary>
    public const string InstanceActionSettings = "/api/instances/{id}/schedule/{actionId}/settings";

    public const string ActionKinds = "/api/action-kinds";

    public const string InstanceScheduleAction = "/api/instances/{id}/schedule/{actionId}";
    public const string Profiles = "/api/profiles";
    /// <summary>
    /// ProfileById is filled from a profile Guid through ProfileOf, whereas InstanceProfile is
    /// filled from an instance id through Profile. Both use the same {id} placeholder for different
    /// kinds of key.
    /// </summary>
    public const string ProfileById = "/api/profiles/{id}";
    public const string InstanceProfile = "/api/instances/{id}/profile";
    /// <summary>
    /// The developer routes come in pairs of a recognize route and a saved-tests route. Each route
    /// has a builder of the same name further down that fills only {id}.
    /// </summary>
    public const string InstanceIdentifyInventoryRune = "/api/instances/{id}/developer/identify-inventory-rune";

    /// <summary>Saved inventory-rune test cases.</summary>
    public const string InstanceInventoryRuneTests = "/api/instances/{id}/developer/inventory-rune-tests";

    /// <summary>Recognize a captured reward.</summary>
    public const string InstanceRecognizeReward = "/api/instances/{id}/developer/recognize-reward";

    /// <summary>Saved reward test cases.</summary>
    public const string InstanceRewardTests = "/api/instances/{id}/developer/reward-tests";

    /// <summary>Recognize a currency amount.</summary>
    public const string InstanceRecognizeCurrency = "/api/instances/{id}/developer/recognize-currency";

    /// <summary>Saved currency test cases.</summary>
    public const string InstanceCurrencyTests = "/api/instances/{id}/developer/currency-tests";

    /// <summary>Recognize the repeat battle state.</summary>
    public const string InstanceRecognizeRepeatBattle = "/api/instances/{id}/developer/recognize-repeat-battle";

    /// <summary>Saved repeat-battle test cases.</summary>
    public const string InstanceRepeatBattleTests = "/api/instances/{id}/developer/repeat-battle-tests";

    /// <summary>Recognize the energy count.</summary>
    public const string InstanceRecognizeEnergy = "/api/instances/{id}/developer/recognize-energy";

    /// <summary>Saved energy test cases.</summary>
    public const string InstanceEnergyTests = "/api/instances/{id}/developer/energy-tests";

    /// <summary>Recognize a price.</summary>
    public const string InstanceRecognizePrice = "/api/instances/{id}/developer/recognize-price";

    /// <summary>Saved price test cases.</summary>
    public const string InstancePriceTests = "/api/instances/{id}/developer/price-tests";

    /// <summary>Recognize the Arena Glory label.</summary>
    public const string InstanceRecognizeArenaGlory = "/api/instances/{id}/developer/recognize-arena-glory";

    /// <summary>Saved Arena Glory test cases.</summary>
    public const string InstanceArenaGloryTests = "/api/instances/{id}/developer/arena-glory-tests";
    /// <summary>
    /// EventPackOf, EventPackSampleOf and EventPackSamplesOf fill {packId} without escaping, so a
    /// pack id must already be a valid single path segment.
    /// </summary>
    public const string EventPacks = "/api/event-packs";
    public const string EventPack = "/api/event-packs/{packId}";

    public const string EventPackNews = "/api/event-pack-news";

    /// <summary>One event-pack sample file.</summary>
    public const string EventPackSample = "/api/event-packs/{packId}/samples/{file}";

    /// <summary>The event pack's sample list.</summary>
    public const string EventPackSamples = "/api/event-packs/{packId}/samples";

    /// <summary>
    /// These two are instance routes, filled through EventPackFind and EventPackRun.
    /// </summary>
    public const string InstanceEventPackFind = "/api/instances/{id}/developer/event-pack-find";
    public const string InstanceEventPackRun = "/api/instances/{id}/developer/event-pack-run";
    public static string EventPackOf(string packId) => EventPack.Replace("{packId}", packId);

    /// <summary>
    /// Both values go in verbatim, with the pack id substituted first, so each must already be a
    /// single URL-safe segment.
    /// </summary>
    public static string EventPackSampleOf(string packId, string file) =>
        EventPackSample.Replace("{packId}", packId).Replace("{file}", file);

    public static string EventPackSamplesOf(string packId) => EventPackSamples.Replace("{packId}", packId);

    public static string EventPackFind(string id) => InstanceEventPackFind.Replace("{id}", id);

    public static string EventPackRun(string id) => InstanceEventPackRun.Replace("{id}", id);

    /// <summary>
    /// Mat-sample routes address a sample by name. MatSample and MatSampleImageOf escape that name
    /// before inserting it.
    /// </summary>
    public const string MatSamples = "/api/developer/mat-samples";

    /// <summary>One named mat sample.</summary>
    public const string MatSampleByName = "/api/developer/mat-samples/{name}";

    /// <summary>A named mat sample's image.</summary>
    public const string MatSampleImage = "/api/developer/mat-samples/{name}/image";

    public const string MatSampleFolders = "/api/developer/mat-sample-folders";

    public const string InstanceMatSampleFind = "/api/instances/{id}/developer/mat-sample-find";
    /// <summary>
    /// The instance id is inserted as given here, unlike the name in the two builders below.
    /// </summary>
    public static string MatSampleFind(string id) => InstanceMatSampleFind.Replace("{id}", id);

    /// <summary>
    /// Uri.EscapeDataString percent-encodes everything outside the unreserved characters, so a name
    /// like "a b/c" becomes a%20b%2Fc and stays one path segment.
    /// </summary>
    public static string MatSample(string name) => MatSampleByName.Replace("{name}", Uri.EscapeDataString(name));

    public static string MatSampleImageOf(string name) => MatSampleImage.Replace("{name}", Uri.EscapeDataString(name));

    public const string Devices = "/api/devices";

    public const string DevicesRefresh = "/api/devices/refresh";

    /// <summary>
    /// The emulator builders below escape the emulator id, which the instance builders do not do
    /// with instance ids.
    /// </summary>
    public const string Emulators = "/api/emulators";

    public const string EmulatorStart = "/api/emulators/{id}/start";
    public const string EmulatorStop = "/api/emulators/{id}/stop";

    public const string EmulatorFixSettings = "/api/emulators/{id}/fix-settings";
    /// <summary>
    /// EmulatorsEnableAdb has no placeholder and is used as it stands.
    /// </summary>
    public const string EmulatorsEnableAdb = "/api/emulators/enable-adb";

    /// <summary>
    /// Instance builders such as Start and Stop insert the id verbatim, so callers must pass an id
    /// that is already a valid path segment.
    /// </summary>
    public static string Start(string id) => InstanceStart.Replace("{id}", id);
    /// <summary>
    /// Emulator ids are escaped, so an id such as "emu 1" yields /api/emulators/emu%201/start.
    /// </summary>
    public static string StartEmulator(string id) => EmulatorStart.Replace("{id}", Uri.EscapeDataString(id));
    public static string StopEmulator(string id) => EmulatorStop.Replace("{id}", Uri.EscapeDataString(id));
    /// <summary>
    /// The preset goes into the query through its default ToString after the escaped id, and the
    /// preset text itself is not escaped.
    /// </summary>
    public static string FixEmulatorSettings(string id, EmulatorPreset preset) =>
        $"{EmulatorFixSettings.Replace("{id}", Uri.EscapeDataString(id))}?preset={preset}";
    public static string Stop(string id) => InstanceStop.Replace("{id}", id);
    public static string Profile(string id) => InstanceProfile.Replace("{id}", id);
    /// <summary>
    /// Guid.ToString() gives the default hyphenated 36-character form, so the path is
    /// /api/profiles/ followed by that text.
    /// </summary>
    public static string ProfileOf(Guid id) => ProfileById.Replace("{id}", id.ToString());
    public static string Reconnect(string id) => InstanceReconnect.Replace("{id}", id);

    /// <summary>
    /// fromUsn is always sent and defaults to 0. lastActions and maxSteps are appended only when
    /// positive, so zero or a negative value leaves them out of the query. For example, Logs("x",
    /// 5, 0, 10) returns /api/instances/x/logs?fromUsn=5&amp;maxSteps=10.
    /// </summary>
    public static string Logs(string id, ulong fromUsn = 0, int lastActions = 0, int maxSteps = 0)
    {
        var url = $"{InstanceLogs.Replace("{id}", id)}?fromUsn={fromUsn}";
        if (lastActions > 0) url += $"&lastActions={lastActions}";
        if (maxSteps > 0) url += $"&maxSteps={maxSteps}";
        return url;
    }
    public static string Screenshot(string id) => InstanceScreenshot.Replace("{id}", id);
    public static string ScreenshotSpeed(string id) => InstanceScreenshotSpeed.Replace("{id}", id);
    /// <summary>
    /// Each developer builder below fills only {id} in its matching template.
    /// </summary>
    public static string IdentifyInventoryRune(string id) => InstanceIdentifyInventoryRune.Replace("{id}", id);
    public static string InventoryRuneTests(string id) => InstanceInventoryRuneTests.Replace("{id}", id);
    public static string RecognizeReward(string id) => InstanceRecognizeReward.Replace("{id}", id);
    public static string RewardTests(string id) => InstanceRewardTests.Replace("{id}", id);
    public static string RecognizeCurrency(string id) => InstanceRecognizeCurrency.Replace("{id}", id);
    public static string CurrencyTests(string id) => InstanceCurrencyTests.Replace("{id}", id);
    public static string RecognizeRepeatBattle(string id) => InstanceRecognizeRepeatBattle.Replace("{id}", id);
    public static string RepeatBattleTests(string id) => InstanceRepeatBattleTests.Replace("{id}", id);
    public static string RecognizeEnergy(string id) => InstanceRecognizeEnergy.Replace("{id}", id);
    public static string EnergyTests(string id) => InstanceEnergyTests.Replace("{id}", id);
    public static string RecognizePrice(string id) => InstanceRecognizePrice.Replace("{id}", id);
    public static string PriceTests(string id) => InstancePriceTests.Replace("{id}", id);
    public static string RecognizeArenaGlory(string id) => InstanceRecognizeArenaGlory.Replace("{id}", id);
    public static string ArenaGloryTests(string id) => InstanceArenaGloryTests.Replace("{id}", id);
    /// <summary>
    /// Rewards is also the base for RewardsAfter and RewardsBefore, which append their queries to
    /// its result.
    /// </summary>
    public static string Rewards(string id) => InstanceRewards.Replace("{id}", id);
    public static string DayStats(string id) => InstanceDayStats.Replace("{id}", id);
    public static string Routine(string id) => InstanceRoutine.Replace("{id}", id);
    /// <summary>
    /// {id} is replaced before {kind}, and kind is not escaped.
    /// </summary>
    public static string RoutineItem(string id, string kind) =>
        InstanceRoutineItem.Replace("{id}", id).Replace("{kind}", kind);
    public static string RoutineReset(string id, string kind) =>
        InstanceRoutineReset.Replace("{id}", id).Replace("{kind}", kind);
    public static string RoutineDue(string id, string kind) =>
        InstanceRoutineDue.Replace("{id}", id).Replace("{kind}", kind);
    public static string RoutineDone(string id, string kind) =>
        InstanceRoutineDone.Replace("{id}", id).Replace("{kind}", kind);
    public static string RoutineUndone(string id, string kind) =>
        InstanceRoutineUndone.Replace("{id}", id).Replace("{kind}", kind);
    /// <summary>
    /// days is always sent in the query with no range check here, and this list route has no {date}
    /// segment.
    /// </summary>
    public static string Activity(string id, int days) =>
        $"{InstanceActivity.Replace("{id}", id)}?days={days}";
    /// <summary>
    /// The invariant culture and explicit pattern keep the segment as a four-digit year, two-digit
    /// month and two-digit day whatever the current culture or calendar, matching the {date} slot
    /// in InstanceActivityDay.
    /// </summary>
    public static string ActivityDay(string id, DateOnly date) =>
        InstanceActivityDay.Replace("{id}", id).Replace("{date}", date.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture));
    /// <summary>
    /// Both paging builders start from the Rewards path. RewardsBefore also passes a days count
    /// through unchecked.
    /// </summary>
    public static string RewardsAfter(string id, long afterSeq) => $"{Rewards(id)}?afterSeq={afterSeq}";
    public static string RewardsBefore(string id, long beforeSeq, int days) =>
        $"{Rewards(id)}?beforeSeq={beforeSeq}&days={days}";

    /// <summary>
    /// index defaults to 0 and is always appended, so RewardScreen("x", 7) gives
    /// /api/instances/x/rewards/7/screen?index=0.
    /// </summary>
    public static string RewardScreen(string id, long seq, int index = 0) =>
        $"{InstanceRewardScreen.Replace("{id}", id).Replace("{seq}", seq.ToString())}?index={index}";
    public static string Schedule(string id) => InstanceSchedule.Replace("{id}", id);
    public static string MainFarm(string id) => InstanceMainFarm.Replace("{id}", id);
    /// <summary>
    /// actionId goes in verbatim after the id.
    /// </summary>
    public static string ActionSettings(string id, string actionId) =>
        InstanceActionSettings.Replace("{id}", id).Replace("{actionId}", actionId);
    public static string ScheduleAction(string id, string actionId) =>
        InstanceScheduleAction.Replace("{id}", id).Replace("{actionId}", actionId);
    public static string Telegram(string id) => InstanceTelegram.Replace("{id}", id);
    /// <summary>
    /// Settings inserts kind as given after filling {id}.
    /// </summary>
    public static string Settings(string id, string kind) =>
        InstanceSettings.Replace("{id}", id).Replace("{kind}", kind);
    /// <summary>
    /// The filter builders fill only {id}. The shared defaults, import and export routes are used
    /// without a builder.
    /// </summary>
    public static string ArtifactFilters(string id) => InstanceArtifactFilters.Replace("{id}", id);
    public static string ArtifactFiltersImpact(string id) => InstanceArtifactFiltersImpact.Replace("{id}", id);
    public static string GrindFilters(string id) => InstanceGrindFilters.Replace("{id}", id);
    public static string GrindFiltersImpact(string id) => InstanceGrindFiltersImpact.Replace("{id}", id);
    public static string RuneFilters(string id) => InstanceRuneFilters.Replace("{id}", id);
    public static string RuneProfiles(string id) => InstanceRuneProfiles.Replace("{id}", id);
    /// <summary>
    /// mode is inserted as given, after the id.
    /// </summary>
    public static string RtaMonsters(string id, string mode) => InstanceRtaMonsters
        .Replace("{id}", id)
        .Replace("{mode}", mode);
    public static string RtaMonsterLeaders(string id, string mode) => InstanceRtaMonsterLeaders
        .Replace("{id}", id)
        .Replace("{mode}", mode);
    /// <summary>
    /// RuneFiltersImpact follows the same single-{id} pattern as the other filter builders.
    /// </summary>
    public static string RuneFiltersImpact(string id) => InstanceRuneFiltersImpact.Replace("{id}", id);
}
