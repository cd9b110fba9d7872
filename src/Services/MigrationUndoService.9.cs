using System.Linq.Expressions;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Seo;
using Nop.Services.Shipping;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;

/// <summary>
/// Undo logic for migration batches.
/// </summary>
public partial class MigrationUndoService
{
	private async Task<UndoAction> UndoProductAsync(MigrationMap map, bool hardDelete, MigrationContext context)
	{
		var product = map.CreatedByPlugin && string.Equals(map.NopEntityName, OpenCartMigrationDefaults.EntityProduct, StringComparison.Ordinal)
			? await _productService.GetProductByIdAsync((int)map.NopEntityId)
			: null;

		if (product == null)
			return UndoAction.Unlinked;

		if (await IsUsedByOtherStoreAsync(map, _productTypes))
			return UndoAction.Unlinked;

		if (!product.Deleted)
			await _productService.DeleteProductAsync(product);

		var productId = product.Id;

		var anyOrderItem = hardDelete && await _orderItemRepository.Table
			.AnyAsync(oi => oi.ProductId == productId);

		await DeleteTracesAsync(OpenCartMigrationDefaults.EntityProduct, product.Id, hardDelete && !anyOrderItem);

		if (!hardDelete)
			return UndoAction.Deleted;

		if (anyOrderItem)
		{
			await LogAsync(context, MigrationLogLevel.Warning,
				"Product \"" + product.Name + "\" is referenced by orders and was only marked as deleted.",
				null, map);
			return UndoAction.Deleted;
		}

		_ = await _relatedProductRepository.DeleteAsync(rp =>
			rp.ProductId1 == productId || rp.ProductId2 == productId);

		_ = await _productRepository.DeleteAsync(p => p.Id == productId);

		return UndoAction.Deleted;
	}

	private async Task<UndoAction> UndoProductAttributeAsync(MigrationMap map)
	{
		var attribute = map.CreatedByPlugin
			? await _productAttributeService.GetProductAttributeByIdAsync((int)map.NopEntityId)
			: null;

		if (attribute == null)
			return UndoAction.Unlinked;

		var attributeId = attribute.Id;

		var products = _dataProvider.GetTable<Product>();

		var anyProducts = await _dataProvider.GetTable<ProductAttributeMapping>()
			.AnyAsync(p => p.ProductAttributeId == attributeId && products.Any(prp => prp.Id == p.ProductId && !prp.Deleted));

		if (anyProducts)
			return UndoAction.Unlinked;

		await _productAttributeService.DeleteProductAttributeAsync(attribute);

		return UndoAction.Deleted;
	}

	private async Task<UndoAction> UndoShipmentAsync(MigrationMap map, bool hardDelete)
	{
		if (!hardDelete || !map.CreatedByPlugin)
			return UndoAction.Unlinked;

		var shipment = await _shipmentService.GetShipmentByIdAsync((int)map.NopEntityId);
		if (shipment == null)
			return UndoAction.Unlinked;

		_ = await _genericAttributeRepository.DeleteAsync(ga =>
			ga.KeyGroup == nameof(Shipment) && ga.EntityId == shipment.Id);

		await _shipmentService.DeleteShipmentAsync(shipment);

		return UndoAction.Deleted;
	}
}
