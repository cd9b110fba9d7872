/*
 * State of one step as it moves from Pending through Extracting, Extracted and Loading to one of
 * its end states.
 */
namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;

public enum MigrationStepStatus
{
    Pending = 0,
    Extracting = 10,
    Extracted = 20,
    Loading = 30,
    Completed = 40,
    CompletedWithErrors = 50,
    Failed = 60,
    Skipped = 70,
    Cancelled = 80
}
