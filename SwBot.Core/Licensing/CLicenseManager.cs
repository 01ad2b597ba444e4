using GarneRia.Common;
using SwBot.Core.Remoting;
using SwBot.Model;

namespace SwBot.Core.Licensing;

/// <summary>
/// The licence of a signed-in account, as the server last gave it. Made without asking the server:
/// <see cref="LastLicense"/> is null until <see cref="Refresh"/> gets one.
/// </summary>
public sealed class CLicenseManager
{
    private readonly CUser _user;

    public CLicenseManager(CUser user) => _user = user;

    public CLicense? LastLicense { get; private set; }

    /// <summary>
    /// Asks the server for the licence. When it can't be had, the last one is kept.
    /// </summary>
    public CLicense? Refresh()
    {
        try
        {
            LastLicense = RemotingCore.User.GetLicense(_user);
        }
        catch (Exception error)
        {
            Log.Error(error, "The licence of " + _user.Nickname + " could not be read.");
        }
        return LastLicense;
    }
}
