namespace SwBot.Core.Properties;

/// <summary>
/// The texts the bot sends to the user (Telegram informer); each area adds its own.
/// </summary>
public static class SBotMessages
{
    /// <summary>{0}: the display name of the device whose emulator closed.</summary>
    public const string EmulatorClosedTelegramInformerTxt = "The emulator of {0} was closed. The farm is stopped.";
}
