/*
 * Serves the admin page of the migration log. List builds the search form, where the step, level
 * and entity drop-downs each begin with an "all" entry of value "0". LogList answers the grid's
 * POST with one JSON page of rows. It turns zero filter values into null so the search ignores
 * them and moves the date bounds from the admin's time zone to UTC. It also gives each row
 * localized enum names and a date in user time.
 */
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Models;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Services;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework.Models.Extensions;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Controllers;

/// <summary>
/// Shows the migration log.
/// </summary>
public class OpenCartMigrationLogController(
    IDateTimeHelper dateTimeHelper,
    ILocalizationService localizationService,
    MigrationLogService logService) : BaseAdminController
{
    protected readonly IDateTimeHelper _dateTimeHelper = dateTimeHelper;
    protected readonly ILocalizationService _localizationService = localizationService;
    protected readonly MigrationLogService _logService = logService;

    /// <summary>
    /// The value argument only fixes TEnum. The items are copied to plain SelectListItem objects
    /// with just text and value. The "all" entry with value "0" goes first, and LogList's "&gt; 0"
    /// checks read it as no filter.
    /// </summary>
    protected async Task<IList<SelectListItem>> ToListAsync<TEnum>(TEnum value, string allText) where TEnum : struct
    {
        var items = (await value.ToSelectListAsync(false)).Select(item => new SelectListItem(item.Text, item.Value)).ToList();
        items.Insert(0, new SelectListItem(allText, "0"));

        return items;
    }

    /// <summary>
    /// Null passes through unchanged. Otherwise the value is read as a time in the current admin's
    /// time zone and converted to UTC.
    /// </summary>
    protected async Task<DateTime?> ToUtcAsync(DateTime? value) =>
        value.HasValue ? _dateTimeHelper.ConvertToUtcTime(value.Value, await _dateTimeHelper.GetCurrentTimeZoneAsync()) : null;

    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> List(int? runId = null)
    {
        var allText = await _localizationService.GetResourceAsync("Admin.Common.All");

        // A runId of zero or less gives null, so List(runId: 0) opens the log with no run filter
        // set. The sample enum values only choose which enum each drop-down lists.
        var model = new LogSearchModel
        {
            RunId = runId is > 0 ? runId : null,
            AvailableStepTypes = await ToListAsync(MigrationStepType.Source, allText),
            AvailableLogLevels = await ToListAsync(MigrationLogLevel.Info, allText),
            AvailableEntityTypes = await ToListAsync(OpenCartEntityType.Product, allText)
        };
        model.SetGridPageSize();

        return View($"{OpenCartMigrationDefaults.AreaAdminViewsPath}OpenCartMigrationLog/List.cshtml", model);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> LogList(LogSearchModel searchModel)
    {
        // CreatedTo is moved to 23:59:59 of its own day before conversion, so a To date of day D
        // keeps every entry made on D. The grid's 1-based Page is passed as Page - 1.
        var logs = await _logService.SearchAsync(
            await ToUtcAsync(searchModel.CreatedFrom),
            await ToUtcAsync(searchModel.CreatedTo?.Date.AddDays(1).AddSeconds(-1)),
            searchModel.RunId is > 0 ? searchModel.RunId : null,
            searchModel.StepTypeId > 0 ? searchModel.StepTypeId : null,
            searchModel.LogLevelId > 0 ? searchModel.LogLevelId : null,
            searchModel.EntityTypeId > 0 ? searchModel.EntityTypeId : null,
            searchModel.SearchText,
            searchModel.Page - 1,
            searchModel.PageSize);

        // The step and entity names stay empty when their id is 0, so a line not tied to a step or
        // an entity shows a blank cell. The level is always localized.
        var model = await new LogListModel().PrepareToGridAsync(searchModel, logs, () => logs.SelectAwait(async log => new LogModel
        {
            Id = log.Id,
            RunId = log.RunId,
            StepTypeId = log.StepTypeId,
            StepType = log.StepTypeId > 0 ? await _localizationService.GetLocalizedEnumAsync(log.StepType) : string.Empty,
            LogLevelId = log.LogLevelId,
            LogLevel = await _localizationService.GetLocalizedEnumAsync(log.LogLevel),
            EntityTypeId = log.EntityTypeId,
            EntityType = log.EntityTypeId > 0 ? await _localizationService.GetLocalizedEnumAsync(log.EntityType) : string.Empty,
            SourceKey = log.SourceKey,
            NopEntityId = log.NopEntityId,
            Message = log.Message,
            Details = log.Details,
            CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(log.CreatedOnUtc, DateTimeKind.Utc)
        }));

        return Json(model);
    }
}
