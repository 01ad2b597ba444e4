namespace SwBot.Daemon.Contracts;

/// <summary>
/// An emulator setting the emulator-settings panel can propose changes to.
/// </summary>
public enum EmulatorSetting
{
    Resolution,
    Dpi,
    Ram,
    Cpus,
    Renderer,
}
