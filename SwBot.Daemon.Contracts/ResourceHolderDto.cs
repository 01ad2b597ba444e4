using System;

namespace SwBot.Daemon.Contracts;

/// <summary>
/// Один держатель ресурсов процесса демона.
/// </summary>
/// <param name="Name">Имя держателя.</param>
/// <param name="Pid">PID процесса.</param>
/// <param name="CommitBytes">Зафиксированная память (коммит), байт.</param>
/// <param name="RamBytes">Рабочий набор (RAM), байт.</param>
/// <param name="Handles">Число дескрипторов.</param>
/// <param name="GrowthBytes">Прирост коммита, байт.</param>
/// <param name="IsOurs">true — свои сборки.</param>
/// <param name="Count">Счётчик.</param>
public sealed record ResourceHolderDto(
    string Name,
    int Pid,
    long CommitBytes,
    long RamBytes,
    int Handles,
    long? GrowthBytes,
    bool IsOurs,
    int Count);

/// <summary>
/// Точка тренда зафиксированной памяти.
/// </summary>
/// <param name="AtUtc">Момент (UTC) замера.</param>
/// <param name="CommitBytes">Зафиксированная память (коммит), байт.</param>
public sealed record ResourcePointDto(
    DateTime AtUtc,
    long CommitBytes);
