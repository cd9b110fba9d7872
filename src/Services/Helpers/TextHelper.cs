using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;

public static class TextHelper
{
    private const int MinimumSecretLength = 4;
    public const string SecretMask = "********";

    public static string GetHash(string? text)
    {
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty)));
    }

    public static string Truncate(string text, int maxLength)
    {
        return string.IsNullOrEmpty(text) || text.Length <= maxLength ?
            text : $"{text.Substring(0, maxLength)}{Environment.NewLine}[truncated, original length {text.Length}]";
    }

    public static string Mask(string text, params string[] secrets)
    {
        if (string.IsNullOrEmpty(text) || secrets is null)
            return text;

        foreach (var secret in secrets.Where(secret => !string.IsNullOrEmpty(secret)).SelectMany(secret => new[] { secret, secret.Trim() }).Distinct())
            if (secret.Length >= MinimumSecretLength)
                text = text.Replace(secret, SecretMask, StringComparison.Ordinal);

        return text;
    }

    public static string MaskJsonSecrets(string json)
    {
        return string.IsNullOrEmpty(json) ? json : Regex.Replace(json, @"(""(?:X-Woo-Secret|Authorization|X-Opshop-Client-Secret|X-Opshop-ID|X-Migration-Plugin-Secret|X-Migration-Secret)""\s*:\s*)""(?:[^""\\]|\\.)*""", @"$1""********""", RegexOptions.IgnoreCase);
    }
}
