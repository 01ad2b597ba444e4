/*
 * Checks requests to add reward-recognition test cases and stores each accepted one under
 * root/RewardRecognizer: the screenshot becomes an image file with a unique name, and a row
 * pointing to it is appended to rewards.json. Validate must pass before Add is called, because
 * EntryOf and RuneOf use Enum.Parse on the type and the rune set, and those throw on names
 * Validate would reject. Add holds TestDataFolder.Gate for the whole read, name and rewrite
 * sequence. The manifest is rebuilt as a JSON array with one compact row per line, written to a
 * temp file and then moved over the original.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using SwBot.Daemon.Contracts;
using SwBot.Model.Enums;

namespace SwBot.Daemon;

/// <summary>
/// Быстрые тесты распознавания наград и рун:
/// скриншот плюс ожидаемое разобранное значение.
/// </summary>
internal static class RewardTests
{
    public const string Scenario = "RewardRecognizer";
    public const string FileName = "rewards.json";

    public const string ItemKind = "Item";
    public const string RuneKind = "Rune";

    /// <summary>
    /// Inclusive upper bound for Count; zero is allowed.
    /// </summary>
    private const int MaxCount = 1_000_000;

    /// <summary>Сообщение об ошибке или null, когда всё верно.</summary>
    public static string? Validate(AddRewardTestRequest request)
    {
        // Ordinal, case-sensitive comparison, so "item" or "rune" is rejected.
        if (request.Kind != ItemKind && request.Kind != RuneKind)
            return "Only a plain reward and a rune can be added.";

        // Length is measured before the trim in EntryOf, so surrounding spaces count toward the
        // 200.
        if (string.IsNullOrWhiteSpace(request.Name) || request.Name.Length > 200)
            return "The name is empty or too long.";

        if (request.Count < 0 || request.Count > MaxCount)
            return $"The count is from 0 to {MaxCount}.";

        if (request.Kind == ItemKind)
        {
            if (request.Rune is not null)
                return "A plain reward has no rune.";

            // Only plain rewards check Type; for a rune, EntryOf ignores Type and writes Rune.
            if (!IsRewardType(request.Type))
                return $"'{request.Type}' is not a type of reward.";

            return null;
        }

        if (request.Rune is null)
            return "A rune is not given.";

        // Руну проверяет InventoryRuneTests.Validate.
        return InventoryRuneTests.Validate(new AddRuneTestRequest(
            request.ScreenshotId,
            request.Rune.Set,
            request.Rune.Slot,
            request.Rune.Stars,
            request.Rune.Level,
            request.Rune.Main,
            request.Rune.Innate,
            request.Rune.Subs));
    }

    /// <summary>
    /// Exact, case-sensitive match against the enum names, so a numeric string such as "3" fails
    /// here even though Enum.Parse would accept it.
    /// </summary>
    private static bool IsRewardType(string name) =>
        Enum.GetNames<RewardType>().Contains(name);

    /// <summary>
    /// Пишет скриншот и дописывает запись в manifest: каждая запись на
    /// своей строке, чтобы правки manifest легко читались
    /// и не рассыпались одной строкой на тысячи символов.
    /// </summary>
    public static RewardTestAddedDto Add(
        string root,
        AddRewardTestRequest request,
        byte[] screenshot,
        string extension,
        DateTimeOffset now)
    {
        // One record at a time: two at once would read the same rows and could pick the same name.
        using Lock.Scope scope = TestDataFolder.Gate.EnterScope();
        var folder = Path.Combine(root, Scenario);
        Directory.CreateDirectory(folder);

        var manifest = Path.Combine(folder, FileName);
        // Earlier rows keep their exact raw text. A manifest that is not a JSON array throws here,
        // before any image is written.
        var rows = File.Exists(manifest)
            ? ReadRows(File.ReadAllText(manifest))
            : new List<string>();

        var file = UniqueName(folder, request, extension, now);
        var image = Path.Combine(folder, file);
        // The image is written before the manifest so the catch below can remove it if the
        // manifest update fails.
        File.WriteAllBytes(image, screenshot);

        // The manifest is replaced only after the full new text has been written to this temp
        // file.
        var temp = manifest + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            rows.Add(Compact(EntryOf(file, request)));

            // With two rows the file reads "[\n  {...},\n  {...}\n]\n".
            File.WriteAllText(temp, "[\n" + string.Join(",\n", rows.Select(row => "  " + row)) + "\n]\n");
            File.Move(temp, manifest, overwrite: true);
        }
        catch
        {
            File.Delete(image);
            // File.Delete does not throw for a missing file, so this also works when the temp file
            // was never created.
            File.Delete(temp);
            throw;
        }

        // The count includes the row just added.
        return new RewardTestAddedDto(file, folder, rows.Count);
    }

    private static List<string> ReadRows(string json)
    {
        using var document = JsonDocument.Parse(json);
        return document.RootElement.EnumerateArray().Select(row => row.GetRawText()).ToList();
    }

    private static string UniqueName(
        string folder,
        AddRewardTestRequest request,
        string extension,
        DateTimeOffset now)
    {
        // Lowercases the name, maps every non letter or digit to '_', then collapses and trims
        // underscores: "Mystical Scroll (x2)" becomes "mystical_scroll__x2_" and then
        // "mystical_scroll_x2".
        var raw = new string(request.Name.ToLowerInvariant().Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray());
        raw = string.Join("_", raw.Split('_', StringSplitOptions.RemoveEmptyEntries));

        var count = request.Kind == RuneKind ? 0 : request.Count;
        // For an item named "Mana Stone" with count 500, the stem is "mana_stone_x500_" followed
        // by the UTC time as yyyyMMdd-HHmmss. Runes and a zero count get no "_x" part, and an
        // empty cleaned name falls back to "reward".
        var stem = $"{(raw.Length == 0 ? "reward" : raw)}{(count > 0 ? "_x" + count : "")}_{now.UtcDateTime:yyyyMMdd-HHmmss}";
        var file = stem + extension;
        var n = 2;
        // Two adds in the same second give stem, then stem_2, stem_3. Because of the lock, no
        // other Add can take the same name between this check and the write.
        while (File.Exists(Path.Combine(folder, file)))
        {
            file = $"{stem}_{n}{extension}";
            n++;
        }
        return file;
    }

    /// <summary>
    /// Запись manifest: у руны количество 0 и добавлен объект руны.
    /// </summary>
    private static JsonObject EntryOf(string file, AddRewardTestRequest request)
    {
        var rune = request.Kind == RuneKind;

        var entry = new JsonObject
        {
            ["File"] = file,
            ["Kind"] = request.Kind,
            ["Name"] = request.Name.Trim(),
            ["Count"] = rune ? 0 : request.Count,
            ["Type"] = rune ? RewardType.Rune.ToString() : Enum.Parse<RewardType>(request.Type).ToString(),
        };

        if (rune)
            entry["Rune"] = RuneOf(request.Rune!);

        return entry;
    }

    /// <summary>
    /// A missing stat is stored as StatType None with value 0.
    /// </summary>
    private static JsonObject StatOf(RuneTestStatDto? stat) => new()
    {
        ["StatType"] = (stat is null ? StatType.None : RuneFilterMapper.StatOf(stat.Stat)).ToString(),
        ["Value"] = stat?.Value ?? 0,
    };

    private static JsonObject RuneOf(RewardTestRuneDto rune) => new()
    {
        ["RuneType"] = Enum.Parse<RuneType>(rune.Set.ToString()).ToString(),
        ["Slot"] = rune.Slot,
        ["Stars"] = rune.Stars,
        ["Level"] = rune.Level,
        ["Main"] = StatOf(rune.Main),
        ["OffStat"] = StatOf(rune.Innate),
        ["AddStats"] = new JsonArray(rune.Subs.Select(stat => (JsonNode)StatOf(stat)).ToArray()),
    };

    /// <summary>
    /// Узел одной строкой: объекты и массивы без переносов.
    /// </summary>
    private static string Compact(JsonNode? node) => node switch
    {
        JsonObject o => "{" + string.Join(", ", o.Select(pair => JsonSerializer.Serialize(pair.Key) + ": " + Compact(pair.Value))) + "}",
        JsonArray a => "[" + string.Join(", ", a.Select(Compact)) + "]",
        _ => node?.ToJsonString() ?? "null",
    };
}
