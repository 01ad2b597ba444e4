namespace GarneRia.Engine.Device;

/// <summary>
/// The settings of an emulator instance that matter to the bot; null where the instance does not say.
/// </summary>
public sealed record EmulatorSettings(int? Width, int? Height, int? Dpi, int? RamMb, int? Cpus, EmulatorRenderer? Renderer)
{
    /// <summary>Nothing known.</summary>
    public static EmulatorSettings Unknown { get; } = new(null, null, null, null, null, null);
}
