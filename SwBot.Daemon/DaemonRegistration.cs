using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace SwBot.Daemon;

/// <summary>
/// Advertises the daemon once its port is known (port 0 asks the OS for a free one, so it is not
/// knowable any earlier): writes <c>daemon.json</c> and tells the user where to open the web UI.
///
/// Two kinds of links whenever it listens on the network: this machine, which is what the browser
/// opener uses, and every other address in <see cref="NetworkAddresses"/>, with the token in the
/// fragment of each one.
/// </summary>
public sealed class DaemonRegistration : IHostedService
{
    private readonly IHostApplicationLifetime _lifetime;
    private readonly IServer _server;
    private readonly DaemonFiles _files;
    private readonly DaemonToken _token;
    private readonly DaemonSettings _settings;
    private readonly ILogger _logger;
    private readonly IBrowserOpener? _browser;

    public DaemonRegistration(IHostApplicationLifetime lifetime,
        IServer server,
        DaemonFiles files,
        DaemonToken token,
        DaemonSettings settings,
        ILogger<DaemonRegistration> logger,
        IBrowserOpener? browser = null)
    {
        _browser = browser;
        _lifetime = lifetime;
        _server = server;
        _files = files;
        _token = token;
        _settings = settings;
        _logger = logger;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        // The server's addresses, and with port 0 its real port, only exist once it is bound, so
        // the work waits for ApplicationStarted. StartAsync runs earlier than that.
        _lifetime.ApplicationStarted.Register(Register);
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    /// <summary>
    /// Checks the server is bound only to a local interface.
    /// </summary>
    private static bool IsLoopback(string address) =>
        address.Contains("//127.0.0.1:") || address.Contains("//localhost:") ||
        address.Contains("//[::1]:");

    private void PrintNetworkLinks(int port)
    {
        // The token sits in the fragment, which a browser keeps to itself and never sends in the
        // request.
        foreach (var ip in NetworkAddresses.Local())
            Console.WriteLine($"From another PC of the network: http://{ip}:{port}/#token={_token.Value}");
    }

    private void Register()
    {
        try
        {
            var first = _server.Features.Get<IServerAddressesFeature>()?.Addresses.FirstOrDefault();
            if (first is null || !int.TryParse(first[(first.LastIndexOf(':') + 1)..].TrimEnd('/'), out var port))
                return;

            _files.Write(new DaemonInfo(port, _token.Value, Environment.ProcessId,
                SwBot.Core.Services.SwBotServices.Version.ToString()));

            var localLink = $"http://127.0.0.1:{port}/#token={_token.Value}";
            Console.WriteLine("Open the web UI: " + localLink);
            _browser?.Open(localLink);

            // A wildcard or network bind is not loopback, so links for the other machines are
            // printed as well.
            if (!IsLoopback(first))
                PrintNetworkLinks(port);

            // Later toggles reprint with the port bound now. The handler stays attached for the
            // daemon's life.
            _settings.Changed += (_, _) =>
            {
                if (_settings.ListenOnNetwork)
                    PrintNetworkLinks(port);
                else
                    Console.WriteLine("The daemon is for this PC only now.");
            };
        }
        catch (Exception error)
        {
            // Any failure only logs. The daemon keeps serving, but nothing after the failing step
            // happens, daemon.json included.
            _logger.LogError(error, "Can not write {File}.", "daemon.json");
        }
    }
}
