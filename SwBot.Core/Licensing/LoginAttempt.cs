using SwBot.Model.Enums;

namespace SwBot.Core.Licensing;

/// <summary>
/// How a sign-in went: the server's answer, or the error that kept it from answering.
/// </summary>
public sealed record LoginAttempt(LoginResult? Status, Exception? Error)
{
    /// <summary>The server was not reached, so there is no answer.</summary>
    public bool ConnectionFailed => Status is null;
}

/// <summary>
/// How a registration went: the server's answer (with the account this machine already has, for
/// <see cref="NewUserResult.SecondUser"/>), or the error that kept it from answering.
/// </summary>
public sealed record RegistrationAttempt(NewUserResult? Status, string? ExistingNickname, Exception? Error)
{
    /// <summary>The server was not reached, so there is no answer.</summary>
    public bool ConnectionFailed => Status is null;
}
