namespace SwBot.Core.Properties;

/// <summary>
/// The texts the bot sends to the user (Telegram informer); each area adds its own.
/// </summary>
public static class SBotMessages
{
    /// <summary>{0}: the display name of the device whose emulator closed.</summary>
    public const string EmulatorClosedTelegramInformerTxt = "The emulator of {0} was closed. The farm is stopped.";

    /// <summary>{0}: the display name of the device; {1} and {2}: the commit and its limit in GB; {3}: the biggest holder.</summary>
    public const string LowMemoryTelegramInformerTxt = "The PC is almost out of memory (commit {1} of {2} GB, the most is held by {3}). The farm of {0} is stopped.";
}
