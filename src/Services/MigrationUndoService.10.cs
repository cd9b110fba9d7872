using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using Nop.Core.Domain.Catalog;
using Nop.Data;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;

public partial class MigrationUndoService
{
    private async Task<UndoAction> UndoSpecificationAttributeAsync(MigrationMap map)
    {
        var attribute = map.CreatedByPlugin && string.Equals(map.NopEntityName, nameof(SpecificationAttribute), StringComparison.Ordinal)
            ? await _specificationAttributeService.GetSpecificationAttributeByIdAsync(map.NopEntityId)
            : null;
        if (attribute is null)
            return UndoAction.Unlinked;

        var attributeId = attribute.Id;
        var products = _dataProvider.GetTable<Product>();
        var options = _dataProvider.GetTable<SpecificationAttributeOption>();
        var hasUsage = await _dataProvider.GetTable<ProductSpecificationAttribute>()
            .AnyAsync(psa => options.Any(o => o.Id == psa.SpecificationAttributeOptionId && o.SpecificationAttributeId == attributeId)
                             && products.Any(p => p.Id == psa.ProductId && !p.Deleted));

        if (hasUsage)
            return UndoAction.Unlinked;

        await _specificationAttributeService.DeleteSpecificationAttributeAsync(attribute);
        return UndoAction.Deleted;
    }

    private async Task<UndoAction> UndoSpecificationAttributeGroupAsync(MigrationMap map)
    {
        var group = map.CreatedByPlugin
            ? await _specificationAttributeService.GetSpecificationAttributeGroupByIdAsync(map.NopEntityId)
            : null;
        if (group is null)
            return UndoAction.Unlinked;

        var groupId = group.Id;
        var hasUsage = await _dataProvider.GetTable<SpecificationAttribute>()
            .AnyAsync(sa => sa.SpecificationAttributeGroupId == groupId);

        if (hasUsage)
            return UndoAction.Unlinked;

        await _specificationAttributeService.DeleteSpecificationAttributeGroupAsync(group);
        return UndoAction.Deleted;
    }

    private async Task<UndoAction> UndoSpecificationAttributeOptionAsync(MigrationMap map)
    {
        var option = map.CreatedByPlugin && string.Equals(map.NopEntityName, nameof(SpecificationAttributeOption), StringComparison.Ordinal)
            ? await _specificationAttributeService.GetSpecificationAttributeOptionByIdAsync(map.NopEntityId)
            : null;
        if (option is null)
            return UndoAction.Unlinked;

        var optionId = option.Id;
        var products = _dataProvider.GetTable<Product>();
        var hasUsage = await _dataProvider.GetTable<ProductSpecificationAttribute>()
            .AnyAsync(psa => psa.SpecificationAttributeOptionId == optionId
                             && products.Any(p => p.Id == psa.ProductId && !p.Deleted));

        if (hasUsage)
            return UndoAction.Unlinked;

        await _specificationAttributeService.DeleteSpecificationAttributeOptionAsync(option);
        return UndoAction.Deleted;
    }
}
