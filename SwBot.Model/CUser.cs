namespace SwBot.Model;

/// <summary>
/// The account the bot works under, as this machine signed it in.
/// </summary>
public class CUser
{
    public string Nickname { get; set; } = string.Empty;

    /// <summary>
    /// HashSha512 of the password; null until the user signs in.
    /// </summary>
    public string? PasswordHash { get; set; }

    /// <summary>
    /// The id of the machine the account runs on, sent with every sign-in.
    /// </summary>
    public string HardwareId { get; set; } = string.Empty;
}
