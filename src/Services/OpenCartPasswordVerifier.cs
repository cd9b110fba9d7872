using System.Security.Cryptography;
using System.Text;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;

/// <summary>
/// Recognises and checks the password hashes an OpenCart shop keeps: sha1(salt.sha1(salt.sha1(password))) with the
/// customer's salt, and plain md5 (and plain sha1) of older shops.
/// </summary>
public static class OpenCartPasswordVerifier
{
    /// <summary>
    /// The scheme of a stored hash: "sha1-salt-hex", "legacy-sha1", "md5-salt-hex", "unknown"; null when empty.
    /// </summary>
    public static string Detect(string hash, string salt)
    {
        hash = hash?.Trim();
        if (string.IsNullOrEmpty(hash))
            return null;
        if (hash.Length == 40 && hash.All(char.IsAsciiHexDigit))
            return string.IsNullOrEmpty(salt) ? "legacy-sha1" : "sha1-salt-hex";

        return hash.Length == 32 && hash.All(char.IsAsciiHexDigit) ? "md5-salt-hex" : "unknown";
    }

    /// <summary>
    /// Whether the password matches the stored hash of the given scheme
    /// </summary>
    public static bool Verify(string password, string scheme, string hash, string salt)
    {
        if (string.IsNullOrEmpty(password) || string.IsNullOrWhiteSpace(hash))
            return false;

        hash = hash.Trim();
        return scheme switch
        {
            "sha1-salt-hex" => Same(Sha1(salt + Sha1(salt + Sha1(password))), hash),
            "legacy-sha1" => Same(Sha1(password), hash),
            "md5-salt-hex" => Same(Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(password))), hash),
            _ => false
        };
    }

    private static string Sha1(string text) => Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(text)));

    private static bool Same(string computed, string stored) =>
        CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(computed), Encoding.ASCII.GetBytes(stored.ToLowerInvariant()));
}
