namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;

/// <summary>
/// Texts of the helpers' warnings: a warn-once key and its message.
/// </summary>
public static class Strings
{
    public const string NotInNopCommerce = "country-not-in-nopcommerce";
    public const string MissingCountryFor = "The country is not in nopCommerce, the address is saved without it";
}
