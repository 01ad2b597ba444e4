using SwBot.Core.Runes;
using SwBot.Core.Settings;
using SwBot.Model.Enums;

namespace SwBot.Core.Services;

/// <summary>
/// The grind filters (grindstones and enchanted gems) of a settings profile, kept as its document
/// "GrindFilters"; a profile that has none starts from <see cref="GetDefaultFilters"/>.
/// </summary>
public class CGrindFilters(CGrindFilter[] filters, Guid? profile)
{
    public const string DocumentName = "GrindFilters";

    public CGrindFilter[] GrindFilters { get; set; } = filters;

    public static CGrindFilters Load(Guid profile) =>
        new(ProfileDocuments.Load<CGrindFilter[]>(profile, DocumentName) ?? GetDefaultFilters(), profile);

    /// <summary>Throws IOException or UnauthorizedAccessException.</summary>
    public void Save() => ProfileDocuments.Save(profile ?? throw new InvalidOperationException("These filters belong to no profile."),
        DocumentName, GrindFilters);

    /// <summary>Speed from hero up, percent stats, crit and res/acc from legend up, of any set.</summary>
    public static CGrindFilter[] GetDefaultFilters() =>
    [
        new(true, "Speed and legend percent", true, [RuneType.None],
        [
            new(StatType.SpeedFlat, Grade.Hero), new(StatType.HpPercent, Grade.Legend), new(StatType.AttackPercent, Grade.Legend),
            new(StatType.DefensePercent, Grade.Legend), new(StatType.CriticalRate, Grade.Legend), new(StatType.CriticalDamage, Grade.Legend),
            new(StatType.Resistance, Grade.Legend), new(StatType.Accuracy, Grade.Legend),
        ]),
    ];
}
