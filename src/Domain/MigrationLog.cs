using Nop.Core;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;

/// <summary>
/// A per-item record of the migration progress.
/// </summary>
public class MigrationLog : BaseEntity
{
    public int RunId { get; set; }
    public int StepTypeId { get; set; }
    public int LogLevelId { get; set; }
    public int EntityTypeId { get; set; }
    public string SourceKey { get; set; }
    public int NopEntityId { get; set; }
    public string Message { get; set; }
    public string Details { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    
    public MigrationLogLevel LogLevel
    {
        get => (MigrationLogLevel)LogLevelId;
        set => LogLevelId = (int)value;
    }
    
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
}
