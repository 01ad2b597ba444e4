namespace SwBot.Core.Paths;

/// <summary>
/// Where the builds of the bot and their release notes are published. The daemon's
/// Daemon:UpdateUrl setting points the updates elsewhere.
/// </summary>
public static class SDownloads
{
    /// <summary>
    /// The site of the bot; a reserved name, to be set to the real one when it is published.
    /// </summary>
    public static readonly Uri SiteUri = new("https://swbot.invalid/");

    /// <summary>The feed of the installer's updates.</summary>
    public static Uri VelopackUri => new(SiteUri, "releases/");

    /// <summary>The notes of each version, one JSON document per version.</summary>
    public static Uri ReleaseNotesUri => new(SiteUri, "release-notes/");
}
