namespace SwBot.Core.Hosting;

/// <summary>
/// When the emulator of a device closed, whether by a command of the bot, and whether a farm was
/// stopped for it.
/// </summary>
public sealed record EmulatorClosure(DateTime AtUtc, bool ByHand, bool FarmStopped);
