/*
 * Signs the daemon into an account and out of it, with every path serialised under one private
 * lock. Each sign-in path builds a new user through IAccounts and hands the attempt to Begin.
 * Those paths are saved credentials, a nickname and password, or a fresh registration that then
 * signs in. Begin maps the server's answer to a LoginOutcome and, on success, starts a host,
 * records it in DaemonRuntime as running and passes its devices to DaemonApi.OpenConnected. The
 * runtime's Host is the shared state: while one is set, LogIn only compares credentials and
 * Register refuses. SwitchAccount and Release both stop the running host, but only SwitchAccount
 * also forgets the saved login and clears the runtime.
 */
using System.Text;
using Microsoft.Extensions.Logging;
using SwBot.Core.Hosting;
using SwBot.Core.Licensing;
using SwBot.Daemon.Contracts;
using SwBot.Model;
using SwBot.Model.Enums;

namespace SwBot.Daemon;

/// <summary>
/// Begin produces every kind here except Starting, which LogIn returns on its own while the runtime
/// is still starting.
/// </summary>
public enum LoginOutcomeKind
{
    Ok,
    WrongCredentials,
    Unreachable,
    Starting,
    Refused,
    Failed
}

/// <summary>
/// Message is null for Ok and WrongCredentials; every other kind carries text meant for the user.
/// </summary>
public sealed record LoginOutcome(LoginOutcomeKind Kind, string? Message = null);

/// <summary>
/// Registered carries the sign-in that followed it in Login, and SecondAccount carries the
/// machine's existing nickname in Nickname.
/// </summary>
public enum RegisterOutcomeKind
{
    Registered,
    Unreachable,
    NicknameTaken,
    SecondAccount,
    Invalid,
    Starting
}

public sealed record RegisterOutcome(RegisterOutcomeKind Kind, string? Message = null,
    string? Nickname = null, LoginOutcome? Login = null);

/// <summary>
/// The daemon's working session: signing in and out, under one lock for both.
///
/// Whatever account it ends up with behind <see cref="DaemonRuntime.Host"/> came through here.
/// </summary>
public sealed class DaemonSession
{
    /// <summary>
    /// A Monitor lock is re-entrant, which is what lets Register call LogIn while already holding
    /// it.
    /// </summary>
    private readonly object _lock = new();
    private readonly DaemonRuntime _runtime;
    private readonly IAccounts _accounts;
    private readonly IHostStarter _starter;
    private readonly IBots _bots;
    private readonly IProfiles _profiles;
    private readonly ILogger _logger;

    public DaemonSession(DaemonRuntime runtime,
        IAccounts accounts,
        IHostStarter starter,
        IBots bots,
        IProfiles profiles,
        ILogger<DaemonSession> logger)
    {
        _runtime = runtime;
        _accounts = accounts;
        _starter = starter;
        _bots = bots;
        _profiles = profiles;
        _logger = logger;
    }

    /// <summary>
    /// Starts under the account this machine was last used with, if its credentials were saved.
    /// </summary>
    public void StartWithSavedLogin()
    {
        lock (_lock)
        {
            var user = _accounts.NewUser();
            var attempt = _accounts.LogInWithSaved(user);
            // A null attempt means no saved credentials, so nothing is sent to the server and the
            // daemon waits for a manual sign-in.
            if (attempt is null)
            {
                _runtime.SetNeedsLogin("There are no saved credentials: sign in with your SW Bot account.");
                return;
            }

            // Wrong saved credentials send the user back to the sign-in form, while any other
            // non-Ok outcome marks the daemon Failed. Ok needs nothing more, because Begin has
            // already set the runtime running.
            var outcome = Begin(user, attempt);
            if (outcome.Kind == LoginOutcomeKind.WrongCredentials)
                _runtime.SetNeedsLogin("The saved login was refused: the nickname or the password is wrong. Sign in again.");
            else if (outcome.Kind != LoginOutcomeKind.Ok)
                _runtime.SetFailed(outcome.Message ?? outcome.Kind.ToString());
        }
    }

    public LoginOutcome LogIn(string nickname, string password)
    {
        lock (_lock)
        {
            // No second host is ever started here: the answer only says whether these credentials
            // match the account already running.
            if (_runtime.Host is { } signedIn)
            {
                return Matches(signedIn.User, nickname, password)
                    ? new(LoginOutcomeKind.Ok)
                    : new(LoginOutcomeKind.WrongCredentials);
            }

            // While the runtime is Starting, nothing is sent to the server.
            if (_runtime.State == DaemonState.Starting)
                return new(LoginOutcomeKind.Starting, "The bot is still starting, try again in a moment.");

            var user = _accounts.NewUser();
            var outcome = Begin(user, _accounts.LogIn(user, nickname, password));
            // Only a failed host start marks the whole daemon Failed. Wrong credentials, refusals
            // and an unreachable server go back to the caller and leave the state as it was.
            if (outcome.Kind == LoginOutcomeKind.Failed)
                _runtime.SetFailed(outcome.Message ?? outcome.Kind.ToString());
            return outcome;
        }
    }

