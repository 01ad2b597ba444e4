namespace SwBot.Daemon.Contracts;

/// <summary>
/// Регистрация: ник + пароль.
/// </summary>
public sealed record RegisterRequest(string Nickname, string Password);
