/*
 * Immutable log step records, and a page record holding a read-only list of them.
 */
using System;
using System.Collections.Generic;

namespace SwBot.Daemon.Contracts;

public sealed record LogStepDto(
    ulong Id,
    ulong ActionId,
    string Action,
    ulong Usn,
    LogStatus Status,
    string Message,
    DateTime Time);

public sealed record LogPageDto(ulong TopUsn, IReadOnlyList<LogStepDto> Steps, string Epoch = "");
