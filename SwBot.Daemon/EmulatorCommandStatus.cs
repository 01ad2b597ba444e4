namespace SwBot.Daemon;

/// <summary>How a command on an emulator ended.</summary>
public enum EmulatorCommandStatus
{
    Done,
    UnknownEmulator,
    FarmDidNotStop,
}
