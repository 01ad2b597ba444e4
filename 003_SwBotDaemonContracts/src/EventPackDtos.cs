using System.Collections.Generic;

namespace SwBot.Daemon.Contracts;

public sealed record EventPackNewsItemDto(
    string Id,
    string Name);

public sealed record EventPackNewsDto(
    IReadOnlyList<EventPackNewsItemDto> Packs);
