using System.Text.RegularExpressions;
using OpenCvSharp;
using SwBot.Core.Recognition;
using SwBot.Model;
using SwBot.Model.Enums;

namespace SwBot.Core.Rewards;

/// <summary>
/// The texts read from a rune's panel (name row, main stat, innate stat, substats) and the rune
/// they make. The inventory shows the panel at <see cref="InventoryPanel"/>; the reward window
/// shows the same panel at its own place.
/// </summary>
public sealed class InventoryRuneReading
{
    /// <summary>The top-left corner of the rune's name row in the inventory.</summary>
    internal static readonly Point InventoryPanel = new(660, 140);

    // The rows of the panel, from its name row's top-left corner.
    private static readonly Rect StarsRow = new(0, -40, 300, 40);
    private static readonly Rect NameRow = new(0, 0, 600, 50);
    private static readonly Rect MainRow = new(0, 60, 600, 50);
    private static readonly Rect InnateRow = new(0, 110, 600, 45);
    private static readonly Rect SubRows = new(0, 160, 600, 200);

    /// <summary>"+12 Swift Rune (2)": the level is left out at +0, words may stand before the set.</summary>
    private static readonly Regex NamePattern = new(@"(?:\+\s*(?<level>\d+)\s+)?(?:.*\s)?(?<set>[A-Za-z]+)\s+Rune\s*\(\s*(?<slot>\d)\s*\)", RegexOptions.Compiled);
    private static readonly Regex StatPattern = new(@"^(?<label>[A-Za-z][A-Za-z .]*?)\s*\+\s*(?<value>\d+)\s*(?<percent>%)?", RegexOptions.Compiled);

    /// <summary>The stats by their label, without spaces and in capitals: flat, then percent.</summary>
    private static readonly Dictionary<string, (StatType Flat, StatType Percent)> Labels = new()
    {
        ["HP"] = (StatType.HpFlat, StatType.HpPercent),
        ["ATK"] = (StatType.AttackFlat, StatType.AttackPercent),
        ["DEF"] = (StatType.DefenseFlat, StatType.DefensePercent),
        ["SPD"] = (StatType.SpeedFlat, StatType.SpeedFlat),
        ["CRIRATE"] = (StatType.CriticalRate, StatType.CriticalRate),
        ["CRIDMG"] = (StatType.CriticalDamage, StatType.CriticalDamage),
        ["RESISTANCE"] = (StatType.Resistance, StatType.Resistance),
        ["ACCURACY"] = (StatType.Accuracy, StatType.Accuracy),
    };

    public string NameText { get; init; } = "";
    public string MainText { get; init; } = "";
    public string InnateText { get; init; } = "";
    public IReadOnlyList<string> SubTexts { get; init; } = [];
    public Rune Rune { get; init; } = new();

    /// <summary>The rune of the inventory screenshot at <paramref name="path"/>; IOException when it can not be read.</summary>
    public static InventoryRuneReading Read(string path)
    {
        using Mat screen = SScreenText.Load(path);
        return Read(screen, InventoryPanel);
    }

    /// <summary>
    /// The rune of the panel whose name row starts at <paramref name="panel"/>; <paramref name="name"/> is
    /// the text of that row when the caller read it already.
    /// </summary>
    internal static InventoryRuneReading Read(Mat screen, Point panel, string? name = null)
    {
        Rect At(Rect row) => new(row.X + panel.X, row.Y + panel.Y, row.Width, row.Height);
        name ??= SScreenText.Read(screen, At(NameRow)).Replace('\n', ' ');
        string main = SScreenText.Read(screen, At(MainRow)).Replace('\n', ' ');
        string innate = SScreenText.Read(screen, At(InnateRow)).Replace('\n', ' ');
        string[] subs = SScreenText.Rows(SScreenText.Read(screen, At(SubRows)));
        var reading = new InventoryRuneReading { NameText = name, MainText = main, InnateText = innate, SubTexts = subs, Rune = Parse(name, main, innate, subs) };
        reading.Rune.Stars = Stars(screen, At(StarsRow));
        return reading;
    }

    /// <summary>
    /// The rune the texts describe. An unread set is None, an unread slot 0; a substat that does
    /// not read as a stat is left out, an innate stat that does not is None.
    /// </summary>
    internal static Rune Parse(string name, string main, string innate, IEnumerable<string> subs)
    {
        Match match = NamePattern.Match(name);
        RuneType set = match.Success && Enum.TryParse(match.Groups["set"].Value, true, out RuneType parsed) && Enum.IsDefined(parsed) ? parsed : RuneType.None;
        return new Rune
        {
            RuneType = set,
            Slot = match.Success ? int.Parse(match.Groups["slot"].Value) : 0,
            Level = match.Groups["level"].Success ? int.Parse(match.Groups["level"].Value) : 0,
            Main = StatOf(main) ?? new Stat(),
            OffStat = StatOf(innate) ?? new Stat(),
            AddStats = subs.Select(StatOf).OfType<Stat>().ToList(),
        };
    }

    /// <summary>"HP +15%", "SPD +6", "CRI Rate +5%"; null for a text that is not a stat.</summary>
    internal static Stat? StatOf(string text)
    {
        Match match = StatPattern.Match(text.Trim());
        if (!match.Success || !Labels.TryGetValue(Regex.Replace(match.Groups["label"].Value, @"[\s.]", "").ToUpperInvariant(), out var types))
            return null;
        return new Stat { StatType = match.Groups["percent"].Success ? types.Percent : types.Flat, Value = int.Parse(match.Groups["value"].Value) };
    }

    /// <summary>The stars: the yellow blobs on the row above the name.</summary>
    private static int Stars(Mat screen, Rect row)
    {
        row = row.Intersect(new Rect(0, 0, screen.Width, screen.Height));
        if (row.Width <= 0 || row.Height <= 0) return 0;
        using Mat hsv = new Mat(screen, row).CvtColor(ColorConversionCodes.BGR2HSV);
        using Mat yellow = hsv.InRange(new Scalar(20, 100, 150), new Scalar(35, 255, 255));
        Cv2.FindContours(yellow, out Point[][] blobs, out _, RetrievalModes.External, ContourApproximationModes.ApproxSimple);
        return blobs.Count(blob => Cv2.ContourArea(blob) >= 20);
    }
}