    public RegisterOutcome Register(string nickname, string password)
    {
        lock (_lock)
        {
            // A running host blocks sign-up outright, whatever the nickname.
            if (_runtime.Host is not null)
                return new(RegisterOutcomeKind.Invalid,
                    "The bot already works under an account: sign in with it, or change the account first.");

            if (_runtime.State == DaemonState.Starting)
                return new(RegisterOutcomeKind.Starting, "The bot is still starting, try again in a moment.");

            // Local rules are checked before the server is contacted, so an invalid nickname or
            // password is answered without any request.
            var problem = NewAccountRules.Check(nickname, password);
            if (problem != AccountProblem.None)
                return new(RegisterOutcomeKind.Invalid, NewAccountRules.Describe(problem));

            var attempt = _accounts.Register(nickname, password);
            if (attempt.ConnectionFailed)
                return new(RegisterOutcomeKind.Unreachable, "Can not reach the server: " + attempt.Error?.Message);

            // Any status other than Created or SecondUser is reported as a taken nickname.
            switch (attempt.Status.Value)
            {
                // The nested LogIn re-enters _lock on the same thread. Since Host is still null
                // and State is not Starting, it goes on to a real sign-in and returns that
                // outcome.
                case NewUserResult.Created:
                {
                    _logger.LogInformation("Registered {Account}.", nickname);
                    // Under it, right away: the sign-up form is where the credentials were asked
                    // for, so signing in again just to reach the bot would be a pure second round.
                    return new(RegisterOutcomeKind.Registered, Login: LogIn(nickname, password));
                }
                // The server says this machine already has an account, and its nickname comes back
                // both in the message and in Nickname.
                case NewUserResult.SecondUser:
                    return new(RegisterOutcomeKind.SecondAccount,
                        "This computer already has an account: " + attempt.ExistingNickname + ".",
                        attempt.ExistingNickname);

                default:
                    return new(RegisterOutcomeKind.NicknameTaken, "This nickname is taken.");
            }
        }
    }

    /// <summary>
    /// Signs out and lets the machine pick its account again: forgets what remembers the login and
    /// stops the bot this daemon ran under it, so the one to start with the new account is not
    /// refused by a checker still reporting the old account as running.
    /// </summary>
    public bool SwitchAccount()
    {
        lock (_lock)
        {
            // Returns false only while starting; in every other state the sign-out goes ahead.
            if (_runtime.State == DaemonState.Starting)
                return false;

            // Forget runs before the stop, and SetSignedOut sits in finally. So even if stopping
            // throws, the saved login is gone and the runtime drops the host, while the exception
            // still reaches the caller.
            _accounts.Forget();

            try
            {
                if (_runtime.Host is { } running)
                    _starter.Stop(running);
            }
            finally
            {
                _runtime.SetSignedOut("Signed out: sign in with the SW Bot account the bot should work under.");
            }

            return true;
        }
    }

    /// <summary>
    /// Gives this daemon's account back: stops the bot it was running under, so the one taking the
    /// account over is not refused by a checker still reporting the account as running.
    /// </summary>
    public void Release()
    {
        lock (_lock)
        {
            // Unlike SwitchAccount, this leaves the runtime's Host, its state and the saved login
            // in place; only the running bot is stopped.
            if (_runtime.Host is { } running)
                _starter.Stop(running);
        }
    }

    private LoginOutcome Begin(CUser user, LoginAttempt attempt)
    {
        // Status is read only when the connection did not fail.
        if (attempt.ConnectionFailed)
            return new(LoginOutcomeKind.Unreachable, "Can not reach the server: " + attempt.Error?.Message);

        switch (attempt.Status.Value)
        {
            // An expired license is logged and then handled exactly like Ok, so the host is
            // started anyway.
            case LoginResult.LicenseExpired:
                _logger.LogWarning("The license of {Account} is expired: the bot starts, but the farms stay stopped until it is renewed.",
                    user.Nickname);
                goto case LoginResult.Ok;

            case LoginResult.WrongCredentials:
                return new(LoginOutcomeKind.WrongCredentials);

            case LoginResult.HardwareMismatch:
                return new(LoginOutcomeKind.Refused, "The account is bound to another computer.");

            case LoginResult.AlreadyRunning:
            case LoginResult.AlreadyRegisteredByAnotherMonitor:
                return new(LoginOutcomeKind.Refused,
                    "The bot of this account is already running (another daemon or Launcher, maybe on another computer).");

            // The position of this default among the cases does not matter. Every result not named
            // here is refused, with its status in the message.
            default:
                return new(LoginOutcomeKind.Refused, $"The server refused the login: {attempt.Status}.");

            case LoginResult.Ok:
                try
                {
                    // If Start throws, the runtime is not touched here; the outcome is Failed and
                    // the caller decides what state to set.
                    var host = _starter.Start(user);
                    _runtime.SetRunning(host);

                    DaemonApi.OpenConnected(_bots, _profiles, host.Devices.Devices, _logger);
                    return new(LoginOutcomeKind.Ok);
                }
                catch (Exception error)
                {
                    _logger.LogError(error, "The daemon could not start.");
                    return new(LoginOutcomeKind.Failed, error.Message);
                }
        }
    }

    /// <summary>
    /// The nickname is compared after trimming the input, ignoring case. The password is hashed
    /// with HashSha512 and compared in constant time with the stored hash, and a null stored hash
    /// is compared as empty bytes.
    /// </summary>
    private static bool Matches(CUser user, string nickname, string password)
    {
        var nicknameMatches = string.Equals(user.Nickname, nickname.Trim(), StringComparison.OrdinalIgnoreCase);
        var passwordMatches = System.Security.Cryptography.CryptographicOperations.FixedTimeEquals(
            Encoding.UTF8.GetBytes(GarneRia.Common.Security.HashsCore.HashSha512(password)),
            Encoding.UTF8.GetBytes(user.PasswordHash ?? string.Empty));

        // The non-short-circuit & makes both comparisons run whichever one fails.
        return nicknameMatches & passwordMatches;
    }
}
