using SwBot.Core.Rewards;

namespace SwBot.Daemon;

public partial interface IBot
{
    /// <summary>The reward log of the bot's profile.</summary>
    IRewardLog Rewards { get; }
}
