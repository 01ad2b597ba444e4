using System.Security.Cryptography;
using System.Text;

namespace SwBot.Daemon;

/// <summary>
/// The access token of the daemon's API (daemon.json, the Bearer header, the #token of the links).
/// </summary>
public sealed class DaemonToken
{
    private readonly byte[] _bytes;

    public DaemonToken(string value)
    {
        Value = value;
        _bytes = Encoding.UTF8.GetBytes(value);
    }

    public string Value { get; }

    /// <summary>32 random bytes as base64url: 43 characters.</summary>
    public static DaemonToken Generate() =>
        new(Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_'));

    /// <summary>Compared in constant time, so the time taken tells nothing of the token.</summary>
    public bool IsValid(string? candidate) =>
        candidate is not null && CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(candidate), _bytes);
}

/// <summary>
/// What <see cref="SessionStore.Check"/> found of a session id.
/// </summary>
public enum SessionCheck
{
    Invalid,
    Valid,

    /// <summary>Valid, and its lifetime starts again: the cookie is to be sent again.</summary>
    Renewed,
}
