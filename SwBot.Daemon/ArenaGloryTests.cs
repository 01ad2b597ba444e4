using System.Text.Json;
using SwBot.Daemon.Contracts;

namespace SwBot.Daemon;

/// Adding a screenshot of the arena result screen to an arena glory suite.
///
/// The daemon does not parse the rows, so the glory is what the caller read off the
/// screenshot: the facts its tests check the bot's reading against.
internal static class ArenaGloryTests
{
    /// The glory the result screen holds is never negative, and nobody reaches it.
    private const int MaxGlory = 99;

    /// The scenario an arena glory suite declares after the engine has rearranged its numbers.
    public const string Scenario = "ArenaResultGlory";

    /// The file of rows, beside the screenshots.
    public const string FileName = "glory.json";

    /// Why the glory is not one to save, or null when it is.
    public static string? Validate(AddArenaGloryTestRequest request)
    {
        var glory = request.Glory;
        // A null glory does not match the pattern and passes; null stands for a screen with no
        // Glory row.
        if (glory is < 0 or > MaxGlory)
            return $"The glory is from 0 to {MaxGlory}, or nothing if the screen has no Glory row.";
        return null;
    }

    /// <summary>
    /// Saves the screenshot beside the others and puts its row into the file.
    /// When the file cannot be written, the screenshot is deleted again.
    /// </summary>
    public static ArenaGloryTestAddedDto Add(string root, AddArenaGloryTestRequest request,
        byte[] screenshot, string extension, DateTimeOffset now)
    {
        // One record at a time: two at once would read the same rows and could pick the same name.
        using Lock.Scope scope = TestDataFolder.Gate.EnterScope();
        var folder = Path.Combine(root, Scenario);
        Directory.CreateDirectory(folder);
        var file = Path.Combine(folder, FileName);

        // Read before the screenshot is written, so a file that is not a JSON array fails here and
        // leaves no screenshot behind.
        var rows = File.Exists(file) ? ReadRows(File.ReadAllText(file)) : [];
        var name = UniqueName(folder, extension, now);
        var screenshotPath = Path.Combine(folder, name);
        File.WriteAllBytes(screenshotPath, screenshot);

        // Written under a temporary name and then moved over the file, so a failed write
        // leaves the old file whole.
        var temporary = file + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            rows.Add(RowOf(name, request));
            File.WriteAllText(temporary,
                "[\n" + string.Join(",\n", rows.Select(row => "  " + row)) + "\n]\n",
                new System.Text.UTF8Encoding(false));
            File.Move(temporary, file, overwrite: true);
        }
        catch
        {
            // Removes the screenshot again so the folder does not keep one the file has no row
            // for.
            File.Delete(screenshotPath);
            File.Delete(temporary);
            throw;
        }

        return new ArenaGloryTestAddedDto(name, folder, rows.Count);
    }

    /// Every row of the file, kept down to the text it was written with.
    private static List<string> ReadRows(string json)
    {
        using var document = JsonDocument.Parse(json);
        // Raw text keeps any fields a row has beyond File and Glory when the file is written back.
        return document.RootElement.EnumerateArray().Select(row => row.GetRawText()).ToList();
    }

    /// The name encoding when the screenshot was taken, with a number added when that name is taken.
    private static string UniqueName(string folder, string extension, DateTimeOffset now)
    {
        // Names go down to the second in UTC; a second add within the same second gets _2, a third
        // _3.
        var stem = $"arenaglory_{now.UtcDateTime:yyyyMMdd-HHmmss}";
        var name = stem + extension;
        for (var copy = 2; File.Exists(Path.Combine(folder, name)); copy++)
            name = $"{stem}_{copy}{extension}";
        return name;
    }

    private static string RowOf(string file, AddArenaGloryTestRequest request)
    {
        var glory = request.Glory?.ToString() ?? "null";
        // The file name is escaped as a JSON string; the glory is a bare number, or null.
        return $$"""{"File": {{JsonSerializer.Serialize(file)}}, "Glory": {{glory}}}""";
    }
}
