using System.Reflection;

namespace SwBot.Core.Services;

/// <summary>
/// What the bot says about itself.
/// </summary>
public static class SwBotServices
{
    /// <summary>
    /// The version of the bot's build.
    /// </summary>
    public static Version Version { get; } = typeof(SwBotServices).Assembly.GetName().Version ?? new Version(0, 0);
}
