using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Models
{
    /// <summary>
    /// Search model for Redirect inspector. Scoped by Store,
    /// then optionally by Kind, Language or Run.
    /// </summary>
    public record RedirectSearchModel : BaseSearchModel
    {
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Redirects.Search.Store")]
        public int StoreId { get; set; }
        public IList<SelectListItem> AvailableStores { get; set; } = new List<SelectListItem>();

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Redirects.Search.Kind")]
        public int KindId { get; set; }
        public IList<SelectListItem> AvailableKinds { get; set; } = new List<SelectListItem>();

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Redirects.Search.LanguageId")]
        public int LanguageId { get; set; } = -1;
        public IList<SelectListItem> AvailableLanguages { get; set; } = new List<SelectListItem>();

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Redirects.Search.RunId")]
        public int? RunId { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Redirects.Search.SearchText")]
        public string? SearchText { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Redirects.Test.Path")]
        public string? TestPath { get; set; }

        /// <summary>
        /// Whether redirects are enabled, i.e. whether there is anything to test.
        /// </summary>
        public bool RedirectsEnabled { get; set; }
    }
}
