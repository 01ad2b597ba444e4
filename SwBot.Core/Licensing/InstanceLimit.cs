using SwBot.Model;

namespace SwBot.Core.Licensing;

/// <summary>
/// What a licence lets run.
/// </summary>
public static class InstanceLimit
{
    /// <summary>
    /// A farm may start under a licence that is not expired and allows at least one farm; never
    /// without a licence.
    /// </summary>
    public static bool AllowsFarm(CLicense? license) =>
        license is not null && !IsExpired(license) && license.CountOfAvailableInstance > 0;

    /// <summary>
    /// How many farms may run at once: none once the licence is over.
    /// </summary>
    public static int Farms(CLicense? license) =>
        !AllowsFarm(license) ? 0
        : license!.CountOfAvailableInstance == CLicense.Unlimited ? int.MaxValue
        : license.CountOfAvailableInstance;

    public static bool IsExpired(CLicense license) => EndUtc(license) <= DateTime.UtcNow;

    /// <summary>
    /// The end as UTC: a local time when marked so is converted, any other is taken as UTC.
    /// </summary>
    public static DateTime EndUtc(CLicense license) => license.EndDateTime.Kind == DateTimeKind.Local
        ? license.EndDateTime.ToUniversalTime()
        : DateTime.SpecifyKind(license.EndDateTime, DateTimeKind.Utc);
}
