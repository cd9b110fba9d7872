namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.SeoMigration;

/// <summary>
/// Status code choices of the settings page for redirects from old shop URLs
/// </summary>
public enum SeoRedirectStatusCode
{
    NoRedirect = 0,
    Permanenct = 301
}
