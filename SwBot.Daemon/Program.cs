using GarneRia.Engine.Device;
using GarneRia.Common;
using SwBot.Core.Paths;
using SwBot.Core.Resources;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http.Json;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.FileProviders;
using SwBot.Core.EventPacks;
using SwBot.Core.Settings;
using SwBot.Daemon;
using SwBot.Daemon.Player;
using SwBot.Daemon.Updating;
using Microsoft.Extensions.Options;
using System.Text.Json.Serialization;
using Scalar.AspNetCore;

// Runs first so Velopack's install and update hooks act before the host is built; a downloaded
// update is not applied at startup by itself.
Velopack.VelopackApp.Build()
    .SetAutoApplyOnStartup(false)
    .Run();

var builder = WebApplication.CreateBuilder(args);

var mode = DeveloperMode.From(builder.Configuration);
if (mode.IsOn)
{
    DeveloperMode.Prepare();
}

var updates = new VelopackUpdates(builder.Configuration["Daemon:UpdateUrl"]
    ?? SDownloads.VelopackUri.ToString());

// Whether a browser is opened on the daemon: `Daemon:OpenBrowser` decides, or else
// an installed copy running with a display.
var openBrowser = BrowserOpener.ShouldOpen(
    builder.Configuration["Daemon:OpenBrowser"],
    installed: updates.IsInstalled,
    BrowserOpener.HasDisplay());

var directory = builder.Configuration["Daemon:Directory"]
    ?? (mode.IsOn ? DeveloperMode.Folder : AppPaths.LocalApplicationFolder);
// Held by `using` for the whole run, so the directory stays locked until the process exits; a
// second daemon on the same directory gets null.
using var files = DaemonFiles.TryLock(directory);
if (files is null)
{
    Console.Error.WriteLine(DaemonFiles.DescribeRunning(directory));

    // Another daemon already holds this directory: starting this one again brings
    // that one forward by opening the browser on it, unless `Daemon:OpenBrowser`
    // turns that off.
    var running = DaemonFiles.Read(directory);
    if (openBrowser && running is not null)
    {
        // The token goes in the fragment, which the browser keeps to itself and never sends in the
        // request.
        new BrowserOpener().Open($"http://127.0.0.1:{running.Port}/#token={running.Token}");
    }
    // A nonzero exit marks that this copy did not start.
    return 1;
}

// Done before anything starts, since the adb server and emulators started later take the priority
// the daemon has.
var priority = ProcessPriority.EnsureNormal();

// A token in the configuration (or the environment) is used as it is. Left unset,
// the daemon makes its own.
var token = builder.Configuration["Daemon:Token"] ?? Environment.GetEnvironmentVariable("SWBOT_TOKEN");
// A whitespace-only token counts as unset and a generated one is used; otherwise the trimmed
// length must reach 16.
if (!string.IsNullOrWhiteSpace(token) && token.Trim().Length < 16)
{
    Console.Error.WriteLine("The access token must be at least 16 characters.");
    return 1;
}

var settings = DaemonSettings.Load(directory);

// Someone setting the address by hand is overriding the settings file, and at
// runtime it stops the toggle from doing anything.
var listensByHand = builder.Configuration["urls"] is not null;
if (!listensByHand)
{
    // Developer mode takes 5781 and the normal daemon 5780, so both can listen at once.
    var listen = new ListenAddress(settings.ListenOnNetwork, mode.IsOn ? DeveloperMode.Port : ListenAddress.DefaultPort);
    // reloadOnChange lets listen.Set move the address at runtime without a restart.
    builder.WebHost.ConfigureKestrel(kestrel => kestrel.Configure(listen.Configuration, reloadOnChange: true));
    settings.Changed += (_, _) => listen.Set(settings.ListenOnNetwork);
}

// Unless the hosts are listed by hand, host filtering is left to UseHostGuard,
// which refuses any host it does not expect.
var hostsByHand = builder.Configuration["AllowedHosts"] is not null;
if (!hostsByHand)
{
    builder.Configuration["AllowedHosts"] = "*";
}

// The web UI comes from `Daemon:WebRoot`, or else from the wwwroot built next to
// the executable.
var webRoot = builder.Configuration["Daemon:WebRoot"];
if (string.IsNullOrEmpty(webRoot))
{
    var built = Path.Combine(AppContext.BaseDirectory, "wwwroot");
    if (Directory.Exists(built)) webRoot = built;
}
if (!string.IsNullOrEmpty(webRoot))
{
    builder.Environment.WebRootPath = webRoot;
    builder.Environment.WebRootFileProvider = new PhysicalFileProvider(webRoot);
}

// Lets the services take 90 seconds instead of 30 to finish when the process is
// stopped.
builder.Services.Configure<HostOptions>(options => options.ShutdownTimeout = TimeSpan.FromSeconds(90));

// Enums cross the wire as their names.
builder.Services.Configure<JsonOptions>(options => options.SerializerOptions.Converters.Add(new JsonStringEnumConverter()));

