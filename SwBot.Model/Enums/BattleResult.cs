namespace SwBot.Model.Enums;

/// <summary>How a battle ended; Breakage is a battle cut off before its end.</summary>
public enum BattleResult
{
    Win,
    Lose,
    Breakage,
    Escape,
    Raid,
}
