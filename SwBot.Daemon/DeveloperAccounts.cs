/*
 * Implements IAccounts without checking anything: both login methods ignore their arguments and
 * return one shared attempt, registration returns a default result with two nulls, and Forget does
 * nothing.
 */
using SwBot.Core.Licensing;
using SwBot.Model;
using SwBot.Model.Enums;

namespace SwBot.Daemon;

/// <summary>
/// The accounts of developer mode: every login and every registration succeeds.
/// </summary>
public sealed class DeveloperAccounts : IAccounts
{
    /// <summary>
    /// Built once and returned by both login methods.
    /// </summary>
    private static readonly LoginAttempt Accepted = new(LoginResult.Default, null);

    public CUser NewUser()
    {
        CUser user = LoginService.NewManagerUser();
        user.Nickname = "developer";
        return user;
    }

    public LoginAttempt LogInWithSaved(CUser user) => Accepted;

    public LoginAttempt LogIn(CUser user, string nickname, string password) => Accepted;

    public RegistrationAttempt Register(string nickname, string password)
        => new(NewUserResult.Default, null, null);

    public void Forget()
    {
    }
}
