namespace SwBot.Model.Enums;

/// <summary>
/// The licence server's answer to a sign-in.
/// </summary>
public enum LoginResult
{
    Ok,

    /// <summary>
    /// An answer with nothing to object to: it counts as <see cref="Ok"/>.
    /// </summary>
    Default = Ok,
    WrongCredentials,
    LicenseExpired,
    HardwareMismatch,
    AlreadyRunning,
    AlreadyRegisteredByAnotherMonitor,
}
