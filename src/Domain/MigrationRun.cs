using Nop.Core;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;

/// <summary>
/// One attempt/execution of the migration process.
/// </summary>
public class MigrationRun : BaseEntity
{
    public int StoreId { get; set; }
    public string SourceName { get; set; }
    public int StatusId { get; set; }
    public int ModeId { get; set; }
    public long StepsMask { get; set; }
    public string OptionsJson { get; set; }
    public int CurrentStepTypeId { get; set; }
    public bool CancelRequested { get; set; }
    public bool PauseRequested { get; set; }
    public DateTime? StartedOnUtc { get; set; }
    public DateTime? FinishedOnUtc { get; set; }
    public DateTime? HeartbeatUtc { get; set; }
    public string LastError { get; set; }
    public string SummaryJson { get; set; }
    public int StartedByCustomerId { get; set; }
    public string MachineName { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    public DateTime UpdatedOnUtc { get; set; }

    public MigrationRunStatus Status
    {
        get => (MigrationRunStatus)StatusId;
        set => StatusId = (int)value;
    }

    public MigrationRunMode Mode
    {
        get => (MigrationRunMode)ModeId;
        set => ModeId = (int)value;
    }
}
