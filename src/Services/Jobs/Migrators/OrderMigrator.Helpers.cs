using System.Text.Json;

using AddressDomain = Nop.Core.Domain.Common.Address;

using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators;

/// <summary> <c>OrderMigrator</c>'un orta bölümü — sipariş kalemleri ve adres kaydı. </summary>
public partial class OrderMigrator : EntityMigratorBase
{
    /// <summary> Sipariş kalemlerini product/varyant eşleşmesiyle insert-hazır olarak hazırlar. </summary>
    protected async Task<IList<PreparedItem>> PrepareItemsAsync(MigrationContext context, JsonElement order, IList<JsonElement> lines, Nop.Core.Domain.Payments.PaymentStatus paymentStatus)
    {
        var items = new List<PreparedItem>();
        foreach (var line in lines)
        {
            var sourceId = OpenCartJson.Long(line, "order_product_id") ?? 0L;
            var sourceKey = sourceId > 0 ? SourceKeys.OrderProduct(sourceId) : null;
            var quantity = Math.Max(1, OpenCartJson.Int(line, "quantity") ?? 1);
            var productSourceId = OpenCartJson.Long(line, "product_id") ?? 0L;
            var productNopId = productSourceId > 0 ? await _services.MapService.GetNopIdAsync(context.StoreId, SourceKeys.Product(productSourceId)) : 0;
            var product = productNopId > 0 ? await _productService.GetProductByIdAsync(productNopId) : null;
            var isPlaceholder = false;

            if (product is null)
            {
                if (!context.Settings.PlaceholderProductsForDeletedProducts)
                {
                    await WarnAsync(context, $"'{Decode(OpenCartJson.Str(line, "name"))}' order line references a missing product and was skipped. order_id={OpenCartJson.Long(order, "order_id")}.", OpenCartEntityType.OrderProduct, sourceKey);
                    continue;
                }
                product = await GetPlaceholderProductAsync(context, line);
                isPlaceholder = true;
            }

            var price = OpenCartJson.Dec(line, "price") ?? 0m;
            var tax = OpenCartJson.Dec(line, "tax") ?? 0m;
            var total = OpenCartJson.Dec(line, "total") ?? price * quantity;
            var (attributesXml, description) = await BuildAttributesAsync(context, product, line, isPlaceholder);

            items.Add(new PreparedItem(new Nop.Core.Domain.Orders.OrderItem
            {
                OrderItemGuid = Guid.NewGuid(),
                ProductId = product.Id,
                Quantity = quantity,
                UnitPriceExclTax = await ToPrimaryAsync(context, price),
                UnitPriceInclTax = await ToPrimaryAsync(context, price + tax),
                PriceExclTax = await ToPrimaryAsync(context, total),
                PriceInclTax = await ToPrimaryAsync(context, total + tax * quantity),
                DiscountAmountExclTax = decimal.Zero,
                DiscountAmountInclTax = decimal.Zero,
                OriginalProductCost = product.ProductCost,
                AttributeDescription = description,
                AttributesXml = attributesXml,
                DownloadCount = 0,
                IsDownloadActivated = product.IsDownload && paymentStatus == Nop.Core.Domain.Payments.PaymentStatus.Paid,
                LicenseDownloadId = null,
                ItemWeight = product.Weight,
                RentalStartDateUtc = null,
                RentalEndDateUtc = null
            }, sourceKey, line, product, isPlaceholder));
        }

        return items;
    }

