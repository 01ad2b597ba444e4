/*
 * Handles account actions (login with saved or given credentials, registration, forgetting saved
 * credentials) by passing each call to one LoginService held by this object. NewUser differs: it
 * uses a static factory and never touches that instance.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using SwBot.Daemon.Contracts;
using SwBot.Core.Licensing;
using SwBot.Model;

namespace SwBot.Daemon;

/// <summary>
/// Server-side implementation of <see cref="IAccounts"/> that delegates
/// to the licensing <see cref="LoginService"/>.
/// </summary>
public sealed class ServerAccounts : IAccounts
{
    /// <inheritdoc />
    public SwBot.Model.CUser NewUser() => LoginService.NewManagerUser();

    /// <inheritdoc />
    public LoginAttempt LogInWithSaved(SwBot.Model.CUser user)
        => _login.LogInWithSavedCredentials(user);

    /// <inheritdoc />
    public LoginAttempt LogIn(SwBot.Model.CUser user, string nickname, string password)
        => _login.LogIn(user, nickname, password);

    /// <inheritdoc />
    public RegistrationAttempt Register(string nickname, string password)
        => _login.Register(nickname, password);

    /// <inheritdoc />
    public void Forget() => _login.ForgetSavedCredentials();

    /// <summary>
    /// Created with each ServerAccounts and used by all four instance calls, so any state it keeps
    /// is shared between them.
    /// </summary>
    private readonly LoginService _login = new();
}
