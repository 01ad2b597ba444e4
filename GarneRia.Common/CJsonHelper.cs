using System.Text.Json;
using System.Text.Json.Serialization;

namespace GarneRia.Common;

/// <summary>
/// The JSON form of the files the program reads and writes (the filter files among them):
/// indented, enums as names, properties matched without regard to case.
/// </summary>
public static class CJsonHelper
{
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        PropertyNameCaseInsensitive = true,
        Converters = { new JsonStringEnumConverter() },
    };

    /// <summary>
    /// Reads the text; null or blank text gives default. Throws <see cref="JsonException"/> on a bad document.
    /// </summary>
    public static T? Deserialize<T>(string? text) =>
        string.IsNullOrWhiteSpace(text) ? default : JsonSerializer.Deserialize<T>(text, Options);

    public static string Serialize<T>(T value) => JsonSerializer.Serialize(value, Options);
}
