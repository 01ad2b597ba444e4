using RemotingData;

namespace SwBot.Core.Remoting;

/// <summary>
/// The server the bot talks to, one part per kind of call. All three are the licence server
/// stand-in (<see cref="RefusingLicenceServer"/>) until something is installed in their place.
/// </summary>
public static class RemotingCore
{
    private static readonly RefusingLicenceServer Server = new();

    public static IUser User { get; set; } = Server;

    public static IReward Reward { get; set; } = Server;

    public static ICommunication Communication { get; set; } = Server;
}
