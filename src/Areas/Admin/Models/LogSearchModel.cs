using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Models;

/// <summary>
/// Represents a migration log item search model
/// </summary>
public record LogSearchModel : BaseSearchModel
{
    #region Ctor

    public LogSearchModel()
    {
        AvailableStepTypes = [];
        AvailableLogLevels = [];
        AvailableEntityTypes = [];
    }

    #endregion

    #region Properties

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Log.Search.CreatedFrom")]
    [UIHint("DateNullable")]
    public DateTime? CreatedFrom { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Log.Search.CreatedTo")]
    [UIHint("DateNullable")]
    public DateTime? CreatedTo { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Log.Search.RunId")]
    [UIHint("Int32Nullable")]
    public int? RunId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Log.Search.StepType")]
    public int StepTypeId { get; set; }
    public IList<SelectListItem> AvailableStepTypes { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Log.Search.LogLevel")]
    public int LogLevelId { get; set; }
    public IList<SelectListItem> AvailableLogLevels { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Log.Search.EntityType")]
    public int EntityTypeId { get; set; }
    public IList<SelectListItem> AvailableEntityTypes { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Log.Search.SearchText")]
    public string SearchText { get; set; }

    #endregion
}
