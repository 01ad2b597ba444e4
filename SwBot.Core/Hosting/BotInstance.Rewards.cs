using SwBot.Core.Rewards;

namespace SwBot.Core.Hosting;

public partial class BotInstance
{
    /// <summary>The reward log of the bot's profile.</summary>
    public IRewardLog Rewards => Part(() => new CRewardLog(ProfileId));
}
