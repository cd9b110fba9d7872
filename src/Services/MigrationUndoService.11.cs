using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using Nop.Core;
using Nop.Core.Domain.Tax;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Discounts;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Tax;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services
{
    public partial class MigrationUndoService
    {
        private async Task<UndoAction> UndoStateProvinceAsync(MigrationMap map)
        {
            if (!map.CreatedByPlugin)
                return UndoAction.Unlinked;

            var stateProvince = await _stateProvinceService.GetStateProvinceByIdAsync(map.NopEntityId);
            if (stateProvince == null)
                return UndoAction.Unlinked;

            var stateId = stateProvince.Id;
            if (await _addressRepository.Table.AnyAsync(a => a.StateProvinceId == stateId)
                || await _customerRepository.Table.AnyAsync(c => c.StateProvinceId == stateId && !c.Deleted))
                return UndoAction.Unlinked;

            await _stateProvinceService.DeleteStateProvinceAsync(stateProvince);
            return UndoAction.Deleted;
        }

        private async Task<UndoAction> UndoTaxCategoryAsync(MigrationMap map)
        {
            if (!map.CreatedByPlugin)
                return UndoAction.Unlinked;

            var taxCategory = await _taxCategoryService.GetTaxCategoryByIdAsync(map.NopEntityId);
            if (taxCategory == null)
                return UndoAction.Unlinked;

            var taxCategoryId = taxCategory.Id;
            if (await _productRepository.Table.AnyAsync(p => p.TaxCategoryId == taxCategoryId && !p.Deleted))
                return UndoAction.Unlinked;

            foreach (var storeId in new[] { 0, map.StoreId }.Distinct())
            {
                var taxSettings = await _settingService.LoadSettingAsync<TaxSettings>(storeId);
                if (taxSettings.ShippingTaxClassId == taxCategoryId
                    || taxSettings.PaymentMethodAdditionalFeeTaxClassId == taxCategoryId)
                    return UndoAction.Unlinked;
            }

            await _taxCategoryService.DeleteTaxCategoryAsync(taxCategory);
            return UndoAction.Deleted;
        }

        private async Task<MigrationUndoService.UndoAction> PurgeHistoryAsync(
            MigrationMap map,
            bool hardDelete)
        {
            if (!hardDelete || !map.CreatedByPlugin || map.NopEntityId <= 0)
                return UndoAction.Unlinked;

            var id = map.NopEntityId;

            var rows = map.EntityType == OpenCartEntityType.VoucherHistory
                ? await _giftCardUsageHistoryRepository.DeleteAsync(r => r.Id == id)
                : await _discountUsageHistoryRepository.DeleteAsync(r => r.Id == id);

            return rows > 0 ? UndoAction.Deleted : UndoAction.Unlinked;
        }

        private async Task<MigrationUndoService.UndoAction> UndoWishlistItemAsync(
            MigrationMap map)
        {
            if (!map.CreatedByPlugin || map.NopEntityId <= 0)
                return UndoAction.Unlinked;

            var id = map.NopEntityId;
            var rows = await _shoppingCartItemRepository.DeleteAsync(r => r.Id == id);

            return rows > 0 ? UndoAction.Deleted : UndoAction.Unlinked;
        }
    }
}
