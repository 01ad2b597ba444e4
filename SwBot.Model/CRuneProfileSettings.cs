namespace SwBot.Model;

/// <summary>
/// The rune profiles of a settings profile: a rune is good when its percent of the ideal points
/// (SwBot.Core.Runes.SRuneProfileScore) reaches MinimumPercent in its best profile; a rune the
/// shop offers needs ShopMinimumPercent.
/// </summary>
public class CRuneProfileSettings
{
    public double MinimumPercent { get; set; } = 80;

    public double ShopMinimumPercent { get; set; } = 91;

    public List<CRuneProfile> Profiles { get; set; } = [];
}
