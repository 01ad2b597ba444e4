using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using SwBot.Daemon.Contracts;
using SwBot.Model.Enums;

namespace SwBot.Daemon;

/// <summary>
/// Screenshots whose reading the player found wrong, kept as the source of a test that would catch
/// the next change breaking them.
///
/// A player catching a wrong reading is the finest test possible: the change broke that screenshot,
/// no one needed to guess the screens.
///
/// <para/>The file is rewritten whole on each addition rather than appended: it stays valid JSON
/// between additions, and a half written file could not be parsed back.
/// </summary>
internal static class InventoryRuneTests
{
    public const string Scenario = "RunesInventory";
    public const string FileName = "runes.json";

    /// <summary>Sufficient by far: a stat of the game runs in the thousands.</summary>
    private const int MaxValue = 99999;

    /// <summary>
    /// Returns null when the request is acceptable, otherwise the message for the player. Rules are
    /// checked in order, so only the first broken one is reported.
    /// </summary>
    public static string? Validate(AddRuneTestRequest request)
    {
        if (!Enum.IsDefined(request.Set))
            return "The set of the rune is not known.";
        if (request.Slot is < 1 or > 6)
            return "The slot is from 1 to 6.";
        if (request.Stars is < 1 or > 6)
            return "The stars are from 1 to 6.";
        if (request.Level is < 0 or > 15)
            return "The level is from 0 to 15.";
        if (request.Main is null || request.Subs is null)
            return "The rune has no main stat or no list of substats.";
        if (request.Subs.Count > 4)
            return "A rune has up to four substats.";

        // The innate stat is optional and skipped when null. Main is never null here because it
        // was checked above. Every stat present must have a known type and a value from 1 to
        // MaxValue.
        foreach (var stat in new[] { request.Main, request.Innate }.Concat(request.Subs))
        {
            if (stat is null)
                continue;
            if (!Enum.IsDefined(stat.Stat) || stat.Value is < 1 or > MaxValue)
                return $"A stat is wrong: {stat.Stat} {stat.Value}.";
        }

        return null;
    }

    public static RuneTestAddedDto Add(string root, string deviceName, byte[] screenshot,
        AddRuneTestRequest request, DateTimeOffset now)
    {
        // One record at a time: two at once would read the same rows and could pick the same name.
        using Lock.Scope scope = TestDataFolder.Gate.EnterScope();
        var folder = Path.Combine(root, Scenario);
        Directory.CreateDirectory(folder);
        var file = Path.Combine(folder, FileName);
        // The whole existing list is parsed first. A runes.json that no longer parses throws here,
        // before any screenshot is written.
        var entries = File.Exists(file) ? Read(File.ReadAllText(file)) : new List<Entry>();

        var name = UniqueName(folder, deviceName, now);
        var target = Path.Combine(folder, name);
        // The screenshot goes to disk before the list names it, so an entry never points at a
        // missing file.
        File.WriteAllBytes(target, screenshot);
        // Through a temporary file: a crash in the middle of the writing must not leave
        // runes.json empty, which is what losing every test would look like.
        var temporary = file + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            entries.Add(EntryOf(name, request));
            File.WriteAllText(temporary, Write(entries), new UTF8Encoding(false));
            File.Move(temporary, file, true);
        }
        catch
        {
            // Removes the screenshot again when the list could not be written, so a failed
            // addition leaves no stray image.
            File.Delete(target);
            File.Delete(temporary);
            throw;
        }

