namespace SwBot.Daemon;

/// <summary>
/// HTTP endpoints exposed by the daemon.
/// </summary>
internal static partial class DaemonApi
{
    /// <summary>
    /// Maximum accepted settings document size in UTF-8 bytes.
    /// </summary>
    private const int MaxSettingsDocumentBytes = 1_000_000;

    /// <summary>
    /// Maximum accepted internal screenshot size in bytes.
    /// </summary>
    private const int MaxScreenshotBytes = 20_000_000;

    /// <summary>
    /// Swagger/OpenAPI tag for daemon maintenance endpoints.
    /// </summary>
    private const string DaemonTag = "Daemon";

    /// <summary>
    /// Swagger/OpenAPI tag for managed instance control.
    /// </summary>
    private const string InstancesTag = "Instances";

    /// <summary>
    /// Swagger/OpenAPI tag for device management and streams.
    /// </summary>
    private const string DevicesTag = "Devices";

    /// <summary>
    /// Swagger/OpenAPI tag for developer issue reporting.
    /// </summary>
    private const string DeveloperTag = "Developer";

    /// <summary>
    /// Public Telegram bot deep link used by the bug report and community links.
    /// </summary>
    private const string TelegramBotUrl = "https://t.me/ExampleSupportHelper?start=666";

    /// <summary>
    /// Maximum accepted bug report description length.
    /// </summary>
    private const int MaxDescriptionLength = 50_000;

    /// <summary>
    /// Maximum number of automatic screenshots attached to a bug report.
    /// </summary>
    private const int BugReportScreenshots = 20;

    /// <summary>
    /// Maximum accepted sample size in bytes.
    /// </summary>
    private const int MaxSampleBytes = 4_000_000;

    /// <summary>
    /// Swagger/OpenAPI tag for Event Pack tooling.
    /// </summary>
    private const string EventPackTag = "Developer";

    /// <summary>
    /// Swagger/OpenAPI tag for server-side Event Pack news providers.
    /// </summary>
    private const string EventPackNewsTag = "EventPacks";

    /// <summary>
    /// Canonical target id used by the Event Card runner and template designer.
    /// </summary>
    private const string EventCardTarget = "event";

    /// <summary>
    /// Canonical target id used by the Event Reward runner and template designer.
    /// </summary>
    private const string RewardTarget = "reward";

    /// <summary>
    /// Swagger/OpenAPI tag for Event Pack material sample helpers.
    /// </summary>
    private const string MatSampleTag = "Developer";
}
