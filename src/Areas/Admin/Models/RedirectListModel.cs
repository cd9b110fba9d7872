using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Models
{
    /// <summary>
    /// Paginated list of redirect-inspector rows that fall under the current search model's scope/filter.
    /// </summary>
    public record RedirectListModel : BasePagedListModel<RedirectModel>
    {
    }
}
