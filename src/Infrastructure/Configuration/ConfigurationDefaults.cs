namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Infrastructure.Configuration;

/// <summary>
/// Values of the settings page drop-downs
/// </summary>
public static class ConfigurationDefaults
{
    /// <summary>
    /// Value of the "default / none" entry of the store, tax category and topic template lists (read back as an int)
    /// </summary>
    public static string DefaultStorePlaceholder => "0";
}
