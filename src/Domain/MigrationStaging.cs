using Nop.Core;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;

/// <summary>
/// A raw OpenCart item staged as JSON.
/// </summary>
public class MigrationStaging : BaseEntity
{
    public int RunId { get; set; }
    public int StepTypeId { get; set; }
    public int EntityTypeId { get; set; }
    public string SourceKey { get; set; }
    public string ParentKey { get; set; }
    public int SortOrder { get; set; }
    public string Json { get; set; }
    public int StatusId { get; set; }
    public int NopEntityId { get; set; }
    public string Error { get; set; }
    public DateTime CreatedOnUtc { get; set; }

    public MigrationStepType StepType
    {
        get => (MigrationStepType)StepTypeId;
        set => StepTypeId = (int)value;
    }

    public OpenCartEntityType EntityType
    {
        get => (OpenCartEntityType)EntityTypeId;
        set => EntityTypeId = (int)value;
    }

    public StagingStatus Status
    {
        get => (StagingStatus)StatusId;
        set => StatusId = (int)value;
    }
}
