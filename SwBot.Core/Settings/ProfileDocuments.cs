using System.Text.Json;
using System.Text.Json.Serialization;
using SwBot.Core.Paths;

namespace SwBot.Core.Settings;

/// <summary>
/// The documents of a settings profile: one JSON file per name in the profile's folder under
/// <see cref="AppPaths.SettingsFolder"/>. A document that is missing reads as null.
/// </summary>
public static class ProfileDocuments
{
    /// <summary>How every profile document is written: indented, enums as names.</summary>
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() },
    };

    /// <summary>The folder of one profile.</summary>
    public static string FolderOf(Guid profileId) =>
        Path.Combine(AppPaths.SettingsFolder, "Profiles", profileId.ToString("N"));

    public static string PathOf(Guid profileId, string name) => Path.Combine(FolderOf(profileId), name + ".json");

    /// <summary>The document, or null when it was never written.</summary>
    public static T? Load<T>(Guid profileId, string name) where T : class
    {
        var path = PathOf(profileId, name);
        return File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path), Json) : null;
    }

    /// <summary>
    /// Writes the document through a temporary file moved over the old one, so a failed write
    /// leaves the old document. Throws IOException or UnauthorizedAccessException.
    /// </summary>
    public static void Save<T>(Guid profileId, string name, T value)
    {
        var path = PathOf(profileId, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        var temp = path + ".tmp";
        File.WriteAllText(temp, JsonSerializer.Serialize(value, Json));
        File.Move(temp, path, overwrite: true);
    }
}
