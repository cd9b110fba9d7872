using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs;
using Nop.Core;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Orders;
using Nop.Services.Security;
using Nop.Services.Seo;
using Nop.Services.Shipping;
using Nop.Services.Tax;
using Nop.Data;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services
{
    public partial class MigrationUndoService
    {
        public async Task<bool> UndoAsync(MigrationContext context)
        {
            var run = context.Run;
            int storeId = run.StoreId;
            (int undoRunId, bool hardDelete) = MigrationUndoOptions.Read(run.OptionsJson);

            _reviewedProductIds.Clear();
            _failedMapIds.Clear();

            var step = await _runService.GetOrCreateStepAsync(run.Id,
                run.Mode == MigrationRunMode.Clear ? MigrationStepType.Clear : MigrationStepType.Undo);
            context.Step = step;
            step.Status = MigrationStepStatus.Loading;
            step.StartedOnUtc ??= DateTime.UtcNow;

            step.Expected ??= await _dataProvider.GetTable<MigrationMap>()
                .CountAsync(m => m.StoreId == storeId
                    && (undoRunId == 0 || m.CreatedByRunId == undoRunId));
            step.LastError = null;
            await SaveProgressAsync(context);
            await LogAsync(context, MigrationLogLevel.Info,
                $"Removing mappings{(undoRunId <= 0 ? " of all runs" : $" of run {undoRunId}")}, hard delete {(hardDelete ? "on" : "off")}. Expected: {step.Expected}.");

            int removedRedirects = await _redirectService.DeleteByRunAsync(undoRunId, storeId);
            if (removedRedirects > 0)
                await LogAsync(context, MigrationLogLevel.Info,
                    $"{removedRedirects} redirects removed.");

            await UndoTypesAsync(context, undoRunId, new[] { OpenCartEntityType.SeoUrl },
                _ => Task.FromResult(UndoAction.Unlinked));

            await UndoTypesAsync(context, undoRunId,
                new[] { OpenCartEntityType.VoucherHistory, OpenCartEntityType.CouponHistory },
                m => PurgeHistoryAsync(m, hardDelete));

            await UndoTypesAsync(context, undoRunId, new[] { OpenCartEntityType.Return },
                UndoReturnRequestAsync);
            await UndoTypesAsync(context, undoRunId,
                new[] { OpenCartEntityType.ReturnReason, OpenCartEntityType.ReturnAction },
                UndoReturnListItemAsync);

            await UndoTypesAsync(context, undoRunId,
                new[]
                {
                    OpenCartEntityType.OrderProduct,
                    OpenCartEntityType.OrderOption,
                    OpenCartEntityType.OrderTotal,
                    OpenCartEntityType.OrderHistory
                },
                _ => Task.FromResult(UndoAction.Unlinked));
            await UndoTypesAsync(context, undoRunId,
                new[] { OpenCartEntityType.Order },
                m => UndoOrderOrShipmentAsync(m, hardDelete));
            await UndoTypesAsync(context, undoRunId,
                new[] { OpenCartEntityType.Voucher },
                UndoGiftCardAsync);
            await UndoTypesAsync(context, undoRunId,
                new[] { OpenCartEntityType.Coupon },
                UndoDiscountAsync);

            await UndoTypesAsync(context, undoRunId, new[] { OpenCartEntityType.Review },
                UndoReviewAsync, UpdateReviewTotalsAsync);

            await UndoTypesAsync(context, undoRunId, new[] { OpenCartEntityType.Wishlist },
                UndoWishlistItemAsync);

            await UndoTypesAsync(context, undoRunId, new[] { OpenCartEntityType.CustomerReward },
                UndoRewardPointsAsync);

            await UndoTypesAsync(context, undoRunId, new[] { OpenCartEntityType.Address },
                m => UndoAddressAsync(m, undoRunId, storeId, hardDelete));
            await UndoTypesAsync(context, undoRunId,
                new[] { OpenCartEntityType.ReviewAuthor, OpenCartEntityType.GuestCustomer, OpenCartEntityType.Customer },
                m => UndoCustomerAsync(m, context, hardDelete));

            await UndoTypesAsync(context, undoRunId, new[] { OpenCartEntityType.Information },
                UndoTopicAsync);

            await UndoTypesAsync(context, undoRunId,
                new[] { OpenCartEntityType.ProductDownload, OpenCartEntityType.Download },
                m => UndoProductDownloadAsync(m, hardDelete, storeId, undoRunId));
            await UndoTypesAsync(context, undoRunId,
                new[] { OpenCartEntityType.ProductImage, OpenCartEntityType.CategoryImage,
                    OpenCartEntityType.ManufacturerImage, OpenCartEntityType.OptionValueImage },
                m => UndoImageAsync(storeId, undoRunId, m, hardDelete));
            await UndoTypesAsync(context, undoRunId,
                new[] { OpenCartEntityType.ProductSpecial, OpenCartEntityType.ProductDiscount },
                UndoTierPriceAsync);
            await UndoTypesAsync(context, undoRunId,
                new[] { OpenCartEntityType.ProductDescription, OpenCartEntityType.ProductOption,
                    OpenCartEntityType.ProductOptionValue, OpenCartEntityType.ProductRelated },
                _ => Task.FromResult(UndoAction.Unlinked));
            await UndoTypesAsync(context, undoRunId, _productTypes,
                m => UndoProductAsync(m, hardDelete, context));

            await UndoTypesAsync(context, undoRunId, new[] { OpenCartEntityType.Category },
                m => UndoCategoryAsync(m, hardDelete));
            await UnpublishCategoriesMenuAsync(context);

            await UndoTypesAsync(context, undoRunId, new[] { OpenCartEntityType.Manufacturer },
                m => UndoManufacturerAsync(m, hardDelete));
            // OC product attributes and filters both live in nop's generic PSA table.
            await UndoTypesAsync(context, undoRunId,
                new[] { OpenCartEntityType.ProductAttribute, OpenCartEntityType.ProductFilter },
                UndoProductSpecificationAttributeAsync);
            await UndoTypesAsync(context, undoRunId, new[] { OpenCartEntityType.Filter },
                UndoSpecificationAttributeOptionAsync);
            await UndoTypesAsync(context, undoRunId, new[] { OpenCartEntityType.Attribute },
                UndoSpecificationAttributeAsync);
            await UndoTypesAsync(context, undoRunId, new[] { OpenCartEntityType.AttributeGroup },
                UndoSpecificationAttributeGroupAsync);
            await UndoTypesAsync(context, undoRunId, new[] { OpenCartEntityType.FilterGroup },
                UndoSpecificationAttributeAsync);
            await UndoTypesAsync(context, undoRunId, new[] { OpenCartEntityType.OptionValue },
                UndoPredefinedValueAsync);
            await UndoTypesAsync(context, undoRunId, new[] { OpenCartEntityType.Option },
                UndoProductAttributeAsync);
            await UndoTypesAsync(context, undoRunId, new[] { OpenCartEntityType.TaxClass },
                UndoTaxCategoryAsync);
            await UndoTypesAsync(context, undoRunId, new[] { OpenCartEntityType.CustomerGroup },
                UndoCustomerRoleAsync);

            await UndoTypesAsync(context, undoRunId, new[] { OpenCartEntityType.Currency },
                UndoCurrencyAsync);

            await UndoTypesAsync(context, undoRunId, new[] { OpenCartEntityType.Zone },
                UndoStateProvinceAsync);
            await UndoTypesAsync(context, undoRunId, new[] { OpenCartEntityType.Country },
                UndoCountryAsync);

            await UndoTypesAsync(context, undoRunId,
                Enum.GetValues<OpenCartEntityType>(),
                m => UndoDiscountRequirementWrapperAsync(m, hardDelete));
            await _staticCacheManager.ClearAsync();
            _mapService.ClearCache();
            await _redirectService.ClearCacheAsync();

            step.Status = step.Failed > 0 ? MigrationStepStatus.CompletedWithErrors : MigrationStepStatus.Completed;
            step.FinishedOnUtc = DateTime.UtcNow;
            step.Message = $"{step.Succeeded} removed, {step.Updated} unlinked, {step.Skipped} skipped, {step.Failed} failed.";
            await SaveProgressAsync(context);
            await LogAsync(context, step.Failed == 0 ? MigrationLogLevel.Info : MigrationLogLevel.Warning, "Undo: " + step.Message);
            return step.Failed == 0;
        }
    }
}
