using System.Globalization;
using System.Text;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Models;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Stores;
using Nop.Services;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework.Models.Extensions;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Controllers;

/// <summary>
/// Manages the browsable OpenCart-to-nopCommerce id map.
/// </summary>
public class OpenCartMigrationMapController : BaseAdminController
{
    #region Fields

    protected readonly IDateTimeHelper _dateTimeHelper;
    protected readonly ILanguageService _languageService;
    protected readonly ILocalizationService _localizationService;
    protected readonly INotificationService _notificationService;
    protected readonly IStoreService _storeService;
    protected readonly MigrationMapService _mapService;
    protected readonly MigrationSettingsService _settingsService;

    #endregion

    #region Ctor

    /// <summary>
    /// Creates an instance of <see cref="OpenCartMigrationMapController"/>.
    /// </summary>
    /// <param name="dateTimeHelper">Date-time helper.</param>
    /// <param name="languageService">Language service.</param>
    /// <param name="localizationService">Localization service.</param>
    /// <param name="notificationService">Notification service.</param>
    /// <param name="storeService">Store service.</param>
    /// <param name="mapService">Migration map service.</param>
    /// <param name="settingsService">Migration settings service.</param>
    public OpenCartMigrationMapController(IDateTimeHelper dateTimeHelper,
        ILanguageService languageService,
        ILocalizationService localizationService,
        INotificationService notificationService,
        IStoreService storeService,
        MigrationMapService mapService,
        MigrationSettingsService settingsService)
    {
        _dateTimeHelper = dateTimeHelper;
        _languageService = languageService;
        _localizationService = localizationService;
        _notificationService = notificationService;
        _storeService = storeService;
        _mapService = mapService;
        _settingsService = settingsService;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Resolves the configured source storefront URL (with a trailing slash for subdirectory
    /// shops like <c>https://example.com/shop/</c>) and schema family for a store.
    /// </summary>
    /// <param name="storeId">Store identifier (0 for default configuration).</param>
    /// <returns>
    /// A task result with the normalized storefront URL (or <c>null</c> when it isn't configured/valid)
    /// and the schema family to resolve storefront URLs against.
    /// </returns>
    protected async Task<(string StorefrontUrl, SchemaFamily Family)> GetStorefrontAsync(int storeId)
    {
        var settings = await _settingsService.LoadAsync(storeId);
        var lastConnection = await _settingsService.GetLastConnectionAsync(storeId);
        var url = !string.IsNullOrWhiteSpace(settings.StoreUrl)
            ? settings.StoreUrl
            : lastConnection?.StoreUrl;

        url = string.IsNullOrWhiteSpace(url) ? null : url.Trim();

        if (url is not null)
        {
            var queryOrFragmentIndex = url.IndexOfAny(['?', '#']);
            if (queryOrFragmentIndex >= 0)
                url = url[..queryOrFragmentIndex];

            if (url.EndsWith("/index.php", StringComparison.OrdinalIgnoreCase))
                url = url[..^"/index.php".Length];

            url = Uri.TryCreate(url, UriKind.Absolute, out var uri)
                    && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                ? url.TrimEnd('/') + "/"
                : null;
        }

        var family = settings.SchemaFamilyOverride != SchemaFamily.Auto ? settings.SchemaFamilyOverride
            : lastConnection?.Success == true ? lastConnection.SchemaFamily : SchemaFamily.Auto;

        return (url, family);
    }

    /// <summary>
    /// Builds the rendered OpenCart storefront URL for a map row, or <c>null</c> when it can't be
    /// reconstructed (no configured storefront root, an entity type with no keyed page, or an
    /// unrecognized entity).
    /// </summary>
    protected static string GetStorefrontUrl(MigrationMap map, string storeUrl, SchemaFamily family)
    {
        if (string.IsNullOrEmpty(storeUrl) || map.SourceId <= 0)
            return null;

        var info = family is SchemaFamily.V40 or SchemaFamily.V41 ? ".info" : "/info";
        var path = map.EntityType switch
        {
            OpenCartEntityType.Product when map.NopEntityName == "Product" => "product/product&product_id=",
            OpenCartEntityType.Category when map.NopEntityName == "Category" => "product/category&path=",
            OpenCartEntityType.Manufacturer when map.NopEntityName == "Manufacturer" =>
                "product/manufacturer" + info + "&manufacturer_id=",
            OpenCartEntityType.Information when map.NopEntityName == "Topic" => "information/information&information_id=",
            OpenCartEntityType.Order when map.NopEntityName == "Order" =>
                "account/order" + info + "&order_id=",
            _ => null,
        };

        return path is null
            ? null
            : storeUrl + "index.php?route=" + path + map.SourceId.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Builds the nop admin edit URL for a map row, or <c>null</c> when the NopEntityName is unrecognized
    /// or the target id is missing.
    /// </summary>
    protected string GetNopEditUrl(MigrationMap map)
    {
        if (map.NopEntityName == OpenCartMigrationDefaults.ResolverEntityName)
            return Url.Content(OpenCartMigrationDefaults.ResolverRoute);

        var pagePath = map.NopEntityName switch
        {
            "Product" => "Admin/Product/Edit",
            "Category" => "Admin/Category/Edit",
            "Manufacturer" => "Admin/Manufacturer/Edit",
            "BlogPost" => "Admin/Blog/PostEdit",
            "NewsItem" => "Admin/News/NewsItemEdit",
            "Customer" => "Admin/Customer/Edit",
            "Order" or "OrderItem" or "Shipment" => "Admin/Order/Edit",
            "GiftCard" or "CustomerPassword" or "Address" or "CustomerIp" => "Admin/Customer/Edit",
            "ProductReview" => "Admin/Catalog/ProductReviews",
            "Topic" => "Admin/Topic/Edit",
            "UrlRecord" => "Admin/UrlRecord/Edit",
            _ => null,
        };

        if (pagePath is null)
            return null;

        var childName = map.NopEntityName is "OrderItem" or "Shipment" or "GiftCard" or
            "CustomerPassword" or "Address" or "CustomerIp";

        var id = childName ? map.ParentNopEntityId : map.NopEntityId;
        if (id <= 0)
            return null;

        return Url.Content("~/" + pagePath + "/" + id.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Fetches one migration map page for the supplied admin search model.
    /// </summary>
    /// <param name="searchModel">Search model containing optional filters.</param>
    /// <param name="pageIndex">Zero-based page index.</param>
    /// <param name="pageSize">Page size.</param>
    /// <returns>The map page.</returns>
    protected async Task<Nop.Core.IPagedList<MigrationMap>> SearchAsync(MapSearchModel searchModel, int pageIndex, int pageSize)
    {
        return await _mapService.SearchAsync(
            searchModel.StoreId > 0 ? searchModel.StoreId : null,
            searchModel.EntityTypeId > 0 ? searchModel.EntityTypeId : null,
            searchModel.RunId is > 0 ? searchModel.RunId : null,
            searchModel.SearchText,
            pageIndex,
            pageSize);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Shows the migration map page.
    /// </summary>
    /// <param name="runId">Optional run identifier carried from Info.</param>
    /// <returns>The result of an asynchronous operation.</returns>
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> List(int? runId = null)
    {
        var allText = await _localizationService.GetResourceAsync("Admin.Common.All");

        var model = new MapSearchModel
        {
            RunId = runId is > 0 ? runId : null,
        };
        model.SetGridPageSize();
        model.AvailableEntityTypes = (await OpenCartEntityType.Product.ToSelectListAsync(false))
            .Select(item => new SelectListItem(item.Text, item.Value)).ToList();
        model.AvailableEntityTypes.Insert(0, new SelectListItem(allText, "0"));

        model.AvailableStores.Add(new SelectListItem(allText, "0"));
        foreach (var store in await _storeService.GetAllStoresAsync())
            model.AvailableStores.Add(new SelectListItem(store.Name, store.Id.ToString()));

        return View($"{OpenCartMigrationDefaults.AreaAdminViewsPath}OpenCartMigrationMap/List.cshtml", model);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> MapList(MapSearchModel searchModel)
    {
        var maps = await SearchAsync(searchModel, searchModel.Page - 1, searchModel.PageSize);
        var stores = (await _storeService.GetAllStoresAsync()).ToDictionary(store => store.Id, store => store.Name);

        // Resolve each distinct store's storefront configuration and each map's language once per
        // page rather than once per row.
        var storefronts = new Dictionary<int, (string StorefrontUrl, SchemaFamily Family)>();
        var languages = new Dictionary<int, string>();

        var model = await new MapListModel().PrepareToGridAsync(searchModel, maps, () =>
            maps.SelectAwait(async map =>
            {
                if (!storefronts.TryGetValue(map.StoreId, out var storefront))
                {
                    storefront = await GetStorefrontAsync(map.StoreId);
                    storefronts[map.StoreId] = storefront;
                }

                if (map.LanguageId > 0 && !languages.ContainsKey(map.LanguageId))
                {
                    var language = await _languageService.GetLanguageByIdAsync(map.LanguageId);
                    languages[map.LanguageId] = language?.Name ?? $"#{map.LanguageId}";
                }

                return new MapModel
                {
                    Id = map.Id,
                    EntityTypeId = map.EntityTypeId,
                    EntityType = await _localizationService.GetLocalizedEnumAsync(map.EntityType),
                    SourceKey = map.SourceKey,
                    SourceId = map.SourceId,
                    StorefrontUrl = GetStorefrontUrl(map, storefront.StorefrontUrl, storefront.Family),
                    Keyword = map.Keyword,
                    LanguageId = map.LanguageId,
                    Language = map.LanguageId > 0 ? languages[map.LanguageId] : string.Empty,
                    NopEntityName = map.NopEntityName,
                    NopEntityId = map.NopEntityId,
                    NopEditUrl = GetNopEditUrl(map),
                    CreatedByPlugin = map.CreatedByPlugin,
                    StoreName = stores.GetValueOrDefault(map.StoreId),
                    RunId = map.RunId,
                    UpdatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(map.UpdatedOnUtc, DateTimeKind.Utc),
                };
            }));

        return Json(model);
    }

    /// <summary>
    /// Deletes a migration map row.
    /// </summary>
    /// <param name="id">Row identifier.</param>
    /// <returns>An empty result.</returns>
    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Delete(int id)
    {
        var map = await _mapService.GetByIdAsync(id);
        if (map is not null)
            await _mapService.DeleteAsync(map);

        return Json(new { Result = true });
    }

    /// <summary>
    /// Deletes selected migration map rows by id.
    /// </summary>
    /// <param name="selectedIds">The row identifiers.</param>
    /// <returns>An empty result.</returns>
    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> DeleteSelected(ICollection<int> selectedIds)
    {
        if (selectedIds is null || !selectedIds.Any())
            return NoContent();

        await _mapService.DeleteAsync(selectedIds.ToArray());

        return Json(new { Result = true });
    }

    /// <summary>
    /// Exports the current migration map search as CSV, using the same filters and ordering as the admin grid.
    /// </summary>
    /// <param name="searchModel">Search model containing optional store, entity and text filters.</param>
    /// <returns>CSV file content.</returns>
    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Export(MapSearchModel searchModel)
    {
        Response.ContentType = "text/csv; charset=utf-8";
        Response.Headers.ContentDisposition = "attachment; filename=opencart-migration-map.csv";

        await using var writer = new StreamWriter(Response.Body, new UTF8Encoding(true));

        await writer.WriteLineAsync(
            "Id,StoreId,EntityType,SourceKey,SourceId,Keyword,LanguageId,NopEntityName,NopEntityId,ParentNopEntityId,CreatedByPlugin,RunId,CreatedByRunId,SourceModifiedUtc,UpdatedOnUtc,ExtraJson");

        var pageIndex = 0;
        while (true)
        {
            var maps = await SearchAsync(searchModel, pageIndex, OpenCartMigrationDefaults.ExportPageSize);

            foreach (var map in maps)
                await writer.WriteLineAsync(SerializeCsvLine(map));

            if (!maps.HasNextPage)
                break;

            pageIndex++;
        }

        await writer.FlushAsync();

        return new EmptyResult();
    }

    /// <summary>
    /// Escapes one CSV cell. Besides quoting and doubling embedded quotes, always quotes the value
    /// and neutralizes spreadsheet formula interpretation (a cell starting with <c>=</c>, <c>+</c>, <c>-</c>,
    /// <c>@</c>, TAB, or CR would otherwise be evaluated as a formula when opened in Excel).
    /// </summary>
    /// <param name="value">The raw cell value.</param>
    /// <returns>The escaped CSV cell value.</returns>
    internal static string EscapeCsv(string value)
    {
        if (value is null)
            return string.Empty;

        if (value.Length > 0 && value[0] is '\t' or '\r' or '+' or '-' or '=' or '@')
            value = "'" + value;

        return "\"" + value.Replace("\"", "\"\"") + "\"";
    }

    /// <summary>
    /// Serializes one migration map row as a CSV line.
    /// </summary>
    /// <param name="map">The migration map row.</param>
    /// <returns>CSV line content without a trailing newline.</returns>
    internal static string SerializeCsvLine(MigrationMap map) =>
        string.Join(",",
            map.Id.ToString(CultureInfo.InvariantCulture),
            map.StoreId.ToString(CultureInfo.InvariantCulture),
            EscapeCsv(map.EntityType.ToString()),
            EscapeCsv(map.SourceKey),
            map.SourceId.ToString(CultureInfo.InvariantCulture),
            EscapeCsv(map.Keyword),
            map.LanguageId.ToString(CultureInfo.InvariantCulture),
            EscapeCsv(map.NopEntityName),
            map.NopEntityId.ToString(CultureInfo.InvariantCulture),
            map.ParentNopEntityId.ToString(CultureInfo.InvariantCulture),
            map.CreatedByPlugin ? "true" : "false",
            map.RunId.ToString(CultureInfo.InvariantCulture),
            map.CreatedByRunId.ToString(CultureInfo.InvariantCulture),
            EscapeCsv(map.SourceModifiedUtc?.ToString("O", CultureInfo.InvariantCulture)),
            EscapeCsv(map.UpdatedOnUtc.ToString("O", CultureInfo.InvariantCulture)),
            EscapeCsv(map.ExtraJson));

    #endregion
}
