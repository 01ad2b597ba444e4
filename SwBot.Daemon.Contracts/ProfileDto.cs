/*
 * Immutable profile records; UsedBy defaults to null when no user entry is given.
 */
using System;

namespace SwBot.Daemon.Contracts;

public sealed record ProfileUserDto(Guid? InstanceId, string Name, bool IsOpen);

public sealed record ProfileDto(Guid Id, string Name, ProfileUserDto? UsedBy = null);
