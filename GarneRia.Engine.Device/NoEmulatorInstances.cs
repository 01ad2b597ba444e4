namespace GarneRia.Engine.Device;

/// <summary>
/// A host with no emulators: the list is empty, so there is no instance to act on.
/// </summary>
public sealed class NoEmulatorInstances : IEmulatorInstances
{
    public static NoEmulatorInstances Instance { get; } = new();

    private NoEmulatorInstances()
    {
    }

    public IReadOnlyList<EmulatorInstance> List() => [];

    public void Start(EmulatorInstance instance) => throw Unknown(instance);

    public void Stop(EmulatorInstance instance) => throw Unknown(instance);

    public void Configure(EmulatorInstance instance, EmulatorSettings settings) => throw Unknown(instance);

    public void EnableAdb(EmulatorInstance instance) => throw Unknown(instance);

    private static InvalidOperationException Unknown(EmulatorInstance instance) => new($"There is no emulator {instance.Key} here.");
}
