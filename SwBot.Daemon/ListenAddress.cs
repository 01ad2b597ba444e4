using Microsoft.Extensions.Configuration;

namespace SwBot.Daemon;

/// <summary>
/// Which network interfaces the daemon answers on.
/// </summary>
internal sealed class ListenAddress
{
    public const int DefaultPort = 5780;

    private const string UrlKey = "Endpoints:Http:Url";
    private readonly int _port;
    private readonly IConfigurationRoot _configuration;

    public ListenAddress(bool onNetwork, int port = DefaultPort)
    {
        _port = port;
        // An in-memory source, so Set can replace the URL later.
        _configuration = new ConfigurationBuilder()
            .AddInMemoryCollection([new KeyValuePair<string, string?>(UrlKey, UrlFor(onNetwork))])
            .Build();
    }

    public IConfiguration Configuration => _configuration;

    /// <summary>Kestrel spells loopback "http://127.0.0.1:5780" and every interface
    ///"http://*:5780".</summary>
    public string UrlFor(bool onNetwork) =>
        onNetwork ? $"http://*:{_port}" : $"http://127.0.0.1:{_port}";

    /// <summary>The endpoints are rebuilt by Kestrel when the configuration changes, so the new value
    ///takes effect without a restart.</summary>
    public void Set(bool onNetwork)
    {
        // The value is written into the providers, and Reload then fires the change token that
        // makes the endpoints rebind.
        _configuration[UrlKey] = UrlFor(onNetwork);
        _configuration.Reload();
    }
}
