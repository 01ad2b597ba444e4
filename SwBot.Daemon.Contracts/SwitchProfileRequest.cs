using System;

namespace SwBot.Daemon.Contracts;

/// <summary>
/// Запрос переключения активного профиля.
/// TakeOver=true — захватить активный профиль у другого процесса и применить указанный.
/// </summary>
public sealed record SwitchProfileRequest(Guid ProfileId, bool TakeOver = false);
