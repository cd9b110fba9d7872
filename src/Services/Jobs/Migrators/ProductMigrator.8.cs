using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Seo;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators;

/// <summary>
/// Migrates OpenCart products to nopCommerce products.
/// </summary>
public partial class ProductMigrator : EntityMigratorBase
{
    #region Methods

    public async Task<decimal> FillProductAsync(MigrationContext context, Product product, JsonElement json, string name, bool isNew, IList<string> comment)
    {
        var settings = context.Settings;

        var descriptions = OpenCartJson.Get(json, Fields.Descriptions);
        var productId = OpenCartJson.Long(json, Fields.ProductId) ?? 0L;
        var modelCode = HtmlHelper.Code(Decode(OpenCartJson.Str(json, Fields.Model)));

        //Normalize
        product.Name = CommonHelper.EnsureMaximumLength(name, 400);
        product.FullDescription = Body(context, DefaultText(context, descriptions, Fields.Description));
        if (settings.GenerateShortDescription)
            product.ShortDescription = HtmlHelper.ShortText(product.FullDescription, 400);

        product.MetaTitle = CommonHelper.EnsureMaximumLength(HtmlHelper.SingleLine(DefaultText(context, descriptions, Fields.MetaTitle)) ?? name, 400);
        product.MetaDescription = DefaultText(context, descriptions, Fields.MetaDescription);
        product.MetaKeywords = CommonHelper.EnsureMaximumLength(DefaultText(context, descriptions, Fields.MetaKeyword), 400);

        product.Sku = CommonHelper.EnsureMaximumLength(GetSku(settings, json), 400);
        product.Gtin = CommonHelper.EnsureMaximumLength(new[] { Fields.Isbn, Fields.Upc, Fields.Ean, Fields.Jan }.Select(value => OpenCartJson.Str(json, value)).FirstOrDefault(value => !string.IsNullOrEmpty(value)), 400);
        product.ManufacturerPartNumber = CommonHelper.EnsureMaximumLength(HtmlHelper.Code(Decode(OpenCartJson.Str(json, Fields.Mpn))), 400);

        product.Price = await ToPrimaryAsync(context, OpenCartJson.Dec(json, Fields.Price) ?? 0m);
        product.OldPrice = decimal.Zero;

        var taxClassId = OpenCartJson.Int(json, Fields.TaxClassId) ?? 0;
        product.TaxCategoryId = await GetTaxCategoryIdAsync(context, taxClassId);
        product.IsTaxExempt = taxClassId <= 0;

        product.IsShipEnabled = OpenCartJson.Bool(json, Fields.ShippingNeeded, true);
        product.Weight = await ConvertWeightAsync(context, OpenCartJson.Dec(json, Fields.WeightAmount) ?? 0, OpenCartJson.Int(json, Fields.WeightClassId) ?? 0);

        var lengthClassId = OpenCartJson.Int(json, Fields.LengthClassId) ?? 0;
        product.Length = await ConvertDimensionAsync(context, OpenCartJson.Dec(json, Fields.LengthAmount) ?? 0, lengthClassId);
        product.Width = await ConvertDimensionAsync(context, OpenCartJson.Dec(json, Fields.WidthAmount) ?? 0, lengthClassId);
        product.Height = await ConvertDimensionAsync(context, OpenCartJson.Dec(json, Fields.HeightAmount) ?? 0, lengthClassId);
        product.OrderMinimumQuantity = Math.Max(1, OpenCartJson.Int(json, Fields.Minimum) ?? 1);
        product.OrderMaximumQuantity = Math.Max(product.OrderMinimumQuantity, 10000);

        var date_available = OpenCartJson.OcDate(json, Fields.DateAvailable, context.TimeZone);
        product.AvailableStartDateTimeUtc = date_available > DateTime.UtcNow ? date_available : null;

        product.BackorderMode = (context.Source?.StockCheckout ?? false) || settings.BackordersForPreorderStatuses && IsPreorderStatus(context, OpenCartJson.Int(json, Fields.StockStatusId) ?? 0)
            ? BackorderMode.AllowQtyBelow0 : BackorderMode.NoBackorders;

        product.AllowAddingOnlyExistingAttributeCombinations = false;

        product.LimitedToStores = settings.LimitToTargetStore;

        product.UpdatedOnUtc = OpenCartJson.OcDate(json, Fields.DateModified, context.TimeZone) ?? DateTime.UtcNow;

        if (isNew || settings.OverwriteAdminEditableFields) 
        {
            product.Published = IsPublished(context, json);
            product.DisplayOrder = OpenCartJson.Int(json, Fields.SortOrder) ?? 0;
            product.DisplayStockAvailability = true;
            product.DisplayStockQuantity = context.Source?.StockDisplay ?? false;
        }

        //Additional data to save to comment.
        comment.Add(!string.IsNullOrEmpty(modelCode) ? $"OpenCart Product ID: {productId}, Model Code: {modelCode}" : $"OpenCart Product ID: {productId}");

        var location = Decode(OpenCartJson.Str(json, Fields.Location))?.Trim();
        if (!string.IsNullOrEmpty(location))
            comment.Add($"Location: {location}");

        var quantity = OpenCartJson.Int(json, Fields.Quantity) ?? 0;
        if (quantity > 0)
            comment.Add($"SKU Quantity: {quantity}");

        foreach (var discount in OpenCartJson.Arr(json, Fields.Discounts).Where(reward => (OpenCartJson.Int(reward, Fields.Points) ?? 0) != 0))
            comment.Add($"Discount: {Decode(context.Source?.GetCustomerGroupName(OpenCartJson.Int(discount, Fields.CustomerGroupId) ?? 0))} quantity: {OpenCartJson.Int(discount, Fields.Quantity)}");

        var viewCount = OpenCartJson.Long(json, Fields.Viewed) ?? 0L;
        if (viewCount > 0)
            comment.Add($"Views: {viewCount} date: {Decode(OpenCartJson.Str(json, Fields.DateViewed)) ?? string.Empty}");

        var plans = OpenCartJson.Arr(json, Fields.Rewards)
            .Select(plan => OpenCartJson.Long(plan, Fields.SubscriptionPlanId) ?? 0)
            .Where(id => id > 0)
            .Distinct()
            .ToList();
        if (plans.Any())
            comment.Add($"Subscription Plans: {string.Join(", ", plans)}");

        if (!isNew)
            return product.Price;

        product.ProductType = ProductType.SimpleProduct;
        product.ProductTemplateId = await context.GetOrAddAsync("ProductTemplate_Simple_Data", () => GetSimpleProductTemplateIdAsync());
        product.VisibleIndividually = true;
        product.AllowCustomerReviews = true;
        product.LowStockActivity = LowStockActivity.Nothing;
        product.NotifyAdminForQuantityBelow = 1;
        product.MinStockQuantity = 0;
        product.AllowBackInStockSubscriptions = false;
        product.MarkAsNew = false;
        product.SubjectToAcl = false;
        product.Deleted = false;
        product.CreatedOnUtc = OpenCartJson.OcDate(json, Fields.DateAdded, context.TimeZone) ?? DateTime.UtcNow;
        return product.Price;
    }

    protected async Task<int> GetSimpleProductTemplateIdAsync()
    {
        var templates = await _productTemplateService.GetAllProductTemplatesAsync();
        return (templates.FirstOrDefault(template => template.ViewPath == "ProductTemplate.Simple") ?? templates.FirstOrDefault())?.Id ?? 0;
    }

    #endregion
}
