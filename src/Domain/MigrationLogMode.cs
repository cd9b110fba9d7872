/*
 * Filters which severities get logged; All, valued zero, is the default.
 */
namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;

public enum MigrationLogMode
{
    All = 0,
    WarningsAndErrors = 10,
    ErrorsOnly = 20
}
