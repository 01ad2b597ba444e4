using GarneRia.Common;
using GarneRia.Common.Security;
using RemotingData;
using SwBot.Core.Paths;
using SwBot.Core.Remoting;
using SwBot.Model;
using SwBot.Model.Enums;

namespace SwBot.Core.Licensing;

/// <summary>
/// Signs in and registers through the licence server (<see cref="RemotingCore.User"/>), and keeps the
/// last accepted credentials so the next start signs in by itself. The password is never kept, only
/// <see cref="HashsCore.HashSha512"/> of it.
/// </summary>
public sealed class LoginService
{
    private const string FileName = "login.json";

    private static string FilePath => Path.Combine(AppPaths.LocalApplicationFolder, FileName);

    /// <summary>
    /// A user of this machine, not signed in yet. Asks no server.
    /// </summary>
    public static CUser NewManagerUser() => new() { HardwareId = HardwareId() };

    /// <summary>
    /// Signs in with the saved credentials; null when none are saved.
    /// </summary>
    public LoginAttempt? LogInWithSavedCredentials(CUser user)
    {
        Saved? saved;
        try
        {
            saved = CJsonHelper.Deserialize<Saved>(File.ReadAllText(FilePath));
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or System.Text.Json.JsonException)
        {
            return null;
        }
        return saved is null ? null : LogInWithHash(user, saved.Nickname, saved.PasswordHash);
    }

    public LoginAttempt LogIn(CUser user, string nickname, string password) =>
        LogInWithHash(user, nickname.Trim(), HashsCore.HashSha512(password));

    public RegistrationAttempt Register(string nickname, string password)
    {
        string reply;
        try
        {
            reply = RemotingCore.User.RegisterNewUser(nickname.Trim(), HashsCore.HashSha512(password), HardwareId());
        }
        catch (Exception error)
        {
            return new(null, null, error);
        }
        // "SecondUser:nickname" carries the account this machine already has.
        var parts = reply.Split(':', 2);
        return Enum.TryParse<NewUserResult>(parts[0], out var status)
            ? new(status, parts.Length > 1 ? parts[1] : null, null)
            : new(null, null, new InvalidDataException("The server answered the registration with: " + reply));
    }

    public void ForgetSavedCredentials()
    {
        if (File.Exists(FilePath))
            File.Delete(FilePath);
    }

    /// <summary>
    /// The credentials are saved once the server accepts them, an expired licence included.
    /// </summary>
    private static LoginAttempt LogInWithHash(CUser user, string nickname, string passwordHash)
    {
        user.Nickname = nickname;
        user.PasswordHash = passwordHash;
        LoginResult status;
        try
        {
            status = RemotingCore.User.GetUserInfo(new User(nickname, passwordHash, user.HardwareId)).Result;
        }
        catch (Exception error)
        {
            return new(null, error);
        }
        if (status is LoginResult.Ok or LoginResult.LicenseExpired)
            Save(new Saved(nickname, passwordHash));
        return new(status, null);
    }

    private static void Save(Saved saved)
    {
        try
        {
            Directory.CreateDirectory(AppPaths.LocalApplicationFolder);
            File.WriteAllText(FilePath, CJsonHelper.Serialize(saved));
            if (!OperatingSystem.IsWindows())
                File.SetUnixFileMode(FilePath, UnixFileMode.UserRead | UnixFileMode.UserWrite);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            Log.Error(error, "The credentials could not be saved.");
        }
    }

    /// <summary>
    /// This machine's id: Windows' MachineGuid, else the machine-id of systemd, else its name;
    /// sent hashed.
    /// </summary>
    private static string HardwareId()
    {
        string? id = null;
        try
        {
            id = OperatingSystem.IsWindows()
                ? Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography", "MachineGuid", null) as string
                : File.ReadAllText("/etc/machine-id").Trim();
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or System.Security.SecurityException)
        {
        }
        return HashsCore.HashSha512(string.IsNullOrEmpty(id) ? Environment.MachineName : id);
    }

    private sealed record Saved(string Nickname, string PasswordHash);
}
