using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Models;

/// <summary>
/// Represents a migration log item list model
/// </summary>
public record LogListModel : BasePagedListModel<LogModel>
{
}
