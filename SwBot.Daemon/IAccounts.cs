using SwBot.Core.Licensing;
using SwBot.Model;

namespace SwBot.Daemon;

/// <summary>
/// Where the daemon's accounts are checked: the licence server, or developer mode's own.
/// </summary>
public interface IAccounts
{
    /// <summary>A user of this machine, not signed in yet.</summary>
    CUser NewUser();

    /// <summary>Signs in with what was saved; null when nothing is.</summary>
    LoginAttempt? LogInWithSaved(CUser user);

    LoginAttempt LogIn(CUser user, string nickname, string password);

    RegistrationAttempt Register(string nickname, string password);

    /// <summary>Forgets the saved sign-in.</summary>
    void Forget();
}
