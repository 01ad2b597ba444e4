using SwBot.Model;

namespace SwBot.Daemon;

/// <summary>
/// Starts the bot host of a signed-in user, and stops it.
/// </summary>
public interface IHostStarter
{
    BotHost Start(CUser user);

    void Stop(BotHost host);
}
