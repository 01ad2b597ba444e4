namespace GarneRia.Engine.Device;

/// <summary>
/// The graphics API an emulator instance renders with.
/// </summary>
public enum EmulatorRenderer
{
    DirectX,

    OpenGL,

    Vulkan,

    /// <summary>Anything not otherwise recognised.</summary>
    Other,
}
