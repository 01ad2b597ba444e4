using System;

namespace SwBot.Daemon.Contracts;

/// <summary>
/// Trial and TrialDays default to None and 0 when omitted; AvailableInstances equal to Unlimited
/// means no instance cap.
/// </summary>
public sealed record LicenseDto(
    DateTime ExpiresAtUtc,
    int      AvailableInstances,
    TrialStatus Trial     = TrialStatus.None,
    int         TrialDays = 0)
{
    /// <summary>
    /// Sentinel value for an unlimited number of available instances.
    /// </summary>
    public const int Unlimited = 999;
}

public sealed record UpdateDto(
    UpdateState State,
    string Version,
    int    Progress,
    string Message,
    bool   LastApplyFailed = false);

/// <summary>
/// Request body for submitting a bug report for an instance.
/// </summary>
public sealed record BugReportRequest(
    string Description,
    string InstanceId);
