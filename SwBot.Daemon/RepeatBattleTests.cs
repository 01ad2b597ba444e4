using SwBot.Core.Rewards;
using SwBot.Daemon.Contracts;
using SwBot.Model.Enums;
using System.Text;
using System.Text.Json;

namespace SwBot.Daemon;

/// <summary>
/// The records of the screens of Repeat Battle on which the reader must find
/// the amount of the run.
/// One JSON file beside the screenshots, rewritten at each record: the whole
/// set stays readable and editable without the program.
/// </summary>
internal static class RepeatBattleTests
{
    public const string Scenario = "RepeatBattle_ResultScreen";
    public const string FileName = "repeatbattle.json";

    /// <summary>
    /// The reason a record can not be kept, or null when it is right.
    /// A list holds at most one amount per currency - a second row of the
    /// same currency could only be told apart by the order of the file.
    /// </summary>
    public static string? Validate(AddRepeatBattleTestRequest request)
    {
        if (request.Currency == null)
            return "The list of currency is not given.";

        // Only -1 is allowed below 1; 0 and other negative counts are refused.
        if (request.Done != -1 && request.Done < 1)
            return "The runs done are from 1, or -1 for a screen that has no counter.";

        var known = Known();

        foreach (var drop in request.Currency)
        {
            if (!known.Contains(drop.Type))
                return $"'{drop.Type}' is not a currency of the window of Repeat Battle.";

            // Inclusive range: 0 and 999999 pass, -1 and 1000000 do not.
            if (drop.Count is < 0 or > 999_999)
                return $"The count of {drop.Type} is from 0 to 999999.";
        }

        // Runs after the loop, so an unknown or out-of-range currency is reported before a
        // duplicate.
        if (request.Currency.Select((drop) => drop.Type).Distinct().Count() != request.Currency.Count)
            return "A currency is given twice.";

        return null;
    }

    /// <summary>
    /// The names a record may use: the currency the window of Repeat Battle
    /// can show, from the enum of the program.
    /// </summary>
    public static List<string> Known() =>
        SRepeatBattleResultReader.CurrencyTypes.Select((type) => type.ToString()).ToList();

    /// <summary>
    /// Keeps the screen of a record and the file of the records, with the
    /// amounts of the run that is on it - through a file that is moved into
    /// place, so nobody ever reads a file half of a record.
    /// </summary>
    public static RepeatBattleTestAddedDto Add(string root, AddRepeatBattleTestRequest request, byte[] screenshot,
        string extension, DateTimeOffset now)
    {
        // One record at a time: two at once would read the same rows and could pick the same name.
        using Lock.Scope scope = TestDataFolder.Gate.EnterScope();
        var folder = Path.Combine(root, Scenario);
        Directory.CreateDirectory(folder);

        var path = Path.Combine(folder, FileName);
        // The old file is parsed before the screen is written, so a file that is not a JSON array
        // throws here and leaves no stray screenshot.
        var rows = File.Exists(path) ? ReadRows(File.ReadAllText(path)) : new List<string>();

        //A record added in the same second, or a record of an old file,
        //are told apart by a simple number in the name
        var file = UniqueName(folder, extension, now);
        var screen = Path.Combine(folder, file);
        File.WriteAllBytes(screen, screenshot);

        // A new name for each call, so two records being added at once never write the same
        // temp file.
        var temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            rows.Add(RowOf(file, request));

            // Two rows give "[\n  a,\n  b\n]\n"; the encoding writes no BOM.
            File.WriteAllText(temp, "[\n" + string.Join(",\n", rows.Select((row) => "  " + row)) + "\n]\n",
                new UTF8Encoding(false));
            // The file is replaced in one step, so readers see either the old set or the new one.
            File.Move(temp, path, overwrite: true);
        }
        catch
        {
            //A screen with no record beside it is worth nothing to the tests
            File.Delete(screen);
            File.Delete(temp);
            throw;
        }

        // The count includes the record just added.
        return new(file, folder, rows.Count);
    }

    /// <summary>
    /// The same rows the original file holds - written down by hand the
    /// same way, so a mix of the records does not rewrite the file.
    /// </summary>
    private static List<string> ReadRows(string json)
    {
        using var document = JsonDocument.Parse(json);
        // The raw text keeps each earlier row exactly as it was written, so adding a record never
        // reformats them.
        return document.RootElement.EnumerateArray().Select((row) => row.GetRawText()).ToList();
    }

    private static string UniqueName(string folder, string extension, DateTimeOffset now)
    {
        // Second precision, in UTC, so two records in the same second share a stem.
        var stem = $"repeatbattle_{now.UtcDateTime:yyyyMMdd-HHmmss}";
        var file = stem + extension;

        // Numbering starts at 2: the plain name counts as the first, then "_2", "_3" and so on.
        for (var n = 2; File.Exists(Path.Combine(folder, file)); n++)
            file = $"{stem}_{n}{extension}";

        return file;
    }

    /// <summary>
    /// A row the same way the original file writes them - each record on its
    /// own row, so the file reads the same as the sets that are already there.
    /// </summary>
    private static string RowOf(string file, AddRepeatBattleTestRequest request)
    {
        var order = Known();

        // Currencies follow their order in Known(), so the same set is always written in the same
        // order.
        var currency = request.Currency
            .OrderBy((drop) => order.IndexOf(drop.Type))
            .Select((drop) => $"{JsonSerializer.Serialize(drop.Type)}: {drop.Count}");

        // Doubled braces are literal JSON braces; names go through the serializer so quotes in
        // them are escaped.
        return $"{{\"File\": {JsonSerializer.Serialize(file)}, \"Done\": {request.Done}, " +
               $"\"Currency\": {{{string.Join(", ", currency)}}}, " +
               $"\"IsLostBattle\": {(request.IsLostBattle ? "true" : "false")}}}";
    }
}
