using LinqToDB;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Models;
using Nop.Core;
using Nop.Core.Domain.Localization;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using Nop.Services;
using Nop.Services.Configuration;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework;
using Nop.Web.Framework.Models.Extensions;
using Nop.Web.Framework.Mvc.Filters;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Controllers;

/// <summary>
/// Administration controller for imported OpenCart URL redirects.
/// </summary>
public class OpenCartMigrationRedirectController(
    IDateTimeHelper dateTimeHelper,
    ILanguageService languageService,
    ILocalizationService localizationService,
    INotificationService notificationService,
    ISettingService settingService,
    IStoreContext storeContext,
    IStoreService storeService,
    MigrationRedirectService redirectService) : BaseAdminController
{
    protected readonly IDateTimeHelper _dateTimeHelper = dateTimeHelper;
    protected readonly ILanguageService _languageService = languageService;
    protected readonly ILocalizationService _localizationService = localizationService;
    protected readonly INotificationService _notificationService = notificationService;
    protected readonly ISettingService _settingService = settingService;
    protected readonly IStoreContext _storeContext = storeContext;
    protected readonly IStoreService _storeService = storeService;
    protected readonly MigrationRedirectService _redirectService = redirectService;

    protected async Task<int> GetDefaultStoreIdAsync()
    {
        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();

        if (storeId > 0)
            return storeId;

        var firstStore = (await _storeService.GetAllStoresAsync())
            .OrderBy(store => store.DisplayOrder)
            .FirstOrDefault();

        return firstStore?.Id ?? 0;
    }

    protected async Task<IDictionary<int, string>> GetLanguageNamesAsync()
    {
        var languages = await _languageService.GetAllLanguagesAsync(true, 0);
        var names = languages.ToDictionary(language => language.Id, language => language.Name);
        names[0] = await _localizationService.GetResourceAsync("Admin.Catalog.Products.Fields.Language.AllLanguages");
        return names;
    }

    protected async Task PrepareListsAsync(RedirectModel model)
    {
        var stores = await _storeService.GetAllStoresAsync();
        model.AvailableStores = stores.Select(store => new SelectListItem(store.Name, store.Id.ToString())).ToList();
        model.AvailableStatusCodes =
        [
            new SelectListItem(await _localizationService.GetResourceAsync("MelveVo.Misc.OpenCartRedirect.StatusCode.Permanent"), "301"),
            new SelectListItem(await _localizationService.GetResourceAsync("MelveVo.Misc.OpenCartRedirect.StatusCode.Temporary"), "302"),
            new SelectListItem(await _localizationService.GetResourceAsync("MelveVo.Misc.OpenCartRedirect.StatusCode.NotFound"), "0")
        ];
        model.AvailableLanguages =
        [
            new SelectListItem(await _localizationService.GetResourceAsync("Admin.Catalog.Products.Fields.Language.AllLanguages"), "0")
        ];

        foreach (var language in await _languageService.GetAllLanguagesAsync(true, 0))
            model.AvailableLanguages.Add(new SelectListItem(language.Name, language.Id.ToString()));

        if (model.LanguageId > 0 && model.AvailableLanguages.All(item => item.Value != model.LanguageId.ToString()))
            model.AvailableLanguages.Add(new SelectListItem($"#{model.LanguageId}", model.LanguageId.ToString()));
    }

    protected async Task<RedirectModel> PrepareRedirectModelAsync(MigrationRedirect redirect,
        IDictionary<int, string> stores, IDictionary<int, string> languages)
    {
        var currentTarget = redirect.NopEntityId > 0 && !string.IsNullOrEmpty(redirect.NopEntityName)
            ? await _redirectService.GetEntityPathAsync(redirect.NopEntityName, redirect.NopEntityId, languageId: redirect.LanguageId)
            : null;

        return new RedirectModel
        {
            Id = redirect.Id,
            StoreId = redirect.StoreId,
            StoreName = stores.TryGetValue(redirect.StoreId, out var storeName) ? storeName : redirect.StoreId.ToString(),
            SourcePath = redirect.SourcePath,
            TargetUrl = redirect.TargetUrl,
            CurrentTarget = currentTarget ?? redirect.TargetUrl,
            KindId = redirect.KindId,
            Kind = await _localizationService.GetLocalizedEnumAsync(redirect.Kind),
            NopEntityName = redirect.NopEntityName,
            NopEntityId = redirect.NopEntityId,
            FollowEntity = redirect.NopEntityId > 0,
            LanguageId = redirect.LanguageId,
            LanguageName = languages.TryGetValue(redirect.LanguageId, out var languageName) ? languageName : $"#{redirect.LanguageId}",
            StatusCode = redirect.StatusCode,
            IsActive = redirect.IsActive,
            HitCount = redirect.HitCount,
            LastHit = redirect.LastHitUtc.HasValue
                ? await _dateTimeHelper.ConvertToUserTimeAsync(redirect.LastHitUtc.Value, DateTimeKind.Utc)
                : null,
            RunId = redirect.RunId,
            CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(redirect.CreatedOnUtc, DateTimeKind.Utc)
        };
    }

    protected static void CopyModel(RedirectModel model, MigrationRedirect redirect)
    {
        redirect.StoreId = model.StoreId;
        redirect.SourcePath = model.SourcePath?.Trim();
        redirect.StatusCode = model.StatusCode is 301 or 302 ? model.StatusCode : 0;
        redirect.LanguageId = Math.Max(0, model.LanguageId);
        redirect.IsActive = model.IsActive;

        if (!model.FollowEntity || redirect.NopEntityId == 0)
        {
            redirect.NopEntityName = null;
            redirect.NopEntityId = 0;
            redirect.TargetUrl = CommonHelper.EnsureMaximumLength(model.TargetUrl?.Trim() ?? "404", 2000);
        }
    }

    protected static (string Path, QueryString QueryString) SplitUrl(string value)
    {
        value = value.Trim().Replace(@"\", "/", StringComparison.OrdinalIgnoreCase);

        var fragment = value.IndexOf('#');
        if (fragment >= 0)
            value = value[..fragment];

        if (Uri.TryCreate(value, UriKind.Absolute, out var absoluteUri) && !value.StartsWith('/') &&
            (absoluteUri.Scheme == Uri.UriSchemeHttp || absoluteUri.Scheme == Uri.UriSchemeHttps))
        {
            return (absoluteUri.AbsolutePath, string.IsNullOrEmpty(absoluteUri.Query) ? QueryString.Empty : new QueryString(absoluteUri.Query));
        }

        var queryString = QueryString.Empty;
        var separator = value.IndexOf('?');
        if (separator >= 0)
        {
            queryString = separator < value.Length - 1 ? new QueryString(value[separator..]) : QueryString.Empty;
            value = value[..separator];
        }

        return (value.StartsWith('/') ? value : "/" + value, queryString);
    }

    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> List(int? runId = null)
    {
        //prepare model
        var allText = await _localizationService.GetResourceAsync("Admin.Common.All");
        var storeId = await GetDefaultStoreIdAsync();
        var searchModel = new RedirectSearchModel
        {
            RunId = runId is > 0 ? runId : null,
            LanguageId = -1,
            RedirectsEnabled = (await _settingService.LoadSettingAsync<OpenCartMigrationSettings>(storeId)).RedirectsEnabled
        };
        searchModel.SetGridPageSize();
        searchModel.AvailableKinds = (await RedirectKind.Manual.ToSelectListAsync(useLocalization: false))
            .Select(item => new SelectListItem(item.Text, item.Value)).ToList();
        searchModel.AvailableKinds.Insert(0, new SelectListItem(allText, "0"));
        searchModel.AvailableStores.Add(new SelectListItem(allText, "0"));

        foreach (var store in await _storeService.GetAllStoresAsync())
            searchModel.AvailableStores.Add(new SelectListItem(store.Name, store.Id.ToString()));

        searchModel.AvailableLanguages.Add(new SelectListItem(allText, "-1"));

        foreach (var (id, name) in (await GetLanguageNamesAsync()).OrderBy(item => item.Key))
            searchModel.AvailableLanguages.Add(new SelectListItem(name, id.ToString()));

        return View(OpenCartMigrationDefaults.Area.RedirectList, searchModel);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> RedirectList(RedirectSearchModel searchModel)
    {
        //get redirects
        var redirects = await _redirectService.SearchAsync(
            storeId: searchModel.StoreId > 0 ? searchModel.StoreId : null,
            kindId: searchModel.KindId > 0 ? searchModel.KindId : null,
            runId: searchModel.RunId is > 0 ? searchModel.RunId : null,
            searchText: searchModel.SearchText,
            pageIndex: searchModel.Page - 1,
            pageSize: searchModel.PageSize,
            languageId: searchModel.LanguageId < 0 ? null : searchModel.LanguageId);

        var stores = (await _storeService.GetAllStoresAsync()).ToDictionary(store => store.Id, store => store.Name);
        var languages = await GetLanguageNamesAsync();

        //prepare list model
        var model = await new RedirectListModel().PrepareToGridAsync(searchModel, redirects,
            () => redirects.SelectAwait(async redirect => await PrepareRedirectModelAsync(redirect, stores, languages)));

        return Json(model);
    }

    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Create()
    {
        var model = new RedirectModel
        {
            StoreId = await GetDefaultStoreIdAsync(),
            IsActive = true,
            KindId = (int)RedirectKind.Manual
        };

        await PrepareListsAsync(model);

        return View(OpenCartMigrationDefaults.Area.RedirectCreate, model);
    }

    [HttpPost, ParameterBasedOnFormName("save-continue", "continueEditing")]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Create(RedirectModel model, bool continueEditing)
    {
        //validate model
        if (ModelState.IsValid)
        {
            //create redirect
            var redirect = new MigrationRedirect
            {
                Kind = RedirectKind.Manual,
                CreatedOnUtc = DateTime.UtcNow,
                RunId = 0
            };

            model.FollowEntity = false;
            CopyModel(model, redirect);
            await _redirectService.InsertAsync(redirect);

            _notificationService.SuccessNotification(
                await _localizationService.GetResourceAsync("Admin.ContentManagement.UrlRedirects.Added"));

            return continueEditing
                ? RedirectToAction(nameof(Edit), new { id = redirect.Id })
                : RedirectToAction(nameof(List));
        }

        await PrepareListsAsync(model);

        return View(OpenCartMigrationDefaults.Area.RedirectCreate, model);
    }

    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Edit(int id)
    {
        var redirect = await _redirectService.GetByIdAsync(id);

        if (redirect == null)
            return RedirectToAction(nameof(List));

        var stores = (await _storeService.GetAllStoresAsync()).ToDictionary(store => store.Id, store => store.Name);
        var model = await PrepareRedirectModelAsync(redirect, stores, await GetLanguageNamesAsync());

        await PrepareListsAsync(model);

        return View(OpenCartMigrationDefaults.Area.RedirectEdit, model);
    }

    [HttpPost, ParameterBasedOnFormName("save-continue", "continueEditing")]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Edit(RedirectModel model, bool continueEditing)
    {
        var redirect = await _redirectService.GetByIdAsync(model.Id);

        if (redirect == null)
            return RedirectToAction(nameof(List));

        if (ModelState.IsValid)
        {
            //update redirect
            CopyModel(model, redirect);
            redirect.RunId = 0;

            await _redirectService.UpdateAsync(redirect);

            _notificationService.SuccessNotification(
                await _localizationService.GetResourceAsync("Admin.ContentManagement.UrlRedirects.Updated"));

            if (continueEditing)
                return RedirectToAction(nameof(Edit), new { id = redirect.Id });

            return RedirectToAction(nameof(List));
        }

        var stores = (await _storeService.GetAllStoresAsync()).ToDictionary(store => store.Id, store => store.Name);
        var display = await PrepareRedirectModelAsync(redirect, stores, await GetLanguageNamesAsync());
        model.Kind = display.Kind;
        model.CurrentTarget = display.CurrentTarget;
        model.NopEntityName = display.NopEntityName;
        model.NopEntityId = display.NopEntityId;
        model.LanguageName = display.LanguageName;
        model.HitCount = display.HitCount;
        model.LastHit = display.LastHit;
        model.RunId = display.RunId;
        model.CreatedOn = display.CreatedOn;

        await PrepareListsAsync(model);

        return View(OpenCartMigrationDefaults.Area.RedirectEdit, model);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Delete(int id)
    {
        var redirect = await _redirectService.GetByIdAsync(id);

        if (redirect != null)
        {
            await _redirectService.DeleteAsync(new[] { redirect.Id });

            _notificationService.SuccessNotification(
                await _localizationService.GetResourceAsync("Admin.ContentManagement.UrlRedirects.Deleted"));
        }

        return RedirectToAction(nameof(List));
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> DeleteSelected(ICollection<int> selectedIds)
    {
        if (selectedIds == null || !selectedIds.Any())
            return NoContent();

        await _redirectService.DeleteAsync(selectedIds.ToArray());
        return Json(new { Result = true });
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> RefreshTargets()
    {
        var updated = await _redirectService.RefreshTargetsAsync(null);

        _notificationService.SuccessNotification(
            string.Format(await _localizationService.GetResourceAsync("MelveVo.Misc.OpenCartMigration.Redirect.Refreshed"), updated));

        return RedirectToAction(nameof(List));
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> ClearCache()
    {
        await _redirectService.ClearCacheAsync();

        _notificationService.SuccessNotification(
            await _localizationService.GetResourceAsync("MelveVo.Misc.OpenCartRedirect.CacheCleared"));

        return RedirectToAction(nameof(List));
    }

    [HttpGet]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Test(string path, int storeId = 0)
    {
        //validate
        if (string.IsNullOrWhiteSpace(path))
            return Json(new { found = false, message = await _localizationService.GetResourceAsync("MelveVo.Misc.OpenCartRedirect.Test.PathRequired") });

        storeId = storeId == 0 ? await GetDefaultStoreIdAsync() : storeId;
        var settings = await _settingService.LoadSettingAsync<OpenCartMigrationSettings>(storeId);
        var (value, queryString) = SplitUrl(path);
        var shown = MigrationRedirectService.NormalizePath(value) + queryString.Value;
        var (prefix, lookupPath) = await _redirectService.SplitLanguagePrefixAsync(value, storeId);
        var query = new QueryCollection(QueryHelpers.ParseQuery(queryString.Value));
        var match = await _redirectService.FindAsync(storeId, lookupPath, query, value);

        if (match == null || string.IsNullOrWhiteSpace(match.TargetUrl))
            return Json(new { found = false, message = string.Format(await _localizationService.GetResourceAsync("MelveVo.Misc.OpenCartRedirect.Test.NoMatch"), shown) });

        var target = MigrationRedirectService.BuildTargetUrl(match, prefix, queryString, settings.RedirectPreserveQueryString);

        if ((!Uri.TryCreate(target, UriKind.Absolute, out _) || target.StartsWith('/')) &&
            string.Equals(MigrationRedirectService.NormalizePath(target.Split('?')[0]),
                MigrationRedirectService.NormalizePath(value), StringComparison.OrdinalIgnoreCase))
        {
            return Json(new { found = false, message = string.Format(await _localizationService.GetResourceAsync("MelveVo.Misc.OpenCartRedirect.Test.NoMatch"), shown) });
        }

        var statusCode = match.StatusCode is 301 or 302 ? match.StatusCode :
            settings.RedirectStatusCode == 302 ? 302 : 301;
        var source = match.RedirectId > 0
            ? string.Format(await _localizationService.GetResourceAsync("MelveVo.Misc.OpenCartRedirect.Test.CustomRule"), match.RedirectId)
            : match.Source == RedirectMatchSource.QueryString
                ? await _localizationService.GetResourceAsync("MelveVo.Misc.OpenCartRedirect.Test.QueryString")
                : await _localizationService.GetResourceAsync("MelveVo.Misc.OpenCartRedirect.Test.ExactPath");
        var message = string.Format(await _localizationService.GetResourceAsync("MelveVo.Misc.OpenCartRedirect.Test.Matched"),
            shown, target, statusCode, source);

        if (!settings.RedirectsEnabled)
            message += " " + await _localizationService.GetResourceAsync("MelveVo.Misc.OpenCartRedirect.Test.MiddlewareOff");

        return Json(new { found = true, target, statusCode, message, redirectId = match.RedirectId });
    }
}
