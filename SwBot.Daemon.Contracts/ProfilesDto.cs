using System.Collections.Generic;

namespace SwBot.Daemon.Contracts;

/// <summary>Список профилей.</summary>
public sealed record ProfilesDto(IReadOnlyList<ProfileDto> Items);
