namespace SwBot.Daemon.Contracts;

/// <summary>A one-click bundle of emulator setting values the dial knows how to apply.</summary>
public enum EmulatorPreset
{
    Recommended,
    Minimal,
}
