/*
 * Recognizer readings become the DTOs the developer console gets, and the console's screen choices
 * become the core enums the recognizers take. Every DTO starts with the engine's type name and the
 * elapsed milliseconds, and carries the screenshot id. Currency and reward DTOs also carry the
 * names of the types that recognizer can report.
 */
using GarneRia.Engine.Vision.RapidOcr;
using SwBot.Core.Recognition;
using SwBot.Core.Rewards;
using SwBot.Model;
using SwBot.Core.Services;
using SwBot.Model.Enums;

namespace SwBot.Daemon;

/// <summary>The readings of the developer tools as the console gets them, and the console's screens as the recognizers take them.</summary>
internal static class DeveloperMapper
{
    /// <summary>The OCR engine the recognizers read with.</summary>
    private const string Engine = nameof(RapidOcrEngine);

    /// <summary>The rune read, with the names of the enabled filters it passes as it is.</summary>
    public static IdentifyRuneDto ToDto(InventoryRuneReading reading, long elapsedMs, string screenshotId,
        CRuneFilters filters, CRuneProfileSettings profiles) => new(
        Engine, elapsedMs, reading.NameText, reading.MainText, reading.InnateText, reading.SubTexts,
        RewardMapper.ToDto(reading.Rune, profiles)!,
        filters.Check(reading.Rune).Passed.Select(index => filters.RuneFilters[index].Name).ToList(),
        screenshotId);

    /// <summary>
    /// Every RewardType name goes along with the reading. Unlike the identify DTO, the mapped rune
    /// is not asserted non-null here.
    /// </summary>
    public static RecognizeRewardDto ToDto(RewardRecognition reading, long elapsedMs, string screenshotId,
        CRuneProfileSettings profiles) => new(
        Engine, elapsedMs, reading.Found, reading.Kind, reading.Title, reading.Name, reading.Count,
        reading.Type.ToString(), reading.Description, RewardMapper.ToDto(reading.Rune, profiles), screenshotId,
        Enum.GetNames<RewardType>());

    /// <summary>
    /// The names sent are those of SCurrencyRecognizer.CurrencyTypes, not every RewardType.
    /// </summary>
    public static RecognizeCurrencyDto ToDto(IReadOnlyList<CRewardDrop> drops, long elapsedMs, string screenshotId) => new(
        Engine, elapsedMs, ToDto(drops), screenshotId, Names(SCurrencyRecognizer.CurrencyTypes));

    /// <summary>
    /// The same shape as the currency DTO, but the names come from
    /// SRepeatBattleResultReader.CurrencyTypes.
    /// </summary>
    public static RecognizeRepeatBattleDto ToDto(CRepeatBattleResult reading, long elapsedMs, string screenshotId) => new(
        Engine, elapsedMs, reading.Done, ToDto(reading.Currency), reading.IsLostBattle, screenshotId,
        Names(SRepeatBattleResultReader.CurrencyTypes));

    public static RecognizeEnergyDto ToDto(EnergyScreen screen, int energy, long elapsedMs, string screenshotId) =>
        new(Engine, elapsedMs, screen, energy, screenshotId);

    public static RecognizePriceDto ToDto(PriceScreen screen, int price, long elapsedMs, string screenshotId) =>
        new(Engine, elapsedMs, screen, price, screenshotId);

    public static RecognizeArenaGloryDto ToDto(int glory, long elapsedMs, string screenshotId) =>
        new(Engine, elapsedMs, glory, screenshotId);

    /// <summary>
    /// The names differ between the two enums, for example BattleEnd maps to Victory. Any value
    /// without a case throws ArgumentOutOfRangeException, so a new EnergyScreen member needs a case
    /// here.
    /// </summary>
    public static EEnergyScreen ToCore(EnergyScreen screen) => screen switch
    {
        EnergyScreen.MainScreen => EEnergyScreen.MainScreen,
        EnergyScreen.RepeatBattle => EEnergyScreen.RepeatFight,
        EnergyScreen.BattleEnd => EEnergyScreen.Victory,
        EnergyScreen.RiftBattleEnd => EEnergyScreen.VictoryRift,
        _ => throw new ArgumentOutOfRangeException(nameof(screen), screen, null),
    };

    /// <summary>
    /// Only RuneDropSell and ShopBuy map. Any other value throws.
    /// </summary>
    public static EPriceScreen ToCore(PriceScreen screen) => screen switch
    {
        PriceScreen.RuneDropSell => EPriceScreen.RuneDrop,
        PriceScreen.ShopBuy => EPriceScreen.Shops,
        _ => throw new ArgumentOutOfRangeException(nameof(screen), screen, null),
    };

    /// <summary>
    /// Drops keep their order, and each type goes as its enum name.
    /// </summary>
    private static List<CurrencyDropDto> ToDto(IEnumerable<CRewardDrop> drops) =>
        drops.Select(drop => new CurrencyDropDto(drop.Type.ToString(), drop.Count)).ToList();

    private static List<string> Names(IEnumerable<RewardType> types) => types.Select(type => type.ToString()).ToList();
}
