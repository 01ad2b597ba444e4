using System;
using System.Collections.Generic;

namespace SwBot.Daemon.Contracts;

/// <summary>
/// Committed memory and system-commit growth with its history.
/// </summary>
public sealed record ResourcesDto(
    ResourceLevelDto Level,
    DateTime? AtUtc,
    long CommitBytes,
    long CommitLimitBytes,
    long PhysicalFreeBytes,
    long PhysicalTotalBytes,
    long SystemBytes,
    long? SystemGrowthBytes,
    double? GrowthGbPerHour,
    IReadOnlyList<ResourceHolderDto> Holders,
    IReadOnlyList<ResourcePointDto> History,
    double HighFraction,
    double CriticalFraction);
