// Stand-in of the licence and sign-in server, which can't be reached from here. It always refuses:
// signing in, registering and getting a licence fail with a connection error, and the other calls
// answer nothing. It is compiled into SwBot.Core (linked from SwBot.Core.csproj), where
// RemotingCore uses it until something else is installed. Nothing in it lets a sign-in or a licence
// through.
using System.Net.Sockets;
using RemotingData;
using SwBot.Model;

namespace SwBot.Core.Remoting;

/// <summary>
/// The licence and sign-in server as it is here: unreachable.
/// </summary>
public sealed class RefusingLicenceServer : IUser, IReward, ICommunication
{
    static SocketException Unreachable() => new((int)SocketError.ConnectionRefused);

    public string RegisterNewUser(string nickname, string passwordHash, string hardwareId) => throw Unreachable();
    public string GetTokenForTelegram(User user, string hardwareId) => throw Unreachable();
    public CUserServerInfo GetUserInfo(User user) => throw Unreachable();
    public CLicense GetLicense(CUser user) => throw Unreachable();
    public void CloseInstance(CUser user) { }

    public bool SendGoodReward(User user, byte[] stream, bool isQuiz) => false;
    public void CollectReward(CUser user, Reward reward, byte[] stream, bool isRepeatBattle) { }

    public CNicknameReply SubmitNickname(CUser user, byte[] png) => throw Unreachable();
    public void SendMessageToUser(string token, string message, bool isDisableNotification) { }
    public string GetQuizImagesVersion() => throw Unreachable();
    public byte[] GetQuizImages() => throw Unreachable();
    public CRemoteCommand? GetRemoteCommandFromServer(CUser user) => null;
    public void SendScreenToUser(CUser user, byte[] stream, string? caption) { }
}
