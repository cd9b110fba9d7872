using System;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Media;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Media;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;

public partial class MigrationUndoService
{
    /// <summary>
    /// Deletes (or just unlinks) the nopCommerce side of a migrated mapping.
    /// </summary>
    public async Task<UndoAction> UndoImageAsync(int storeId, int undoRunId, MigrationMap map, bool hardDelete)
    {
        if (!map.CreatedByPlugin || !string.Equals(map.NopEntityName, nameof(Picture), StringComparison.Ordinal))
            return UndoAction.Unlinked;

        var picture = await _pictureService.GetPictureByIdAsync(map.NopEntityId);
        if (picture == null) return UndoAction.Unlinked;
        var pictureId = picture.Id;

        switch (map.EntityType)
        {
            case OpenCartEntityType.ProductImage:
                if (!hardDelete && await IsUndoneAsync(storeId, undoRunId, _productTypes, map.ParentNopEntityId)) return UndoAction.Unlinked;
                break;
            case OpenCartEntityType.CategoryImage:
                {
                    var categoryId = map.ParentNopEntityId > 0 ? map.ParentNopEntityId : await _mapService.GetNopIdAsync(storeId, OpenCart.SourceKeys.Category(map.SourceId));
                    if (await IsUndoneAsync(storeId, undoRunId, new[] { OpenCartEntityType.Category }, categoryId))
                    {
                        if (hardDelete) break;
                        return UndoAction.Unlinked;
                    }
                    if (categoryId > 0)
                    {
                        var cat = await _categoryService.GetCategoryByIdAsync(categoryId);
                        if (cat != null && cat.PictureId == pictureId)
                        {
                            cat.PictureId = 0;
                            await _categoryService.UpdateCategoryAsync(cat);
                        }
                    }
                    break;
                }
            case OpenCartEntityType.ManufacturerImage:
                {
                    var manufacturerId = map.ParentNopEntityId > 0 ? map.ParentNopEntityId : await _mapService.GetNopIdAsync(storeId, OpenCart.SourceKeys.Manufacturer(map.SourceId));
                    if (await IsUndoneAsync(storeId, undoRunId, new[] { OpenCartEntityType.Manufacturer }, manufacturerId))
                    {
                        if (hardDelete) break;
                        return UndoAction.Unlinked;
                    }
                    if (manufacturerId > 0)
                    {
                        var man = await _manufacturerService.GetManufacturerByIdAsync(manufacturerId);
                        if (man != null && man.PictureId == pictureId)
                        {
                            man.PictureId = 0;
                            await _manufacturerService.UpdateManufacturerAsync(man);
                        }
                    }
                    break;
                }
            case OpenCartEntityType.OptionValueImage:
                {
                    var optionProductIds = await (from pav in _dataProvider.GetTable<ProductAttributeValue>()
                                                  join pam in _dataProvider.GetTable<ProductAttributeMapping>()
                                                      on pav.ProductAttributeMappingId equals pam.Id
                                                  where pav.ImageSquaresPictureId == pictureId
                                                  select pam.ProductId).Distinct().ToListAsync();
                    foreach (var optionProductId in optionProductIds)
                        if (!await IsUndoneAsync(storeId, undoRunId, _productTypes, optionProductId))
                            return UndoAction.Unlinked;
                    break;
                }
        }

        await _pictureService.DeletePictureAsync(picture);
        return UndoAction.Deleted;
    }
}
