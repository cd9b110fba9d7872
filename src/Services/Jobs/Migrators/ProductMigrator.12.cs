using System.Text.Json;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Seo;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators;

public partial class ProductMigrator : EntityMigratorBase
{
    /// <summary>
    /// Reconciles attribute mappings and modifier values using the existing option/value maps
    /// </summary>
    private async Task<bool> SaveOptionsAsync(MigrationContext context, Product product, JsonElement json, decimal regularPrice, IList<string> comment)
    {
        var settings = context.Settings;

        var options = OpenCartJson.Arr(json, Table.ProductOption).ToList();

        if (!options.Any())
            return false;

        var topProductOptionId = OpenCartJson.Int(json, "variant") ?? 0;

        var existingMappings = (await _productAttributeService.GetProductAttributeMappingsByProductIdAsync(product.Id)).ToList();

        var claimed = new HashSet<int>();

        var optionStates = new List<OptionState>();

        foreach (var option in options.OrderBy(option => OpenCartJson.Int(option, "option_id") ?? 0).ThenBy(option => OpenCartJson.Long(option, "product_option_id") ?? 0))
        {            
            var productOptionId = OpenCartJson.Long(option, "product_option_id") ?? 0;
            var optionId = OpenCartJson.Long(option, "option_id") ?? 0;
            var type = OpenCartJson.Str(option, "type")?.Trim().ToLowerInvariant() ?? "";
            var optionValue = OpenCartJson.Get(option, "names");
            var attributeName = HtmlHelper.SingleLine(DefaultText(context, optionValue)) ?? $"option:{optionId}";
            attributeName = CommonHelper.EnsureMaximumLength(attributeName, 400);
            
            var valueElements = OpenCartJson.Arr(option, "product_option_value").ToList();

            var attribute = await GetProductAttributeAsync(context, optionId, attributeName, type, optionValue);

            var pictures = new Dictionary<long, int>();

            if (type == "image")
            {
                foreach (var value in valueElements)
                {
                    var valueText = DefaultText(context, OpenCartJson.Get(value, "names"))?.Trim();

                    var pictureId = await GetOptionValuePictureIdAsync(context, OpenCartJson.Long(value, "option_value_id") ?? 0, OpenCartJson.Str(value, "image"), $"{attributeName}:{valueText}".Trim());

                    if (pictureId > 0)
                        pictures[OpenCartJson.Long(value, "option_value_id") ?? 0] = pictureId;
                }
            }

            var mapDisplayComparer = settings.UseImageSquaresForImageOptions && valueElements.Any() && valueElements.All(value => pictures.ContainsKey(OpenCartJson.Long(value, "option_value_id") ?? 0));

            var controlType = GetControlType(type, valueElements.Any(), mapDisplayComparer);

            var optionKey = SourceKeys.ProductOption(productOptionId);
            var optionMap = await _services.MapService.GetAsync(context.StoreId, optionKey);

            var matchingMapping = optionMap == null
                ? null
                : existingMappings.FirstOrDefault(mapping => mapping.Id == optionMap.NopEntityId);

            matchingMapping ??= existingMappings
                .FirstOrDefault(mapping => mapping.ProductAttributeId == attribute.Id
                    && mapping.AttributeControlType == controlType
                    && !claimed.Contains(mapping.Id));

            var isNew = matchingMapping == null;

            matchingMapping ??= new ProductAttributeMapping { ProductId = product.Id };

            matchingMapping.ProductAttributeId = attribute.Id;
            matchingMapping.AttributeControlType = controlType;
            matchingMapping.IsRequired = OpenCartJson.Bool(option, "required", false);
            matchingMapping.DisplayOrder = OpenCartJson.Int(option, "sort_order") ?? 0;
            if (!matchingMapping.ShouldHaveValues())
            {
                matchingMapping.TextPrompt = GetTextPrompt(type, attributeName);
                matchingMapping.DefaultValue = type is "text" or "textarea" ? Decode(OpenCartJson.Str(option, "value")) : null;
            }
            if (type == "file")
                matchingMapping.ValidationFileAllowedExtensions = null;

            if (isNew)
            {
                await _productAttributeService.InsertProductAttributeMappingAsync(matchingMapping);
                existingMappings.Add(matchingMapping);
            }
            else
            {
                await _productAttributeService.UpdateProductAttributeMappingAsync(matchingMapping);
            }

            claimed.Add(matchingMapping.Id);

            await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.ProductOption, optionKey, "ProductAttributeMapping", matchingMapping.Id,
                context.Run.Id, true, parentNopEntityId: product.Id);

            if (!matchingMapping.ShouldHaveValues() && settings.TranslateAttributes)
                await SaveLocalizedAsync(context, matchingMapping, x => x.TextPrompt, optionValue, null, text => GetTextPrompt(type, HtmlHelper.SingleLine(text)));

            var state = new OptionState
            {
                Mapping = matchingMapping,
                Type = type
            };
            optionStates.Add(state);

            if (!matchingMapping.ShouldHaveValues())
                continue;

            var existingValues = (await _productAttributeService.GetProductAttributeValuesAsync(matchingMapping.Id)).ToList();

            var claimedValues = new HashSet<int>();

            foreach (var value in valueElements)
            {
                var productOptionValueId = OpenCartJson.Long(value, "product_option_value_id") ?? 0;
                var optionValueId = OpenCartJson.Long(value, "option_value_id") ?? 0;

                var valueElement = OpenCartJson.Get(value, "names");
                var valueName = HtmlHelper.SingleLine(DefaultText(context, valueElement)) ?? $"value:{optionValueId}";
                valueName = CommonHelper.EnsureMaximumLength(valueName, 400);

                var valueKey = SourceKeys.ProductOptionValue(productOptionValueId);
                var valueMap = await _services.MapService.GetAsync(context.StoreId, valueKey);

                var matchingValue = valueMap == null
                    ? null
                    : existingValues.FirstOrDefault(v => v.Id == valueMap.NopEntityId);

                matchingValue ??= existingValues
                    .FirstOrDefault(v => string.Equals(v.Name, valueName, StringComparison.OrdinalIgnoreCase) && !claimedValues.Contains(v.Id));

                var isNewValue = matchingValue == null;

                matchingValue ??= new ProductAttributeValue
                {
                    ProductAttributeMappingId = matchingMapping.Id,
                    AttributeValueType = AttributeValueType.Simple,
                    IsPreSelected = false,
                    CustomerEntersQty = false,
                };

                var regularPriceDelta = await ToPrimaryAsync(context, OpenCartJson.Dec(value, "price") ?? 0);
                var baseWeightDelta = await ConvertWeightAsync(context, OpenCartJson.Dec(value, "weight") ?? 0, OpenCartJson.Int(json, "weight_class_id") ?? 0);

                matchingValue.Name = valueName;
                matchingValue.DisplayOrder = OpenCartJson.Int(value, "sort_order") ?? 0;
                matchingValue.PriceAdjustment = OpenCartJson.Str(value, "price_prefix")?.Trim() switch
                {
                    "-" => -regularPriceDelta,
                    "%" => MoneyHelper.Round(regularPriceDelta - regularPrice),
                    _ => regularPriceDelta
                };
                matchingValue.PriceAdjustmentUsePercentage = false;
                matchingValue.WeightAdjustment = OpenCartJson.Str(value, "weight_prefix")?.Trim() switch
                {
                    "-" => -baseWeightDelta,
                    "%" => baseWeightDelta - product.Weight,
                    _ => baseWeightDelta
                };
                matchingValue.Cost = 0;
                matchingValue.Quantity = OpenCartJson.Int(value, "quantity") ?? 0;
                matchingValue.ImageSquaresPictureId = controlType == AttributeControlType.ImageSquares && pictures.TryGetValue(optionValueId, out var pictureId) ? pictureId : 0;

                if (isNewValue)
                {
                    await _productAttributeService.InsertProductAttributeValueAsync(matchingValue);
                    existingValues.Add(matchingValue);
                }
                else
                {
                    await _productAttributeService.UpdateProductAttributeValueAsync(matchingValue);
                }
                
                claimedValues.Add(matchingValue.Id);

                await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.ProductOptionValue, valueKey, "ProductAttributeValue", matchingValue.Id,
                    context.Run.Id, true, parentNopEntityId: matchingMapping.Id);

                if (settings.TranslateAttributes)
                    await SaveLocalizedAsync(context, matchingValue, x => x.Name, valueElement, null, text => CommonHelper.EnsureMaximumLength(HtmlHelper.SingleLine(text), 400));

                var quantity = OpenCartJson.Int(value, "quantity") ?? 0;
                if (quantity != 0)
                    comment.Add($"{attributeName}:{valueName}> qty [{OpenCartJson.Str(value, "name")?.Trim()}{quantity}");

                state.Values.Add((matchingValue, OpenCartJson.Int(value, "quantity") ?? 0, OpenCartJson.Bool(value, "subtract", false)));
            }
        }

        var createdSkuMenu = await SaveCombinationsAsync(context, product, json, optionStates);

        return createdSkuMenu;
    }
}
