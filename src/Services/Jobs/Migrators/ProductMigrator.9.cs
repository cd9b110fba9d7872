using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using LinqToDB;
using LinqToDB.Data;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Tax;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Discounts;
using Nop.Services.ExportImport;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Orders;
using Nop.Services.Security;
using Nop.Services.Seo;
using Nop.Services.Shipping;
using Nop.Services.Stores;
using Nop.Services.Tax;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators
{
    public partial class ProductMigrator : EntityMigratorBase
    {
        private async Task<ProductAttribute> GetProductAttributeAsync(
            MigrationContext context,
            long optionId,
            string name,
            string? type,
            JsonElement? names)
        {
            var attrsById = await context.GetOrAddAsync(
                "catalog:product-attributes",
                () => Task.FromResult(new Dictionary<int, ProductAttribute>()));

            var sourceKey = SourceKeys.Option(optionId);
            var existingMap = await _services.MapService.GetAsync(context.StoreId, sourceKey);
            if (existingMap?.NopEntityId > 0)
            {
                if (attrsById.TryGetValue(existingMap.NopEntityId, out var existing))
                    return existing;

                var attr = await _productAttributeService.GetProductAttributeByIdAsync(existingMap.NopEntityId);
                if (attr != null)
                {
                    attrsById[attr.Id] = attr;
                    return attr;
                }
            }

            var attrsByName = await context.GetOrAddAsync(
                "catalog:product-attribute-names",
                () => Task.FromResult(new Dictionary<string, ProductAttribute>(StringComparer.OrdinalIgnoreCase)));

            var created = false;
            if (!attrsByName.TryGetValue(name, out var textAttr))
            {
                var attributes = await _productAttributeService.GetAllProductAttributesAsync(name, 0, int.MaxValue);
                textAttr = attributes.FirstOrDefault(x => x.Name == name);
                if (textAttr == null)
                {
                    textAttr = new ProductAttribute { Name = name, Description = string.Empty };
                    await _productAttributeService.InsertProductAttributeAsync(textAttr);
                    created = true;

                    if (context.Settings.TranslateAttributes)
                    {
                        await SaveLocalizedAsync(context, textAttr, x => x.Name, names, null,
                            text => CommonHelper.EnsureMaximumLength(HtmlHelper.SingleLine(text), 400));
                    }
                }

                attrsByName[name] = textAttr;
            }

            attrsById[textAttr.Id] = textAttr;

            await _services.MapService.SaveAsync(
                context.StoreId,
                OpenCartEntityType.Option,
                sourceKey,
                nameof(ProductAttribute),
                textAttr.Id,
                context.Run.Id,
                created,
                extraJson: new JsonObject { [Elements.Type] = type }.ToJsonString());

            return textAttr;
        }
    }
}
