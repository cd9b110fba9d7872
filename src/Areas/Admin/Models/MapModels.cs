using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;
using System;
using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Models;

/// <summary>Represents an item in the admin map list.</summary>
public record MapModel : BaseNopEntityModel
{
    #region Ctor

    public MapModel()
    {
    }

    protected MapModel(MapModel original)
        : base(original)
    {
        EntityTypeId = original.EntityTypeId;
        EntityType = original.EntityType;
        SourceKey = original.SourceKey;
        SourceId = original.SourceId;
        StorefrontUrl = original.StorefrontUrl;
        Keyword = original.Keyword;
        LanguageId = original.LanguageId;
        Language = original.Language;
        NopEntityName = original.NopEntityName;
        NopEntityId = original.NopEntityId;
        NopEditUrl = original.NopEditUrl;
        CreatedByPlugin = original.CreatedByPlugin;
        StoreName = original.StoreName;
        RunId = original.RunId;
        UpdatedOn = original.UpdatedOn;
    }

    #endregion

    #region Properties

    public int EntityTypeId { get; set; }
    public string EntityType { get; set; }
    public string SourceKey { get; set; }
    public long SourceId { get; set; }
    public string StorefrontUrl { get; set; }
    public string Keyword { get; set; }
    public int LanguageId { get; set; }
    public string Language { get; set; }
    public string NopEntityName { get; set; }
    public int NopEntityId { get; set; }
    public string NopEditUrl { get; set; }
    public bool CreatedByPlugin { get; set; }
    public string StoreName { get; set; }
    public int RunId { get; set; }

    public DateTime UpdatedOn { get; set; }

    #endregion
}

/// <summary>Represents the admin map list search model.</summary>
public record MapSearchModel : BaseSearchModel
{
    #region Ctor

    public MapSearchModel()
    {
        AvailableEntityTypes = new List<SelectListItem>();
        AvailableStores = new List<SelectListItem>();
    }

    protected MapSearchModel(MapSearchModel original)
        : base(original)
    {
        EntityTypeId = original.EntityTypeId;
        AvailableEntityTypes = original.AvailableEntityTypes;
        StoreId = original.StoreId;
        AvailableStores = original.AvailableStores;
        RunId = original.RunId;
        SearchText = original.SearchText;
    }

    #endregion

    #region Properties

    [NopResourceDisplayName(
        "Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Map.Search.EntityType")]
    public int EntityTypeId { get; set; }
    public IList<SelectListItem> AvailableEntityTypes { get; set; }

    [NopResourceDisplayName(
        "Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Map.Search.Store")]
    public int StoreId { get; set; }
    public IList<SelectListItem> AvailableStores { get; set; }

    [NopResourceDisplayName(
        "Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Map.Search.RunId")]
    public int? RunId { get; set; }

    [NopResourceDisplayName(
        "Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Map.Search.SearchText")]
    public string SearchText { get; set; }

    #endregion
}

/// <summary>Represents an admin map list model.</summary>
public record MapListModel : BasePagedListModel<MapModel>;
