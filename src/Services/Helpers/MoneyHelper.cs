using System.Globalization;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;

public static class MoneyHelper
{
    /// <summary>
    /// Rounds to the four decimals nopCommerce stores amounts (and weights) with.
    /// </summary>
    public static decimal Round(decimal value)
    {
        return Math.Round(value, 4, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Formats an amount for notes and log lines, e.g. "12.50 EUR".
    /// </summary>
    public static string Format(decimal value, string currencyCode)
    {
        return $"{value.ToString("0.00##", CultureInfo.InvariantCulture)} {currencyCode}".TrimEnd();
    }
}
