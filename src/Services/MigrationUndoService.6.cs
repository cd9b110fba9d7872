using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Data;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using Nop.Core;
using Nop.Core.Domain.Blogs;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.News;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Tax;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Services.Tax;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;

public partial class MigrationUndoService
{
    public async Task<UndoAction> UndoCustomerRoleAsync(MigrationMap map)
    {
        if (!map.CreatedByPlugin)
            return UndoAction.Unlinked;

        if (await _customerService.GetCustomerRoleByIdAsync(map.NopEntityId) is not CustomerRole role || role.IsSystemRole)
            return UndoAction.Unlinked;

        var roleId = role.Id;
        var customers = _dataProvider.GetTable<Customer>();
        var mappings = _dataProvider.GetTable<CustomerCustomerRoleMapping>();
        if (await mappings.AnyAsync(m => m.CustomerRoleId == roleId && customers.Any(c => c.Id == m.CustomerId && !c.Deleted)))
            return UndoAction.Unlinked;

        var products = _dataProvider.GetTable<Product>();
        var tierPrices = _dataProvider.GetTable<TierPrice>();
        if (await tierPrices.AnyAsync(tp => tp.CustomerRoleId == roleId && products.Any(p => p.Id == tp.ProductId && !p.Deleted)))
            return UndoAction.Unlinked;

        await _customerService.DeleteCustomerRoleAsync(role);

        return UndoAction.Deleted;
    }

    public async Task<UndoAction> UndoProductDownloadAsync(MigrationMap map, bool hardDelete, int storeId, int undoRunId)
    {
        if (!map.CreatedByPlugin || !string.Equals(map.NopEntityName, "Download", StringComparison.Ordinal))
            return UndoAction.Unlinked;

        if (await _downloadService.GetDownloadByIdAsync(map.NopEntityId) is not Download download)
            return UndoAction.Unlinked;

        var downloadId = download.Id;
        var productIds = await _productRepository.Table
            .Where(p => p.DownloadId == downloadId || p.SampleDownloadId == downloadId)
            .Select(p => p.Id)
            .ToListAsync();

        foreach (var productId in productIds)
        {
            if (!hardDelete || !await IsUndoneAsync(storeId, undoRunId, _productTypes, productId))
                return UndoAction.Unlinked;

            if (await _orderItemRepository.Table.AnyAsync(oi => oi.ProductId == productId))
                return UndoAction.Unlinked;
        }

        await _downloadService.DeleteDownloadAsync(download);

        return UndoAction.Deleted;
    }
}
