namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Logger;

/// <summary>
/// Where the plugin keeps its files: the debug log and the bridge template
/// </summary>
public static class PluginLog
{
    /// <summary>
    /// Assembly name; without OpenCartMigrationDefaults.PluginSystemName it is the plugin folder name
    /// </summary>
    public static string SystemName => typeof(PluginLog).Assembly.GetName().Name;

    /// <summary>
    /// Virtual plugin folder
    /// </summary>
    public static string Folder => OpenCartMigrationDefaults.PluginFolder.TrimEnd('/');
}
