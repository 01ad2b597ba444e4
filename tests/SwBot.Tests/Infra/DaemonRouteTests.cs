using System.Net;
using System.Net.Http.Json;
using SwBot.Daemon;
using SwBot.Daemon.Contracts;

namespace SwBot.Tests.Infra;

/// <summary>
/// The daemon's own start and routes, through its Program.
/// </summary>
[Collection("AppPaths")]
public class DaemonRouteTests : DeveloperRouteTests
{
    static async Task<DaemonDto> StateAfterStart(HttpClient client)
    {
        for (var i = 0; ; i++)
        {
            var daemon = (await client.GetFromJsonAsync<DaemonDto>(ApiRoutes.Daemon, Json))!;
            if (daemon.State != DaemonState.Starting || i == 100)
                return daemon;
            await Task.Delay(100);
        }
    }

    [Fact]
    public async Task Developer_mode_starts_running_and_opens_the_developer_tools()
    {
        var client = Client;
        var daemon = await StateAfterStart(client);
        Assert.Equal(DaemonState.Running, daemon.State);
        Assert.True(daemon.Developer);
        Assert.Equal("developer", daemon.Account);
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/api/developer/mat-samples")).StatusCode);
    }

    [Fact]
    public async Task Normal_mode_is_refused_by_the_licence_server_and_hides_the_developer_tools()
    {
        Settings["Daemon:Developer"] = "false";
        var client = Client;
        Assert.Equal(DaemonState.NeedsLogin, (await StateAfterStart(client)).State);

        var login = await client.PostAsJsonAsync(ApiRoutes.AuthLogin, new LoginRequest("player", "secret1"));
        Assert.Equal(HttpStatusCode.BadGateway, login.StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync(ApiRoutes.AuthRegister, new RegisterRequest("p", "secret1"))).StatusCode);
        Assert.Equal(HttpStatusCode.BadGateway, (await client.PostAsJsonAsync(ApiRoutes.AuthRegister, new RegisterRequest("player", "secret1"))).StatusCode);
        Assert.Equal(DaemonState.NeedsLogin, (await StateAfterStart(client)).State);
        Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync("/api/developer/mat-samples")).StatusCode);
    }

    [Fact]
    public async Task The_token_opens_a_session_cookie_until_logout()
    {
        var client = Factory.CreateClient();
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync(ApiRoutes.Daemon)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.PostAsJsonAsync(ApiRoutes.AuthSession, new SessionRequest("wrong-token-of-16"))).StatusCode);

        Assert.Equal(HttpStatusCode.NoContent, (await client.PostAsJsonAsync(ApiRoutes.AuthSession, new SessionRequest(Token))).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync(ApiRoutes.Daemon)).StatusCode);

        Assert.Equal(HttpStatusCode.NoContent, (await client.PostAsync(ApiRoutes.AuthLogout, null)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync(ApiRoutes.Daemon)).StatusCode);
    }

    [Fact]
    public async Task Only_loopback_hosts_are_answered_until_the_network_is_let_in()
    {
        var client = Client;
        var outside = () => client.SendAsync(new HttpRequestMessage(HttpMethod.Get, ApiRoutes.Daemon) { Headers = { Host = "192.168.1.20" } });
        Assert.Equal(HttpStatusCode.BadRequest, (await outside()).StatusCode);

        var put = await client.PutAsJsonAsync(ApiRoutes.DaemonSettings, new DaemonSettingsRequest(true));
        Assert.True((await put.Content.ReadFromJsonAsync<DaemonSettingsDto>(Json))!.ListenOnNetwork);
        Assert.Equal(HttpStatusCode.OK, (await outside()).StatusCode);

        await client.PutAsJsonAsync(ApiRoutes.DaemonSettings, new DaemonSettingsRequest(false));
        Assert.Equal(HttpStatusCode.BadRequest, (await outside()).StatusCode);
        Assert.Equal(HttpStatusCode.Conflict, (await client.PostAsync(ApiRoutes.DaemonUpdateCheck, null)).StatusCode);
    }
}