builder.Services.AddSingleton(files);
builder.Services.AddSingleton(settings);
builder.Services.AddSingleton(mode);
builder.Services.AddSingleton(new SessionStore(directory));
builder.Services.AddSingleton(string.IsNullOrWhiteSpace(token) ? DaemonToken.Generate() : new DaemonToken(token.Trim()));
builder.Services.AddSingleton<DaemonRuntime>();
builder.Services.AddSingleton<IBots, HostBots>();
builder.Services.AddSingleton(CEventPackStore.Default);
builder.Services.AddSingleton<IProfiles, DeviceProfiles>();
builder.Services.AddSingleton<IBugReportFiles, DiskBugReportFiles>();
builder.Services.AddSingleton<IDefenderExclusion, DefenderExclusion>();

// In developer mode no emulator instances are discovered.
builder.Services.AddSingleton<IEmulatorInstances>(mode.IsOn
    ? NoEmulatorInstances.Instance
    : EmulatorInstances.ForCurrentPlatform(builder.Configuration["Daemon:BlueStacks"]));
builder.Services.AddSingleton<EmulatorWatcher>();
builder.Services.AddHostedService<EmulatorWatcherWorker>();
builder.Services.AddSingleton(new ResourceMonitor(
    ResourceProbes.ForCurrentPlatform(),
    Path.Combine(Log.LogDirectoryPath, "Resources.csv"),
    line => Log.Info(line),
    8388608,
    576));
if (mode.IsOn)
{
    builder.Services.AddSingleton<IAccounts, DeveloperAccounts>();
    builder.Services.AddSingleton<IHostStarter, DeveloperHostStarter>();
}
else
{
    builder.Services.AddSingleton<IAccounts, ServerAccounts>();
    builder.Services.AddSingleton<IHostStarter, BotHostStarter>();
    // The monitor is registered in both modes, but it is sampled only outside developer mode.
    builder.Services.AddHostedService<ResourceMonitorWorker>();
}
builder.Services.AddSingleton<IAppUpdates>(updates);
if (openBrowser) builder.Services.AddSingleton<IBrowserOpener, BrowserOpener>();
builder.Services.AddSingleton(sp => new AppUpdater(
    sp.GetRequiredService<IAppUpdates>(),
    sp.GetRequiredService<ILogger<AppUpdater>>(),
    Path.Combine(AppPaths.LocalApplicationFolder, "update-attempt.json")));

// The release notes come through their own named client, with a short timeout.
builder.Services.AddHttpClient("ReleaseNotesSource", client =>
    client.Timeout = TimeSpan.FromSeconds(10));
builder.Services.AddSingleton(sp => new ReleaseNotesSource(
    sp.GetRequiredService<IHttpClientFactory>().CreateClient("ReleaseNotesSource"),
    sp.GetRequiredService<ILogger<ReleaseNotesSource>>()));
builder.Services.AddHostedService<UpdateWorker>();
// The feed of the event packs: `Daemon:EventPackFeed`, else SWBOT_EVENTPACK_FEED; unset, the sync only logs.
CHttpEventPackFeed.Url = builder.Configuration["Daemon:EventPackFeed"] ?? CHttpEventPackFeed.Url;
if (!mode.IsOn) builder.Services.AddHostedService<EventPackSyncWorker>();
builder.Services.AddSingleton<DaemonSession>();
builder.Services.AddSingleton<LoginThrottle>();
builder.Services.AddOpenApi();

builder.Services.AddHostedService<DaemonRegistration>();
builder.Services.AddHostedService<DaemonStartup>();

var app = builder.Build();

// The priority was raised before anything started; it is reported once the
// logger exists.
if (priority is not null)
{
    app.Logger.LogInformation(
        "The daemon was started with the {Priority} priority, raised to normal: the adb server and the emulators started from it get it too",
        priority);
}

// An address or host list set by hand overrides the guard.
if (!listensByHand && !hostsByHand) HostGuard.UseHostGuard(app, settings);

// Must come before UseStaticFiles: it only rewrites a folder request to its index.html, which
// UseStaticFiles then serves.
app.UseDefaultFiles();
app.UseStaticFiles(new StaticFileOptions { OnPrepareResponse = WebCache.Apply });

if (!File.Exists(Path.Combine(app.Environment.WebRootPath ?? "", "index.html")))
{
    Console.WriteLine("The web UI is not built: run 'npm run build' in SwBot.Web. The API can be tried at /scalar/v1 meanwhile.");
}

// Static files are answered before this point, so the UI loads without a token, and every endpoint
// mapped below goes through the check.
app.UseTokenAuth();
app.UseDeveloperGuard();
app.MapAuthApi();
app.MapDaemonApi();
app.MapOpenApi("/openapi/{documentName}.json");
app.MapScalarApiReference(); // the reference says what every call expects

app.Run();

return 0;
