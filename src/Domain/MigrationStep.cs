using Nop.Core;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;

/// <summary>
/// Status of the phase <see cref="MigrationRun"/> per type of entity.
/// </summary>
public class MigrationStep : BaseEntity
{
    public int RunId { get; set; }
    public int StepTypeId { get; set; }
    public int StatusId { get; set; }
    public int? Expected { get; set; }
    public int Extracted { get; set; }
    public int Processed { get; set; }
    public int Succeeded { get; set; }
    public int Failed { get; set; }
    public int Skipped { get; set; }
    public int Updated { get; set; }
    public int LastStagingId { get; set; }
    public string ExtractCursor { get; set; }
    public DateTime? StartedOnUtc { get; set; }
    public DateTime? FinishedOnUtc { get; set; }
    public string LastError { get; set; }
    public string Message { get; set; }

    public MigrationStepType StepType
    {
        get => (MigrationStepType)StepTypeId;
        set => StepTypeId = (int)value;
    }

    public MigrationStepStatus Status
    {
        get => (MigrationStepStatus)StatusId;
        set => StatusId = (int)value;
    }
}
