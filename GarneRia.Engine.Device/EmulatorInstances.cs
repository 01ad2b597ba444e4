namespace GarneRia.Engine.Device;

public static class EmulatorInstances
{
    /// <summary>
    /// The BlueStacks install in <paramref name="bluestacksFolder"/> when one is given (the
    /// stand-in off Windows), else the one the Windows registry names, else none.
    /// </summary>
    public static IEmulatorInstances ForCurrentPlatform(string? bluestacksFolder = null) =>
        !string.IsNullOrEmpty(bluestacksFolder) ? BluestacksInstances.InFolder(bluestacksFolder)
        : OperatingSystem.IsWindows() ? BluestacksInstances.Installed()
        : NoEmulatorInstances.Instance;
}
