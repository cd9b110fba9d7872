using System.Text.Json.Nodes;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Tax;
using Nop.Core.Domain.Topics;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Discounts;
using Nop.Services.Media;
using Nop.Services.Orders;
using Nop.Services.Shipping;
using Nop.Services.Tax;
using Nop.Services.Topics;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;

#pragma warning disable CS0618

/// <summary>
/// Service for undoing a selected migration run.
/// </summary>
public partial class MigrationUndoService
{
    protected static readonly OpenCartEntityType[] _productTypes =
    [
        OpenCartEntityType.Product,
        OpenCartEntityType.ProductVariant,
        OpenCartEntityType.DeletedProduct
    ];

    protected static readonly OpenCartEntityType[] _customerTypes =
    [
        OpenCartEntityType.Customer,
        OpenCartEntityType.GuestCustomer,
        OpenCartEntityType.ReviewAuthor
    ];

    protected async Task<UndoAction> UndoDiscountAsync(MigrationMap map)
    {
        var discount = map.CreatedByPlugin
            ? await _discountService.GetDiscountByIdAsync(map.NopEntityId)
            : null;

        if (discount == null)
            return UndoAction.Unlinked;

        await _discountService.DeleteDiscountAsync(discount);
        return UndoAction.Deleted;
    }

    protected async Task<UndoAction> UndoReviewAsync(MigrationMap map)
    {
        var review = map.CreatedByPlugin
            ? await _productReviewService.GetProductReviewByIdAsync(map.NopEntityId)
            : null;

        if (review == null)
            return UndoAction.Unlinked;

        await _productReviewService.DeleteProductReviewAsync(review);
        _reviewedProductIds.Add(review.ProductId);
        return UndoAction.Deleted;
    }

    protected async Task<UndoAction> UndoRewardPointsAsync(MigrationMap map)
    {
        var record = map.CreatedByPlugin
            ? await _rewardPointService.GetRewardPointsHistoryEntryByIdAsync(map.NopEntityId)
            : null;

        if (record == null)
            return UndoAction.Unlinked;

        await _rewardPointService.DeleteRewardPointsHistoryEntryAsync(record);
        return UndoAction.Deleted;
    }

    protected async Task<UndoAction> UndoAddressAsync(MigrationMap map, int undoRunId, int storeId, bool hardDelete)
    {
        if (!map.CreatedByPlugin)
            return UndoAction.Unlinked;

        if (!hardDelete && await IsUndoneAsync(storeId, undoRunId, _customerTypes, map.ParentNopEntityId))
            return UndoAction.Unlinked;

        var address = await _addressService.GetAddressByIdAsync(map.NopEntityId);

        if (address == null)
            return UndoAction.Unlinked;

        var customer = map.ParentNopEntityId > 0
            ? await _customerService.GetCustomerByIdAsync(map.ParentNopEntityId)
            : null;

        if (customer != null)
        {
            await _customerService.RemoveCustomerAddressAsync(customer, address);
            await _customerService.UpdateCustomerAsync(customer);
        }

        await _addressService.DeleteAddressAsync(address);
        return UndoAction.Deleted;
    }

    protected async Task<UndoAction> UndoTopicAsync(MigrationMap map)
    {
        var topic = await _topicService.GetTopicByIdAsync(map.NopEntityId);

        if (topic == null)
            return UndoAction.Unlinked;

        if (map.CreatedByPlugin)
        {
            await _topicService.DeleteTopicAsync(topic);
            await DeleteTracesAsync(nameof(Topic), topic.Id, true);
            return UndoAction.Deleted;
        }

        JsonObject? extra;
        try { extra = string.IsNullOrEmpty(map.ExtraJson) ? null : JsonNode.Parse(map.ExtraJson) as JsonObject; }
        catch (System.Text.Json.JsonException) { extra = null; }

        if (extra?["body"] is not JsonValue node)
            return UndoAction.Unlinked;

        topic.Body = node.GetValue<string>();
        await _topicService.UpdateTopicAsync(topic);
        return UndoAction.Restored;
    }

    protected async Task<UndoAction> UndoTierPriceAsync(MigrationMap map)
    {
        var tierPrice = map.CreatedByPlugin
            ? await _productService.GetTierPriceByIdAsync(map.NopEntityId)
            : null;

        if (tierPrice == null)
            return UndoAction.Unlinked;

        await _productService.DeleteTierPriceAsync(tierPrice);
        return UndoAction.Deleted;
    }

    protected async Task<UndoAction> UndoProductSpecificationAttributeAsync(MigrationMap map)
    {
        var specAttr = map.CreatedByPlugin
            ? await _specificationAttributeService.GetProductSpecificationAttributeByIdAsync(map.NopEntityId)
            : null;

        if (specAttr == null)
            return UndoAction.Unlinked;

        await _specificationAttributeService.DeleteProductSpecificationAttributeAsync(specAttr);
        return UndoAction.Deleted;
    }

    protected async Task<UndoAction> UndoPredefinedValueAsync(MigrationMap map)
    {
        var value = map.CreatedByPlugin && map.NopEntityId > 0
            ? await _productAttributeService.GetPredefinedProductAttributeValueByIdAsync(map.NopEntityId)
            : null;

        if (value == null)
            return UndoAction.Unlinked;

        await _productAttributeService.DeletePredefinedProductAttributeValueAsync(value);
        return UndoAction.Deleted;
    }

    protected async Task<UndoAction> UndoCurrencyAsync(MigrationMap map)
    {
        var currency = map.CreatedByPlugin
            ? await _currencyService.GetCurrencyByIdAsync(map.NopEntityId)
            : null;

        if (currency == null || await IsUsedByOtherStoreAsync(map))
            return UndoAction.Unlinked;

        var currencySettings = await _settingService.LoadSettingAsync<CurrencySettings>();

        if (currencySettings.PrimaryStoreCurrencyId == currency.Id || currencySettings.PrimaryExchangeRateCurrencyId == currency.Id)
            return UndoAction.Unlinked;

        await _currencyService.DeleteCurrencyAsync(currency);
        return UndoAction.Deleted;
    }

    // Last sweep over every type: maps no pass took are unlinked; maps whose undo failed are kept for a later undo.
    protected Task<UndoAction> UndoDiscountRequirementWrapperAsync(MigrationMap map, bool hardDelete) =>
        Task.FromResult(_failedMapIds.Contains(map.Id) ? UndoAction.Kept : UndoAction.Unlinked);
}
