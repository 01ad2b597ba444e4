using GarneRia.Common;
using SwBot.Core.Settings;
using SwBot.Model;
using SwBot.Model.Enums;

namespace SwBot.Core.Runes;

/// <summary>The file of rune profiles a farmer shares: <see cref="CRuneProfileSettings"/> as <see cref="CJsonHelper"/> writes it.</summary>
public static class SRuneProfiles
{
    /// <summary>Throws <see cref="System.Text.Json.JsonException"/> or <see cref="FormatException"/> on text that holds no profiles.</summary>
    public static CRuneProfileSettings Deserialize(string? text) =>
        CJsonHelper.Deserialize<CRuneProfileSettings>(text) ?? throw new FormatException("The file is empty.");

    public static string Serialize(CRuneProfileSettings settings) => CJsonHelper.Serialize(settings);
}

/// <summary>The rune profiles a settings profile starts from.</summary>
public static class SRuneProfileDefaults
{
    public static CRuneProfileSettings CreateSettings() => new()
    {
        MinimumPercent = 80,
        ShopMinimumPercent = 91,
        Profiles =
        [
            Profile("Speed", 1, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5),
            Profile("Damage", 0.8, 1, 1, 0.2, 1, 0.2, 0.2),
            Profile("Bruiser", 0.8, 0.3, 0.3, 1, 0.3, 1, 0.6),
            Profile("Support", 1, 0.2, 0.2, 0.7, 0.2, 0.7, 1),
        ],
    };

    /// <summary>A profile from the weights of speed, crit rate, crit damage, HP%, ATK%, DEF% and resistance/accuracy; flat stats weigh a quarter of their percent.</summary>
    private static CRuneProfile Profile(string name, double spd, double rate, double damage, double hp, double atk, double def, double resAcc)
    {
        var profile = CRuneProfile.CreateDefault(name);
        var weights = new Dictionary<StatType, double>
        {
            [StatType.SpeedFlat] = spd, [StatType.CriticalRate] = rate, [StatType.CriticalDamage] = damage,
            [StatType.HpPercent] = hp, [StatType.AttackPercent] = atk, [StatType.DefensePercent] = def,
            [StatType.HpFlat] = hp / 4, [StatType.AttackFlat] = atk / 4, [StatType.DefenseFlat] = def / 4,
            [StatType.Resistance] = resAcc, [StatType.Accuracy] = resAcc,
        };
        profile.SubstatRatios = weights;
        foreach (var mains in profile.SlotMainRatios.Values)
            foreach (var stat in mains.Keys.ToList())
                mains[stat] = weights[stat];
        return profile;
    }
}

/// <summary>The rune profiles of one settings profile, kept as its document "RuneProfiles".</summary>
public class CRuneProfiles(Guid profile)
{
    public const string DocumentName = "RuneProfiles";

    public CRuneProfileSettings Settings { get; set; } =
        ProfileDocuments.Load<CRuneProfileSettings>(profile, DocumentName) ?? SRuneProfileDefaults.CreateSettings();

    /// <summary>Throws IOException or UnauthorizedAccessException.</summary>
    public void Save() => ProfileDocuments.Save(profile, DocumentName, Settings);
}
