/*
 * Immutable, value-compared record snapshot of one instance's connection, bot, profile and farm
 * state.
 */
using System;

namespace SwBot.Daemon.Contracts;

public sealed record InstanceDto(
    string Id,
    string Serial,
    string Name,
    string? Profile,
    Guid? ProfileId,
    bool IsConnected,
    string? Error,
    bool BotOpened,
    string? BotError,
    FarmStatus Farm,
    CurrentFarmDto? CurrentFarm,
    BotStatusDto? Status,
    bool EmulatorOff);
