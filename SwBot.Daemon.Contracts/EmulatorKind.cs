namespace SwBot.Daemon.Contracts;

/// <summary>A BlueStacks emulator window the bot could run the game on.</summary>
public enum EmulatorKind
{
    BlueStacks,
}
