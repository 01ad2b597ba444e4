using System.Text;
using System.Text.Json;
using SwBot.Daemon.Contracts;

namespace SwBot.Daemon;

/// <summary>
/// Adds a screenshot with the energy the game shows on its screen to the energy tests:
/// the <c>ResourceRecognition</c> folder, one folder per screen, with the
/// screenshot and the energy in its <c>energy.json</c>.
/// </summary>
internal static class EnergyTests
{
    public const string Folder = "ResourceRecognition";
    public const string FileName = "energy.json";

    /// <summary>
    /// The largest energy a test can hold.
    /// </summary>
    private const int MaxEnergy = 9999;

    /// <summary>
    /// The folder of a screen, which is its scenario in the tests of the game.
    /// </summary>
    public static string Scenario(EnergyScreen screen) => screen switch
    {
        EnergyScreen.MainScreen => "MainScreenLastEnergy",
        EnergyScreen.RepeatBattle => "RepeatBattleEnergy",
        EnergyScreen.BattleEnd => "BattleEndLastEnergy",
        EnergyScreen.RiftBattleEnd => "BattleRiftEndLastEnergy",
        _ => throw new ArgumentOutOfRangeException(nameof(screen), screen, null),
    };

    /// <summary>
    /// What is wrong with what the console sent, or null when it is fine.
    /// </summary>
    public static string? Validate(AddEnergyTestRequest request)
    {
        if (!Enum.IsDefined(request.Screen))
        {
            return $"There is no screen {request.Screen}.";
        }

        // 0 and 9999 themselves are allowed.
        if (request.Energy is < 0 or > MaxEnergy)
        {
            return $"The energy is from 0 to {MaxEnergy}.";
        }

        return null;
    }

    /// <summary>
    /// Saves the screenshot in the folder of its screen and adds its row to <c>energy.json</c>;
    /// when that fails, the screenshot is deleted again.
    /// </summary>
    public static EnergyTestAddedDto Add(
        string root, AddEnergyTestRequest request, byte[] screenshot, string extension, DateTimeOffset now)
    {
        // One record at a time: two at once would read the same rows and could pick the same name.
        using Lock.Scope scope = TestDataFolder.Gate.EnterScope();
        string folder = Path.Combine(root, Folder, Scenario(request.Screen));
        Directory.CreateDirectory(folder);

        string catalog = Path.Combine(folder, FileName);
        // An energy.json that is not a JSON array throws here, before the screenshot is written,
        // so nothing is saved.
        List<string> rows = File.Exists(catalog) ? ReadRows(File.ReadAllText(catalog)) : new List<string>();

        // The name is chosen once for all, so its row and its screenshot do not disagree.
        string file = UniqueName(folder, extension, now);
        string picture = Path.Combine(folder, file);
        // The screenshot is written before its row, and is deleted again if the row cannot be
        // saved.
        File.WriteAllBytes(picture, screenshot);

        // The whole file is written beside it and moved over, so energy.json is never left
        // half written.
        string temp = catalog + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            rows.Add(RowOf(file, request));

            // Two rows give "[\n  {…},\n  {…}\n]\n", in UTF-8 with no byte order mark.
            File.WriteAllText(temp, "[\n" + string.Join(",\n", rows.Select(row => "  " + row)) + "\n]\n",
                new UTF8Encoding(false));
            File.Move(temp, catalog, overwrite: true);
        } catch
        {
            File.Delete(picture);
            File.Delete(temp);
            throw;
        }

        // The count includes the row just added.
        return new EnergyTestAddedDto(file, folder, rows.Count);
    }

    /// <summary>
    /// The rows, one per test. They are kept as they are, so an editing of the file is not
    /// rewritten by the console's format.
    /// </summary>
    private static List<string> ReadRows(string json)
    {
        using JsonDocument document = JsonDocument.Parse(json);
        return document.RootElement.EnumerateArray().Select(row => row.GetRawText()).ToList();
    }

    /// <summary>
    /// A name the folder does not have: energy_yyyyMMdd-HHmmss, then
    /// _2, _3, ... when the console sends more than one in a second.
    /// </summary>
    private static string UniqueName(string folder, string extension, DateTimeOffset now)
    {
        // The time is taken in UTC, whatever offset the console sent.
        string @base = $"energy_{now.UtcDateTime:yyyyMMdd-HHmmss}";
        string file = @base + extension;

        // Only the files in the folder are checked, not the rows of energy.json. The first repeat
        // in a second is _2.
        for (int copy = 2; File.Exists(Path.Combine(folder, file)); copy++)
        {
            file = $"{@base}_{copy}{extension}";
        }

        return file;
    }

    /// <summary>
    /// Only the two fields of the test, on one line.
    /// </summary>
    private static string RowOf(string file, AddEnergyTestRequest request) =>
        '{' + $"\"File\": {JsonSerializer.Serialize(file)}, \"Energy\": {request.Energy}" + '}';
}
