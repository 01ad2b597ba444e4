namespace SwBot.Model.Enums;

/// <summary>
/// The licence server's answer to a registration.
/// </summary>
public enum NewUserResult
{
    Created,

    /// <summary>
    /// An answer with nothing to object to: it counts as <see cref="Created"/>.
    /// </summary>
    Default = Created,

    /// <summary>
    /// This machine already has an account.
    /// </summary>
    SecondUser,
    NicknameTaken,
}
