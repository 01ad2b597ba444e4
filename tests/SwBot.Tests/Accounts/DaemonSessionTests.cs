/*
 * Tests how DaemonSession behaves when the licence server refuses every call: the start with a
 * saved login, a sign-in, a registration and an account switch all leave the daemon in NeedsLogin
 * with no host. The constructor points AppPaths.LocalApplicationFolder at a fresh temp folder
 * before building the session, so no login saved elsewhere is read. The AppPaths collection keeps
 * these tests apart from others that set the same static. NoHost throws on any call, so a test
 * that reached a host start would fail.
 */
using Microsoft.Extensions.Logging.Abstractions;
using SwBot.Core.Hosting;
using SwBot.Core.Paths;
using SwBot.Daemon;
using SwBot.Daemon.Contracts;
using SwBot.Model;

namespace SwBot.Tests.Accounts;

/// <summary>
/// The daemon's sign-in through ServerAccounts, against the licence server stand-in.
/// </summary>
[Collection("AppPaths")]
public class DaemonSessionTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own temp folder, deleted with its contents in Dispose.
    /// </summary>
    readonly string _folder = Directory.CreateTempSubdirectory("swbot-session").FullName;
    readonly DaemonRuntime _runtime = new();
    readonly DaemonSession _session;

    public DaemonSessionTests()
    {
        AppPaths.LocalApplicationFolder = _folder;
        _session = new(_runtime, new ServerAccounts(), new NoHost(), null!, null!, NullLogger<DaemonSession>.Instance);
    }

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public void The_licence_server_refuses_and_the_daemon_waits_for_a_sign_in()
    {
        // StartWithSavedLogin has to run first; the second test shows that a LogIn before it is
        // answered Starting.
        _session.StartWithSavedLogin();
        Assert.Equal(DaemonState.NeedsLogin, _runtime.State);

        Assert.Equal(LoginOutcomeKind.Unreachable, _session.LogIn("player", "secret1").Kind);
        Assert.Equal(DaemonState.NeedsLogin, _runtime.State);
        Assert.Null(_runtime.Host);

        // "p" fails the nickname rules and is answered Invalid, while "player" passes them,
        // reaches the server and is answered Unreachable.
        Assert.Equal(RegisterOutcomeKind.Invalid, _session.Register("p", "secret1").Kind);
        Assert.Equal(RegisterOutcomeKind.Unreachable, _session.Register("player", "secret1").Kind);
        // SwitchAccount returns true even with nobody signed in, and the state stays NeedsLogin.
        Assert.True(_session.SwitchAccount());
        Assert.Equal(DaemonState.NeedsLogin, _runtime.State);
    }

    [Fact]
    public void A_sign_in_before_the_start_ran_is_asked_to_wait() =>
        Assert.Equal(LoginOutcomeKind.Starting, _session.LogIn("player", "secret1").Kind);

    /// <summary>No host is ever started here.</summary>
    sealed class NoHost : IHostStarter
    {
        public BotHost Start(CUser user) => throw new InvalidOperationException();
        public void Stop(BotHost host) => throw new InvalidOperationException();
    }
}
