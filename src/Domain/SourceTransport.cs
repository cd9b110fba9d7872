/*
 * How the old shop is reached: a direct MySQL connection, or the bridge helper script.
 */
namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;

public enum SourceTransport
{
    MySql = 0,
    Bridge = 10
}
