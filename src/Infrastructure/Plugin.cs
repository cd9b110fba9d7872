using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Infrastructure;

/// <summary>
/// Names of the plugin's admin menu node
/// </summary>
public static class Plugin
{
    public static string SystemName => OpenCartMigrationDefaults.SystemName;

    /// <summary>
    /// Resource key of the menu node title
    /// </summary>
    public static string Label => OpenCartMigrationDefaults.ResourcePrefix + "Menu.Label";

    public static class Permissions
    {
        public const string ConfigurationPage = StandardPermission.Configuration.MANAGE_PLUGINS;
    }
}
