/*
 * Install swaps the shared RemotingCore user, reward and communication services for offline
 * versions. These throw InvalidOperationException, return empty or false, or do nothing. The
 * communication service wraps whatever was installed before it and forwards only the two quiz
 * image calls to it. A second Install therefore nests one offline wrapper inside another.
 */
using RemotingData;
using SwBot.Core.Remoting;
using SwBot.Model;

namespace SwBot.Daemon;

static class OfflineRemoting
{
    public static void Install()
    {
        RemotingCore.User = new OfflineUser();
        RemotingCore.Reward = new OfflineReward();
        // The current Communication is read before the assignment, so quiz image calls still reach
        // the previously installed service.
        RemotingCore.Communication = new OfflineCommunication(RemotingCore.Communication);
    }

    static InvalidOperationException Offline() => new("The developer daemon does not talk to the server.");

    sealed class OfflineUser : IUser
    {
        public string RegisterNewUser(string nickname, string passwordHash, string hardwareId) => throw Offline();
        public string GetTokenForTelegram(User user, string hardwareId) => string.Empty;
        public CUserServerInfo GetUserInfo(User user) => throw Offline();
        public CLicense GetLicense(CUser user) => throw Offline();
        public void CloseInstance(CUser user) { }
    }

    sealed class OfflineReward : IReward
    {
        public bool SendGoodReward(User user, byte[] stream, bool isQuiz) => false;
        public void CollectReward(CUser user, Reward reward, byte[] stream, bool isRepeatBattle) { }
    }

    sealed class OfflineCommunication(RemotingData.ICommunication server) : RemotingData.ICommunication
    {
        /// <summary>
        /// Every nickname submission is answered as a trial with no further data.
        /// </summary>
        public CNicknameReply SubmitNickname(CUser user, byte[] png) => new(Model.Enums.TrialState.Trial, null);
        public void SendMessageToUser(string token, string message, bool isDisableNotification) { }
        public string GetQuizImagesVersion() => server.GetQuizImagesVersion();
        public byte[] GetQuizImages() => server.GetQuizImages();
        public CRemoteCommand? GetRemoteCommandFromServer(CUser user) => null;
        public void SendScreenToUser(CUser user, byte[] stream, string? caption) { }
    }
}
