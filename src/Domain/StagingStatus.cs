/*
 * State of each staging row; Pending, at zero, is the state of rows not yet loaded.
 */
namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;

public enum StagingStatus
{
    Pending = 0,
    Loaded = 10,
    Failed = 20,
    Skipped = 30
}
