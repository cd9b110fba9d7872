/*
 * Severity of a log entry; no member is zero, so a default value matches none of them.
 */
namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;

public enum MigrationLogLevel
{
    Info = 10,
    Warning = 20,
    Error = 30
}
