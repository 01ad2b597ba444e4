namespace GarneRia.Engine.Device;

/// <summary>
/// Manages the lifecycle and configuration of emulator instances on the host machine.
/// </summary>
public interface IEmulatorInstances
{
    /// <summary>Lists every instance defined on the host, running or not.</summary>
    IReadOnlyList<EmulatorInstance> List();

    /// <summary>
    /// Starts an instance.
    /// </summary>
    void Start(EmulatorInstance instance);

    /// <summary>Stops a single instance.</summary>
    void Stop(EmulatorInstance instance);

    /// <summary>
    /// Applies the given settings to the instance's config.
    /// </summary>
    void Configure(EmulatorInstance instance, EmulatorSettings settings);

    /// <summary>
    /// Ensures this instance exposes an ADB endpoint.
    /// </summary>
    void EnableAdb(EmulatorInstance instance);
}
