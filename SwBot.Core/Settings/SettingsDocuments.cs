namespace SwBot.Core.Settings;

/// <summary>The main settings of a profile (the document "main").</summary>
public sealed class CMainSettings
{
    public const string DocumentName = "main";

    /// <summary>Where a game day begins, for the routine and the day statistics.</summary>
    public GameDayMode GameDayMode { get; set; }
}

/// <summary>Where a game day begins.</summary>
public enum GameDayMode
{
    /// <summary>At midnight of this computer's clock.</summary>
    LocalTime,

    /// <summary>At the daily reset of the game server.</summary>
    ServerTime,
}

/// <summary>
/// The options of a check the bot makes on a timer, between its battles: the Magic Shop (the
/// document "magicshop") or the arena ("arena").
/// </summary>
public sealed class CCheckOptions
{
    public const string MagicShopDocument = "magicshop";
    public const string ArenaDocument = "arena";

    public bool IsTurnOn { get; set; } = true;

    /// <summary>How long the bot waits after a check before the next one.</summary>
    public int PeriodSeconds { get; set; } = 3600;
}
