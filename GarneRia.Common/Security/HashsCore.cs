using System.Security.Cryptography;
using System.Text;

namespace GarneRia.Common.Security;

/// <summary>
/// Hashes used to keep secrets out of the saved files.
/// </summary>
public static class HashsCore
{
    /// <summary>
    /// SHA-512 of the UTF-8 text, as lower-case hexadecimal.
    /// </summary>
    public static string HashSha512(string text) =>
        Convert.ToHexStringLower(SHA512.HashData(Encoding.UTF8.GetBytes(text)));
}
