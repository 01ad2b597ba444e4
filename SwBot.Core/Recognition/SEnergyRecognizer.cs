using System.Text.RegularExpressions;
using OpenCvSharp;

namespace SwBot.Core.Recognition;

/// <summary>A screen that shows the energy as {Current}/{Cap}.</summary>
public enum EEnergyScreen
{
    MainScreen,
    RepeatFight,
    Victory,
    VictoryRift,
}

/// <summary>Reads the energy the player has from the {Current}/{Cap} readout of a screen.</summary>
public static class SEnergyRecognizer
{
    /// <summary>Where each screen shows its readout on the 1280x720 screen.</summary>
    private static readonly Dictionary<EEnergyScreen, Rect> Regions = new()
    {
        [EEnergyScreen.MainScreen] = new Rect(0, 0, 1280, 80),
        [EEnergyScreen.RepeatFight] = new Rect(240, 540, 800, 120),
        [EEnergyScreen.Victory] = new Rect(640, 0, 640, 80),
        [EEnergyScreen.VictoryRift] = new Rect(640, 0, 640, 80),
    };

    private const string Whitelist = "0123456789/ ";
    private static readonly Regex Readout = new(@"(\d+)\s*/\s*\d+", RegexOptions.Compiled);

    /// <summary>The current energy on the screenshot at <paramref name="path"/>, or -1 when no readout is read.</summary>
    public static int Recognize(string path, EEnergyScreen screen)
    {
        using Mat shot = SScreenText.Load(path);
        return Parse(SScreenText.Read(shot, Regions[screen], Whitelist));
    }

    /// <summary>The number before the slash of the first {Current}/{Cap}; -1 when there is none.</summary>
    internal static int Parse(string text)
    {
        Match match = Readout.Match(text);
        return match.Success && int.TryParse(match.Groups[1].Value, out int energy) ? energy : -1;
    }
}
