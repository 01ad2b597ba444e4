using SwBot.Model;
using SwBot.Model.Enums;

namespace RemotingData;

/// <summary>
/// The account calls of the licence and sign-in server.
/// </summary>
public interface IUser
{
    /// <summary>
    /// Answers the <see cref="NewUserResult"/> name, followed by ':' and the nickname already
    /// registered from this machine when it is <see cref="NewUserResult.SecondUser"/>.
    /// </summary>
    string RegisterNewUser(string nickname, string passwordHash, string hardwareId);
    string GetTokenForTelegram(User user, string hardwareId);

    /// <summary>
    /// Checks the credentials of <paramref name="user"/>: the sign-in.
    /// </summary>
    CUserServerInfo GetUserInfo(User user);
    CLicense GetLicense(CUser user);

    /// <summary>
    /// Tells the server the bot of the account stopped on this machine.
    /// </summary>
    void CloseInstance(CUser user);
}

/// <summary>
/// The reward calls of the server.
/// </summary>
public interface IReward
{
    bool SendGoodReward(User user, byte[] stream, bool isQuiz);
    void CollectReward(CUser user, Reward reward, byte[] stream, bool isRepeatBattle);
}

/// <summary>
/// The messages between the bot, the server and the user's Telegram.
/// </summary>
public interface ICommunication
{
    CNicknameReply SubmitNickname(CUser user, byte[] png);
    void SendMessageToUser(string token, string message, bool isDisableNotification);
    string GetQuizImagesVersion();
    byte[] GetQuizImages();
    CRemoteCommand? GetRemoteCommandFromServer(CUser user);
    void SendScreenToUser(CUser user, byte[] stream, string? caption);
}

/// <summary>
/// The credentials a sign-in sends.
/// </summary>
public sealed record User(string Nickname, string PasswordHash, string HardwareId);

/// <summary>
/// A reward the bot collected, as the server records it.
/// </summary>
public sealed record Reward(string Name, int Count);

/// <summary>
/// The server's answer to a sign-in.
/// </summary>
public sealed record CUserServerInfo(LoginResult Result);

/// <summary>
/// A command the user sent to the bot through the server.
/// </summary>
public sealed record CRemoteCommand(string Command);

/// <summary>
/// The server's answer to a nickname submitted for the trial, with the licence it grants if any.
/// </summary>
public sealed record CNicknameReply(TrialState State, CLicense? License);
