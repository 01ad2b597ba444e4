using SwBot.Model.Enums;

namespace SwBot.Core.Rewards;

/// <summary>
/// One reward the bot got: when, where, how the battle ended and what dropped. <see cref="Seq"/> is
/// its number in the reward log (the same in memory and in the database); 0 = not numbered.
/// </summary>
public class CRewardModel
{
    public long Seq { get; set; }

    /// <summary>When the reward came, in UTC.</summary>
    public DateTime DateTime { get; set; } = DateTime.UtcNow;

    /// <summary>How the battle ended; null when the reward was no battle.</summary>
    public BattleResult? Result { get; set; }

    /// <summary>Where the reward came from; null when not known.</summary>
    public TypeOfFarm? TypeOfFarm { get; set; }

    /// <summary>The scenario of a <see cref="Model.Enums.TypeOfFarm.Scenario"/> reward.</summary>
    public Scenario? Scenario { get; set; }

    public Stage? Stage { get; set; }

    public List<CRewardDrop> Drops { get; set; } = [];
}
