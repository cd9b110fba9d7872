using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Models;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Controllers;

/// <summary>
/// Edits the OpenCart-status → nopCommerce order/payment/shipping status mapping per store.
/// When a store has no mapping yet, the statuses of the remote OpenCart database seed the grid.
/// </summary>
public class OpenCartMigrationOrderStatusController(
    ILocalizationService localizationService,
    INotificationService notificationService,
    IStoreContext storeContext,
    IStoreService storeService,
    MigrationOrderStatusService orderStatusService,
    MigrationSettingsService settingsService,
    SchemaDetector schemaDetector) : BaseAdminController
{
    protected readonly ILocalizationService _localizationService = localizationService;
    protected readonly INotificationService _notificationService = notificationService;
    protected readonly IStoreContext _storeContext = storeContext;
    protected readonly IStoreService _storeService = storeService;
    protected readonly MigrationOrderStatusService _orderStatusService = orderStatusService;
    protected readonly MigrationSettingsService _settingsService = settingsService;
    protected readonly SchemaDetector _schemaDetector = schemaDetector;

    protected async Task<string> ResourceAsync(string name) => await _localizationService.GetResourceAsync(OpenCartMigrationDefaults.ResourcePrefix + name);

    protected async Task<(int StoreScope, int TargetStoreId)> GetStoresAsync()
    {
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();

        return (storeScope, await _settingsService.GetTargetStoreIdAsync(storeScope));
    }

    /// <summary>
    /// The queried OpenCart database — read from the cached Overview/preview lookup, and failing
    /// that from a fresh, cached query. Returns <c>null</c> with no remote connection.
    /// </summary>
    protected async Task<ConnectionInfoModel> GetConnectionAsync(OpenCartMigrationSettings settings, int storeId)
    {
        var lastConnection = await _settingsService.GetLastConnectionAsync(storeId);
        if (lastConnection?.Success == true)
            return lastConnection;

        if (!MigrationSettingsService.HasCredentials(settings))
            return null;

        try
        {
            lastConnection = await _settingsService.GetCachedConnectionAsync(settings, storeId, HttpContext.RequestAborted);
        }
        catch (Exception)
        {
            //an unreachable remote database simply leaves the grid as it is
            return null;
        }

        return lastConnection?.Success == true ? lastConnection : null;
    }

    /// <summary>
    /// The OpenCart <c>order_status_id</c>s that count as a complete sale — read from the remote
    /// database. <c>null</c> without a remote connection: no status is flagged then.
    /// </summary>
    protected async Task<ICollection<int>> GetCompleteStatusIdsAsync(OpenCartMigrationSettings settings)
    {
        if (!MigrationSettingsService.HasCredentials(settings))
            return null;

        try
        {
            await using var source = await _settingsService.CreateSourceAsync(settings);
            var schema = await _schemaDetector.DetectAsync(source, settings.SchemaFamilyOverride, HttpContext.RequestAborted);
            if (!schema.IsSupported)
                return null;

            var document = await SourceInfo.ReadDocumentAsync(source, schema, settings, HttpContext.RequestAborted);

            return SourceInfo.Parse(OpenCartJson.Parse(document.ToJsonString())).CompleteStatusIds;
        }
        catch (Exception)
        {
            //an unreachable or unsupported remote database just leaves the grid as it is
            return null;
        }
    }

    /// <summary>
    /// Builds the list model: the store's status mapping, seeded from the queried database when
    /// the store has no mapping yet.
    /// </summary>
    protected async Task<OrderStatusListModel> PrepareListModelAsync()
    {
        var (storeScope, targetStoreId) = await GetStoresAsync();
        var stores = await _storeService.GetAllStoresAsync();

        var model = new OrderStatusListModel
        {
            ActiveStoreScopeConfiguration = storeScope,
            TargetStoreId = targetStoreId,
            TargetStoreName = stores.FirstOrDefault(store => store.Id == targetStoreId)?.Name,
            ChooseStoreWarning = storeScope == 0 && stores.Count > 1
        };

        var rows = await _orderStatusService.GetAllAsync(targetStoreId);

        if (!rows.Any())
        {
            var settings = await _settingsService.LoadAsync(targetStoreId);
            var connection = await GetConnectionAsync(settings, targetStoreId);
            if (connection is null)
                model.NotConnected = true;
            else
            {
                await _orderStatusService.SeedAsync(targetStoreId,
                    connection.OrderStatuses.Select(status => (status.StatusId, status.Name)),
                    await GetCompleteStatusIdsAsync(settings));

                //the mapping changed: drop the cached connection
                await _settingsService.ClearConnectionCacheAsync(false);
                rows = await _orderStatusService.GetAllAsync(targetStoreId);
            }
        }

        model.Rows = rows.Select(row => new OrderStatusRowModel
        {
            Id = row.Id,
            OpenCartStatusId = row.OpenCartStatusId,
            OpenCartStatusName = row.OpenCartStatusName,
            OrderStatusId = row.OrderStatusId,
            PaymentStatusId = row.PaymentStatusId,
            ShippingStatusId = row.ShippingStatusId,
            CreateShipment = row.CreateShipment,
            Skip = row.Skip
        }).ToList();

        model.AvailableOrderStatuses = (await Nop.Services.Extensions.ToSelectListAsync(Nop.Core.Domain.Orders.OrderStatus.Pending, false))
            .Select(item => new Microsoft.AspNetCore.Mvc.Rendering.SelectListItem(item.Text, item.Value)).ToList();
        model.AvailablePaymentStatuses = (await Nop.Services.Extensions.ToSelectListAsync(Nop.Core.Domain.Payments.PaymentStatus.Pending, false))
            .Select(item => new Microsoft.AspNetCore.Mvc.Rendering.SelectListItem(item.Text, item.Value)).ToList();
        model.AvailableShippingStatuses = (await Nop.Services.Extensions.ToSelectListAsync(Nop.Core.Domain.Shipping.ShippingStatus.NotYetShipped, false))
            .Select(item => new Microsoft.AspNetCore.Mvc.Rendering.SelectListItem(item.Text, item.Value)).ToList();

        return model;
    }

    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> List()
    {
        var model = await PrepareListModelAsync();

        return View($"{OpenCartMigrationDefaults.AreaAdminViewsPath}Migration/OrderStatuses.cshtml", model);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Save(IList<OrderStatusRowModel> rows)
    {
        var (_, targetStoreId) = await GetStoresAsync();

        foreach (var posted in rows ?? [])
        {
            //only rows of the current store, and only mapping values nopCommerce knows
            var existing = await _orderStatusService.GetByIdAsync(posted.Id);
            if (existing is null || existing.StoreId != targetStoreId
                || !Enum.IsDefined((Nop.Core.Domain.Orders.OrderStatus)posted.OrderStatusId)
                || !Enum.IsDefined((Nop.Core.Domain.Payments.PaymentStatus)posted.PaymentStatusId)
                || !Enum.IsDefined((Nop.Core.Domain.Shipping.ShippingStatus)posted.ShippingStatusId))
                continue;

            if (existing.OrderStatusId == posted.OrderStatusId
                && existing.PaymentStatusId == posted.PaymentStatusId
                && existing.ShippingStatusId == posted.ShippingStatusId
                && existing.CreateShipment == posted.CreateShipment
                && existing.Skip == posted.Skip)
                continue;

            existing.OrderStatusId = posted.OrderStatusId;
            existing.PaymentStatusId = posted.PaymentStatusId;
            existing.ShippingStatusId = posted.ShippingStatusId;
            existing.CreateShipment = posted.CreateShipment;
            existing.Skip = posted.Skip;

            await _orderStatusService.UpdateAsync(existing);
        }

        //drop the cached connection, so the new mapping counts on the next visit
        await _settingsService.ClearConnectionCacheAsync(false);
        _notificationService.SuccessNotification(await ResourceAsync("OpenCartMigration.OrderStatuses.Saved"));

        return RedirectToAction(nameof(List));
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Reset()
    {
        var (_, targetStoreId) = await GetStoresAsync();
        var settings = await _settingsService.LoadAsync(targetStoreId);

        await _orderStatusService.ResetAsync(targetStoreId, await GetCompleteStatusIdsAsync(settings));
        await _settingsService.ClearConnectionCacheAsync(false);
        _notificationService.SuccessNotification(await ResourceAsync("OpenCartMigration.OrderStatuses.Reset"));

        return RedirectToAction(nameof(List));
    }
}
