/*
 * Checks emulator settings against fixed targets: a 1280 x 720 screen, 240 dpi, the OpenGL
 * renderer, and floors for RAM and CPU count. Issues reports each mismatch with its current and
 * target values as invariant-culture text. Fix builds a settings object that holds only the values
 * to change, and it uses the higher floors for the Recommended preset. Both skip any setting whose
 * current value is null, and both use the same screen check.
 */
using GarneRia.Engine.Device;
using SwBot.Daemon.Contracts;

namespace SwBot.Daemon;

static class EmulatorRequirements
{
    public const int Dpi = 240;
    public const int MinRamMb = 3072;
    public const int RecommendedRamMb = 4096;
    public const int MinCpus = 2;
    public const int RecommendedCpus = 4;
    public const EmulatorRenderer Renderer = EmulatorRenderer.OpenGL;

    public static IReadOnlyList<EmulatorSettingIssueDto> Issues(EmulatorSettings settings)
    {
        var issues = new List<EmulatorSettingIssueDto>();

        if (WrongScreen(settings))
            issues.Add(new EmulatorSettingIssueDto(EmulatorSetting.Resolution, $"{settings.Width} x {settings.Height}", "1280 x 720"));
        if (settings.Dpi is { } dpi && dpi != Dpi)
            issues.Add(new EmulatorSettingIssueDto(EmulatorSetting.Dpi, Text(dpi), Text(Dpi)));
        // Issues always compares against the minimum floors. So 3072 MB passes here, even though
        // Fix with the Recommended preset would raise it to 4096.
        if (settings.RamMb is { } ram && ram < MinRamMb)
            issues.Add(new EmulatorSettingIssueDto(EmulatorSetting.Ram, Text(ram), Text(MinRamMb)));
        if (settings.Cpus is { } cpus && cpus < MinCpus)
            issues.Add(new EmulatorSettingIssueDto(EmulatorSetting.Cpus, Text(cpus), Text(MinCpus)));
        if (settings.Renderer is { } renderer && renderer != Renderer)
            issues.Add(new EmulatorSettingIssueDto(EmulatorSetting.Renderer, renderer.ToString(), Renderer.ToString()));

        return issues;
    }

    // The preset decides the floors; unknown values and values that already fit stay untouched.
    public static EmulatorSettings? Fix(EmulatorSettings settings, EmulatorPreset preset)
    {
        var display = WrongScreen(settings);
        var recommended = preset == EmulatorPreset.Recommended;
        var ram = recommended ? RecommendedRamMb : MinRamMb;
        var cpus = recommended ? RecommendedCpus : MinCpus;
        var changes = new EmulatorSettings(
            display ? 1280 : null,
            display ? 720 : null,
            settings.Dpi is { } currentDpi && currentDpi != Dpi ? Dpi : null,
            settings.RamMb is { } currentRam && currentRam < ram ? ram : null,
            settings.Cpus is { } currentCpus && currentCpus < cpus ? cpus : null,
            settings.Renderer is { } currentRenderer && currentRenderer != Renderer ? Renderer : null);

        return changes == EmulatorSettings.Unknown ? null : changes;
    }

    /// <summary>
    /// Both dimensions must be known. 720 x 1280 counts as wrong, so a portrait layout is reported
    /// and fixed too.
    /// </summary>
    static bool WrongScreen(EmulatorSettings settings) =>
        settings.Width is { } width && settings.Height is { } height &&
        (width != 1280 || height != 720);

    /// <summary>
    /// Invariant culture keeps numbers such as 3072 free of locale-specific group separators.
    /// </summary>
    static string Text(int value) => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
}
