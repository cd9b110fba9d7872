/*
 * Selects what a run does: preview, import, undo or clear. Preview is the zero default.
 */
namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;

public enum MigrationRunMode
{
    Preview = 0,
    Import = 10,
    Undo = 20,
    Clear = 30
}
