using System.Collections.Generic;

namespace SwBot.Daemon.Contracts;

public sealed record EventPackNewsItemDto(
    string Id,
    string Name);

public sealed record EventPackNewsDto(
    IReadOnlyList<EventPackNewsItemDto> Packs);

/// <summary>What to tap: the pack's sample file that finds it, and where to tap from its centre.</summary>
public sealed record EventPackTargetDto(
    string Sample,
    int ClickDx,
    int ClickDy);

/// <summary>An event pack. Days are "yyyy-MM-dd" or null; Source is "server" or "local".</summary>
public sealed record EventPackDto(
    string Id,
    string Name,
    string? ValidFrom,
    string? ValidTo,
    EventPackTargetDto EventCard,
    int OpenWaitMs,
    IReadOnlyList<EventPackTargetDto>? Rewards,
    string Source);

/// <summary>The sample files of a pack.</summary>
public sealed record EventPackSamplesDto(
    IReadOnlyList<string> Files);

/// <summary>Where a sample is on the last screenshot: its score, whether it reached the threshold, and its centre.</summary>
public sealed record EventPackFindDto(
    double Score,
    bool Found,
    int X,
    int Y);

/// <summary>Looks for a target of a pack: "event" (its card) or "reward" with the reward's index from 0.</summary>
public sealed record EventPackFindRequest(
    string PackId,
    string Target,
    int Index = 0,
    double Threshold = 0.8);

/// <summary>Runs a pack on the device; a target counts as found from the threshold up.</summary>
public sealed record EventPackRunRequest(
    string PackId,
    double Threshold = 0.8);