        // The count includes the entry just added.
        return new RuneTestAddedDto(name, folder, entries.Count);
    }

    /// <summary><c>Device 2026-08-03T14-15-22-000Z.png</c>: the device's name, with the characters a
    ///file name cannot hold replaced, and the time of the capture.</summary>
    private static string UniqueName(string folder, string deviceName, DateTimeOffset now)
    {
        var invalid = Path.GetInvalidFileNameChars();
        var device = string.Concat(deviceName.Select(c => invalid.Contains(c) ? '_' : c)).Trim();
        // Colons cannot appear in a Windows file name, so the time uses dashes, down to
        // milliseconds, in UTC. A device name that is empty after replacing and trimming becomes
        // "Device".
        var stem = $"{(device.Length == 0 ? "Device" : device)} {now.UtcDateTime:yyyy-MM-ddTHH-mm-ss-fff}Z";

        var name = stem + ".png";
        // A second capture in the same millisecond gets " (2)", then " (3)", and so on.
        var serial = 2;
        while (File.Exists(Path.Combine(folder, name)))
        {
            name = $"{stem} ({serial}).png";
            serial++;
        }
        return name;
    }

    /// <summary>
    /// Keeps the first 16 hex characters, that is 64 of SHA-256's 256 bits. Equal bytes always give
    /// the same id.
    /// </summary>
    public static string ScreenshotId(byte[] screenshot) =>
        Convert.ToHexString(SHA256.HashData(screenshot))[..16];

    /// <summary>
    /// An absent stat is written as None with value 0, so every entry keeps the same shape.
    /// </summary>
    private static Stat StatOf(RuneTestStatDto? stat) => stat is null
        ? new Stat(StatType.None.ToString(), 0)
        : new Stat(RuneFilterMapper.StatOf(stat.Stat).ToString(), stat.Value);

    /// <summary>
    /// The set is converted by its name. Enum.Parse throws if RuneType has no member with that
    /// name.
    /// </summary>
    private static Entry EntryOf(string file, AddRuneTestRequest request) => new(
        file,
        Enum.Parse<RuneType>(request.Set.ToString()).ToString(),
        request.Slot,
        request.Stars,
        request.Level,
        StatOf(request.Main),
        StatOf(request.Innate),
        request.Subs.Select(StatOf).ToList());

    /// <summary>The names are the enums of SwBot.Model.Enums, which is what the game speaks.</summary>
    private sealed record Entry(
        string Path,
        string RuneType,
        int Slot,
        int Stars,
        int Level,
        Stat Main,
        Stat OffStat,
        IReadOnlyList<Stat> AddStats);

    private sealed record Stat(string StatType, int Value);

    private static List<Entry> Read(string json)
    {
        var entries = new List<Entry>();
        // The root must be an array. GetProperty throws when a row lacks any field, so every field
        // is required on reading.
        using var document = JsonDocument.Parse(json);
        foreach (var row in document.RootElement.EnumerateArray())
        {
            entries.Add(new Entry(
                row.GetProperty("Path").GetString() ?? "",
                row.GetProperty("RuneType").GetString() ?? "",
                row.GetProperty("Slot").GetInt32(),
                row.GetProperty("Stars").GetInt32(),
                row.GetProperty("Level").GetInt32(),
                StatFrom(row.GetProperty("Main")),
                StatFrom(row.GetProperty("OffStat")),
                row.GetProperty("AddStats").EnumerateArray().Select(StatFrom).ToList()));
        }
        return entries;
    }

    private static Stat StatFrom(JsonElement element) => new(
        element.GetProperty("StatType").GetString() ?? "",
        element.GetProperty("Value").GetInt32());

    /// <summary>
    /// Written by hand for a fixed layout: one block per entry and one line per stat. Only Path
    /// goes through the serializer, because a device name can carry quotes or backslashes. The type
    /// names are written as they are.
    /// </summary>
    private static string Write(IReadOnlyList<Entry> entries)
    {
        var builder = new StringBuilder("[\n");
        for (var i = 0; i < entries.Count; i++)
        {
            var entry = entries[i];
            builder.Append("  {\n");
            builder.Append($"    \"Path\": {JsonSerializer.Serialize(entry.Path)},\n");
            builder.Append($"    \"RuneType\": \"{entry.RuneType}\",\n");
            builder.Append($"    \"Slot\": {entry.Slot},\n");
            builder.Append($"    \"Stars\": {entry.Stars},\n");
            builder.Append($"    \"Level\": {entry.Level},\n");
            builder.Append($"    \"Main\": {Line(entry.Main)},\n");
            builder.Append($"    \"OffStat\": {Line(entry.OffStat)},\n");
            builder.Append("    \"AddStats\": [");
            // An entry with no substats is written as "[]" on one line.
            builder.Append(entry.AddStats.Count == 0
                ? ""
                : "\n" + string.Join(",\n", entry.AddStats.Select(stat => "      " + Line(stat))) + "\n    ");
            builder.Append("]\n");
            // No comma after the last entry, since JSON allows no trailing comma.
            builder.Append(i < entries.Count - 1 ? "  },\n" : "  }\n");
        }
        return builder.Append("]\n").ToString();
    }

    private static string Line(Stat stat) => $"{{ \"StatType\": \"{stat.StatType}\", \"Value\": {stat.Value} }}";
}
