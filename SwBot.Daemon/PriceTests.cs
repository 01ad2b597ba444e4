using System.Text.Json;
using SwBot.Daemon.Contracts;

namespace SwBot.Daemon;

/// <summary>
/// Screenshots the player confirmed a read of, kept as the source of a test that would catch the next
/// change breaking them.
///
/// A player's capture is worth more than a recorded one: the read was checked after, and it is the
/// rare, irregular captures — a price against a full-width image, a third row of cards, one cell
/// empty — whose reads are the ones that go wrong.
/// </summary>
internal static class PriceTests
{
    public const string Folder = "Prices";
    public const string FileName = "prices.json";

    /// <summary>
    /// Returns null when acceptable, otherwise the message. A null price passes, since the range
    /// pattern does not match null.
    /// </summary>
    public static string? Validate(AddPriceTestRequest request)
    {
        if (!Enum.IsDefined(request.Screen))
            return $"There is no screen {request.Screen}.";
        if (request.Price is < 1 or > 5_000_000)
            return "The price is from 1 to 5000000, or empty if the screen has none.";
        return null;
    }

    /// <summary>The folder name the tests of a screen are laid out under.</summary>
    public static string Scenario(PriceScreen screen) => screen switch
    {
        PriceScreen.RuneDropSell => "RuneDrop",
        PriceScreen.ShopBuy => "Shops",
        _ => throw new ArgumentOutOfRangeException(nameof(screen), screen, null),
    };

    public static PriceTestAddedDto Add(string root, AddPriceTestRequest request, byte[] screenshot,
        string extension, DateTimeOffset now)
    {
        // One record at a time: two at once would read the same rows and could pick the same name.
        using Lock.Scope scope = TestDataFolder.Gate.EnterScope();
        var folder = Path.Combine(root, Folder, Scenario(request.Screen));
        Directory.CreateDirectory(folder);
        var file = Path.Combine(folder, FileName);
        // Rows are kept as raw JSON text, so fields written by others survive the rewrite. A file
        // that does not parse throws before anything is written.
        var rows = File.Exists(file) ? ReadRows(File.ReadAllText(file)) : [];

        var name = UniqueName(folder, extension, now);
        var target = Path.Combine(folder, name);
        // The screenshot is written first and deleted again if the list cannot be saved.
        File.WriteAllBytes(target, screenshot);
        // Through a temporary file: a crash in the middle of the writing must not leave
        // prices.json empty, which is what losing every test would look like.
        var temporary = file + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            rows.Add(RowOf(name, request));
            // Never empty here, since a row was just added.
            File.WriteAllText(temporary,
                "[\n" + string.Join(",\n", rows.Select(row => "  " + row)) + "\n]\n",
                new System.Text.UTF8Encoding(false));
            File.Move(temporary, file, true);
        }
        catch
        {
            File.Delete(target);
            File.Delete(temporary);
            throw;
        }

        return new PriceTestAddedDto(name, folder, rows.Count);
    }

    /// <summary>Each test's row, kept as the file last had it rather than read back into a shape of its
    /// own: ours would forget what another writer wrote there.</summary>
    private static List<string> ReadRows(string json)
    {
        using var document = JsonDocument.Parse(json);
        return document.RootElement.EnumerateArray().Select(row => row.GetRawText()).ToList();
    }

    /// <summary><c>price_20260803-141522.png</c>. A name and not the hash of the screenshot: the same
    /// screenshot may be captured twice, at two prices.</summary>
    private static string UniqueName(string folder, string extension, DateTimeOffset now)
    {
        // Second resolution, UTC. A second capture within the same second becomes "_2", then "_3".
        // The extension is appended as given, so it must carry its own dot.
        var stem = $"price_{now.UtcDateTime:yyyyMMdd-HHmmss}";
        var name = stem + extension;
        var serial = 2;
        while (File.Exists(Path.Combine(folder, name)))
        {
            name = $"{stem}_{serial}{extension}";
            serial++;
        }
        return name;
    }

    /// <summary>
    /// <c>{"File": "price_20260803-141522.png", "Price": 12345}</c>; the price is null when the screen
    /// has none.
    /// </summary>
    private static string RowOf(string file, AddPriceTestRequest request) =>
        $"{{\"File\": {JsonSerializer.Serialize(file)}, \"Price\": {request.Price?.ToString() ?? "null"}}}";
}
