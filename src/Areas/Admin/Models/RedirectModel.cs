/*
 * Carries one redirect row for the admin grid and edit form: the store, the old source path, the
 * target, the language, the HTTP status code, the active flag, the hit statistics and a run id,
 * while the entity Id comes from BaseNopEntityModel. Several values come in pairs: an id the form
 * posts back (StoreId, KindId, LanguageId) next to a text used only for display (StoreName, Kind,
 * LanguageName). The three Available lists supply dropdown options and start empty. Labels come
 * from the resource keys in the NopResourceDisplayName attributes.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Models;

/// <summary>
/// Record model for a single redirect row.
/// </summary>
public record RedirectModel : BaseNopEntityModel
{
    #region Ctor

    /// <summary>
    /// The option lists start empty rather than null. Whoever builds the model must fill them
    /// before a dropdown shows any choices.
    /// </summary>
    public RedirectModel()
    {
        AvailableStores = [];
        AvailableLanguages = [];
        AvailableStatusCodes = [];
    }

    #endregion

    #region Properties

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Redirects.Fields.StoreId")]
    public int StoreId { get; set; }
    /// <summary>
    /// Options for the StoreId dropdown. It has no display attribute, so it gets no label of its
    /// own.
    /// </summary>
    public IList<SelectListItem> AvailableStores { get; set; }
    public string StoreName { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Redirects.Fields.SourcePath")]
    public string SourcePath { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Redirects.Fields.TargetUrl")]
    public string TargetUrl { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Redirects.Fields.CurrentTarget")]
    public string CurrentTarget { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Redirects.Fields.Kind")]
    public int KindId { get; set; }
    public string Kind { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Redirects.Fields.NopEntity")]
    public string NopEntityName { get; set; }
    /// <summary>
    /// Has no display attribute and pairs with NopEntityName, which carries the label for both.
    /// </summary>
    public int NopEntityId { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Redirects.Fields.FollowEntity")]
    public bool FollowEntity { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Redirects.Fields.LanguageId")]
    public int LanguageId { get; set; }
    public IList<SelectListItem> AvailableLanguages { get; set; }
    public string LanguageName { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Redirects.Fields.StatusCode")]
    public int StatusCode { get; set; }
    public IList<SelectListItem> AvailableStatusCodes { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Redirects.Fields.IsActive")]
    public bool IsActive { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Redirects.Fields.HitCount")]
    public int HitCount { get; set; }
    /// <summary>
    /// Nullable, so a row can hold no last-hit time. CreatedOn is a plain DateTime and, if never
    /// set, holds DateTime.MinValue.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Redirects.Fields.LastHit")]
    public DateTime? LastHit { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Redirects.Fields.RunId")]
    public int RunId { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Redirects.Fields.CreatedOn")]
    public DateTime CreatedOn { get; set; }

    #endregion
}
