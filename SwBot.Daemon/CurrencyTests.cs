using System.Text;
using System.Text.Json;
using SwBot.Core.Rewards;
using SwBot.Daemon.Contracts;

namespace SwBot.Daemon;

/// <summary>
/// Adds a victory screen with the currency it shows to the currency tests: the
/// <c>VictoryCurrency</c> folder, the screenshots beside their rows in <c>currency.json</c>.
/// </summary>
internal static class CurrencyTests
{
    public const string Scenario = "VictoryCurrency";
    public const string FileName = "currency.json";

    private const int MaxCount = 999_999;

    /// <summary>What is wrong with the request, or null when it is fine. Each currency is given once at most.</summary>
    public static string? Validate(AddCurrencyTestRequest request)
    {
        if (request.Drops == null)
            return "The list of currency is not given.";

        var known = Known();
        foreach (var drop in request.Drops)
        {
            if (!known.Contains(drop.Type))
                return $"'{drop.Type}' is not a currency of the victory screen.";
            if (drop.Count is < 0 or > MaxCount)
                return $"The count of {drop.Type} is from 0 to {MaxCount}.";
        }

        if (request.Drops.Select(drop => drop.Type).Distinct().Count() != request.Drops.Count)
            return "A currency is given twice.";

        return null;
    }

    /// <summary>The names a row may use: the currency the victory screen can show.</summary>
    public static List<string> Known() => SCurrencyRecognizer.CurrencyTypes.Select(type => type.ToString()).ToList();

    /// <summary>
    /// Saves the screenshot and adds its row to <c>currency.json</c>, written beside it and moved
    /// over; when that fails, the screenshot is deleted again.
    /// </summary>
    public static CurrencyTestAddedDto Add(string root, AddCurrencyTestRequest request, byte[] screenshot,
        string extension, DateTimeOffset now)
    {
        // One record at a time: two at once would read the same rows and could pick the same name.
        using Lock.Scope scope = TestDataFolder.Gate.EnterScope();
        var folder = Path.Combine(root, Scenario);
        Directory.CreateDirectory(folder);
        var path = Path.Combine(folder, FileName);
        // A file that is not a JSON array throws here, before the screenshot is written.
        var rows = File.Exists(path) ? ReadRows(File.ReadAllText(path)) : new List<string>();

        var stem = $"currency_{now.UtcDateTime:yyyyMMdd-HHmmss}";
        var file = stem + extension;
        for (var n = 2; File.Exists(Path.Combine(folder, file)); n++)
            file = $"{stem}_{n}{extension}";
        var screen = Path.Combine(folder, file);
        File.WriteAllBytes(screen, screenshot);

        var temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            rows.Add(RowOf(file, request));
            File.WriteAllText(temp, "[\n" + string.Join(",\n", rows.Select(row => "  " + row)) + "\n]\n",
                new UTF8Encoding(false));
            File.Move(temp, path, overwrite: true);
        }
        catch
        {
            File.Delete(screen);
            File.Delete(temp);
            throw;
        }

        return new CurrencyTestAddedDto(file, folder, rows.Count);
    }

    /// <summary>The rows as they stand in the file, so earlier rows are written back unchanged.</summary>
    private static List<string> ReadRows(string json)
    {
        using var document = JsonDocument.Parse(json);
        return document.RootElement.EnumerateArray().Select(row => row.GetRawText()).ToList();
    }

    /// <summary>One line: the file and the counts, in the order of <see cref="Known"/>.</summary>
    private static string RowOf(string file, AddCurrencyTestRequest request)
    {
        var order = Known();
        var currency = request.Drops
            .OrderBy(drop => order.IndexOf(drop.Type))
            .Select(drop => $"{JsonSerializer.Serialize(drop.Type)}: {drop.Count}");
        return $"{{\"File\": {JsonSerializer.Serialize(file)}, \"Currency\": {{{string.Join(", ", currency)}}}}}";
    }
}
