/*
 * Lifecycle state of a whole run, from Created at zero through its finished, failed, cancelled or
 * interrupted ends.
 */
namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;

public enum MigrationRunStatus
{
    Created = 0,
    Running = 10,
    Paused = 20,
    Completed = 30,
    CompletedWithErrors = 40,
    Failed = 50,
    Cancelled = 60,
    Interrupted = 70
}
