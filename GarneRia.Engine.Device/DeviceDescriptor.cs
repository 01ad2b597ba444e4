using System.Text.Json.Serialization;

namespace GarneRia.Engine.Device;

/// <summary>
/// A device as it appears in serialized output; the live device info is not
/// serialized, only its serial and port.
/// </summary>
public sealed record DeviceDescriptor(
    [property: JsonIgnore] IDeviceInfo Info,
    string Manufacturer,
    string Model,
    string DisplayName)
{
    /// <summary>
    /// Serial and Port read through Info, so Info must not be null; they are serialized in its
    /// place.
    /// </summary>
    public string Serial => Info.Serial;

    public int Port => Info.Port;
}