    /// <summary> OpenCart siparişindeki seçenekleri nopCommerce ürün özelliklerine çözer. </summary>
    protected async Task<(string AttributesXml, string AttributeDescription)> BuildAttributesAsync(MigrationContext context, Nop.Core.Domain.Catalog.Product product, JsonElement line, bool isPlaceholder)
    {
        var attributesXml = string.Empty;
        var unmapped = new List<(string Name, string Value)>();

        foreach (var option in OpenCartJson.Arr(line, "option"))
        {
            var name = HtmlHelper.SingleLine(Decode(OpenCartJson.Str(option, "name"))) ?? string.Empty;
            var value = Decode(OpenCartJson.Str(option, "value")) ?? string.Empty;

            Nop.Core.Domain.Catalog.ProductAttributeMapping? mapping = null;
            var productOptionId = OpenCartJson.Long(option, "product_option_id") ?? 0L;
            if (!isPlaceholder && productOptionId > 0)
            {
                var mappingNopId = await _services.MapService.GetNopIdAsync(context.StoreId, SourceKeys.ProductOption(productOptionId));
                mapping = mappingNopId > 0 ? await _productAttributeService.GetProductAttributeMappingByIdAsync(mappingNopId) : null;
                if (mapping is not null && mapping.ProductId != product.Id)
                {
                    mapping = null;
                }
            }

            if (mapping is null)
            {
                unmapped.Add((name, value));
                continue;
            }

            // Seçenekli kontrol tipi (dropdown/radio)
            if (mapping.ShouldHaveValues())
            {
                var valueNopId = await _services.MapService.GetNopIdAsync(context.StoreId, SourceKeys.ProductOptionValue(OpenCartJson.Long(option, "product_option_value_id") ?? 0L));
                if (valueNopId > 0)
                {
                    attributesXml = _productAttributeParser.AddProductAttribute(attributesXml, mapping, valueNopId.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
                else
                {
                    unmapped.Add((name, value));
                }

                continue;
            }

            // Serbest metin kontrolü
            attributesXml = _productAttributeParser.AddProductAttribute(attributesXml, mapping, value);
            if (mapping.AttributeControlType == Nop.Core.Domain.Catalog.AttributeControlType.FileUpload)
            {
                unmapped.Add((name, value + " (file)"));
            }
        }

        var description = string.IsNullOrEmpty(attributesXml) ? string.Empty : await _productAttributeFormatter.FormatAttributesAsync(product, attributesXml);

        // Eşleşmeyen seçenekler metin olarak eklenir
        foreach (var (name, value) in unmapped)
        {
            description += (string.IsNullOrEmpty(description) ? string.Empty : "<br />") + HtmlHelper.Encode(name) + ": " + HtmlHelper.Encode(value);
        }

        return (attributesXml, description);
    }

    /// <summary> OpenCart fatura/teslimat bloğundan nopCommerce adres kaydı oluşturur. </summary>
    protected async Task<AddressDomain> SaveAddressAsync(MigrationContext context, JsonElement? address, JsonElement order, Nop.Core.Domain.Customers.Customer customer)
    {
        var email = OpenCartJson.Str(order, "email")?.Trim();
        if (string.IsNullOrEmpty(email) || !Nop.Core.CommonHelper.IsValidEmail(email))
        {
            email = customer.Email;
        }

        var name = (Decode(OpenCartJson.Str(order, "firstname")) + " " + Decode(OpenCartJson.Str(order, "lastname"))).Trim();
        var created = address is not null
            ? await _services.AddressHelper.BuildAsync(address.Value, email, OpenCartJson.Str(order, "telephone"), name, context.Source, (key, message) => WarnOnceAsync(context, key, message))
            : new AddressDomain
            {
                FirstName = Nop.Core.CommonHelper.EnsureMaximumLength(NameHelper.OrDash(NameHelper.Split(name).Item1 ?? customer.FirstName), 1000),
                LastName = Nop.Core.CommonHelper.EnsureMaximumLength(NameHelper.OrDash(NameHelper.Split(name).Item2 ?? customer.LastName), 1000),
                Email = email,
                PhoneNumber = Nop.Core.CommonHelper.EnsureMaximumLength(OpenCartJson.Str(order, "telephone")?.Trim(), 1000),
                CreatedOnUtc = DateTime.UtcNow
            };

        await _addressService.InsertAddressAsync(created);
        return created;
    }
}
