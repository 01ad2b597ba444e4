using System;

namespace SwBot.Daemon.Contracts;

/// <summary>
/// Создание профиля. Если CopyFromId заполнен — копирование содержимого указанного профиля;
/// иначе — пустой профиль с именем Name.
/// </summary>
public sealed record CreateProfileRequest(string Name, Guid? CopyFromId);
