/*
 * Tests NewAccountRules, LoginService and CLicenseManager against RemotingCore.User, either the
 * server in place by default, which refuses, or AcceptingSignIn, which accepts any sign-in. Each
 * test saves into a fresh temp folder set as AppPaths.LocalApplicationFolder. Dispose puts back
 * the server found at construction, so a replacement installed by one test never reaches the next.
 */
using GarneRia.Common.Security;
using RemotingData;
using SwBot.Core.Licensing;
using SwBot.Core.Paths;
using SwBot.Core.Remoting;
using SwBot.Model;
using SwBot.Model.Enums;

namespace SwBot.Tests.Accounts;

/// <summary>
/// Sets the static AppPaths and RemotingCore, so its tests run one at a time with the others that do.
/// </summary>
[Collection("AppPaths")]
public class LoginServiceTests : IDisposable
{
    readonly string _folder = Directory.CreateTempSubdirectory("swbot-login").FullName;
    readonly IUser _server = RemotingCore.User;

    public LoginServiceTests() => AppPaths.LocalApplicationFolder = _folder;

    public void Dispose()
    {
        RemotingCore.User = _server;
        Directory.Delete(_folder, true);
    }

    /// <summary>
    /// Nicknames are judged after trimming: "  abc  " passes as three letters, "ab" is too short,
    /// and the inner spaces of "a b c" break the character rule; "short" is too short for a
    /// password.
    /// </summary>
    [Theory]
    [InlineData("ab", "secret1", AccountProblem.NicknameLength)]
    [InlineData("  abc  ", "secret1", AccountProblem.None)]
    [InlineData("a b c", "secret1", AccountProblem.NicknameCharacters)]
    [InlineData("player_1", "short", AccountProblem.PasswordLength)]
    public void New_account_rules(string nickname, string password, AccountProblem expected) =>
        Assert.Equal(expected, NewAccountRules.Check(nickname, password));

    [Fact]
    public void The_licence_server_stand_in_refuses_and_nothing_is_saved()
    {
        var login = new LoginService();
        var user = LoginService.NewManagerUser();

        // With the refusing server, sign-in and registration report ConnectionFailed, nothing is
        // saved so the saved sign-in gives null, and the licence manager's Refresh gives null.
        Assert.True(login.LogIn(user, "player", "secret1").ConnectionFailed);
        Assert.True(login.Register("player", "secret1").ConnectionFailed);
        Assert.Null(login.LogInWithSavedCredentials(LoginService.NewManagerUser()));
        Assert.Null(new CLicenseManager(user).Refresh());
    }

    [Fact]
    public void Accepted_credentials_are_saved_until_forgotten()
    {
        var server = new AcceptingSignIn();
        RemotingCore.User = server;
        var login = new LoginService();

        // " player " is saved as "player"; LogInWithSavedCredentials then fills the new user from
        // the saved login and signs in with it.
        Assert.Equal(LoginResult.Ok, login.LogIn(LoginService.NewManagerUser(), " player ", "secret1").Status);

        var user = LoginService.NewManagerUser();
        Assert.Equal(LoginResult.Ok, login.LogInWithSavedCredentials(user)!.Status);
        Assert.Equal("player", user.Nickname);
        // Only the SHA-512 hash of the password is kept: login.json never holds "secret1" itself.
        Assert.Equal(HashsCore.HashSha512("secret1"), user.PasswordHash);
        // The server received the nickname, hash and hardware id of the user the saved sign-in
        // filled in, compared by value.
        Assert.Equal(new User("player", user.PasswordHash, user.HardwareId), server.Last);
        Assert.DoesNotContain("secret1", File.ReadAllText(Path.Combine(_folder, "login.json")));

        login.ForgetSavedCredentials();
        Assert.Null(login.LogInWithSavedCredentials(LoginService.NewManagerUser()));
    }

    [Fact]
    public void A_second_account_of_the_machine_names_the_first()
    {
        RemotingCore.User = new AcceptingSignIn();
        // The registration answer "SecondUser:player" becomes the result SecondUser plus the
        // nickname of the account this machine already has.
        var attempt = new LoginService().Register("other", "secret1");
        Assert.Equal((NewUserResult?)NewUserResult.SecondUser, attempt.Status);
        Assert.Equal("player", attempt.ExistingNickname);
    }

    /// <summary>
    /// Accepts any sign-in; registration answers that the machine has an account already. No licence.
    /// </summary>
    sealed class AcceptingSignIn : IUser
    {
        /// <summary>
        /// The last User passed to GetUserInfo, for the test to inspect.
        /// </summary>
        public User? Last;
        public string RegisterNewUser(string nickname, string passwordHash, string hardwareId) => "SecondUser:player";
        /// <summary>
        /// Calls these tests don't make throw NotSupportedException, so reaching one fails the
        /// test.
        /// </summary>
        public string GetTokenForTelegram(User user, string hardwareId) => throw new NotSupportedException();
        public CUserServerInfo GetUserInfo(User user)
        {
            Last = user;
            return new(LoginResult.Ok);
        }
        public CLicense GetLicense(CUser user) => throw new NotSupportedException();
        public void CloseInstance(CUser user) { }
    }
}
