using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Models;

/// <summary>
/// Represents a migration log item model
/// </summary>
public record LogModel : BaseNopEntityModel
{
    #region Properties

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Log.RunId")]
    public int RunId { get; set; }
    public int StepTypeId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Log.StepType")]
    public string StepType { get; set; }
    public int LogLevelId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Log.LogLevel")]
    public string LogLevel { get; set; }
    public int EntityTypeId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Log.EntityType")]
    public string EntityType { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Log.SourceKey")]
    public string SourceKey { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Log.NopEntityId")]
    public int NopEntityId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Log.Message")]
    public string Message { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Log.Details")]
    public string Details { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Log.CreatedOn")]
    public DateTime CreatedOn { get; set; }

    #endregion
}
