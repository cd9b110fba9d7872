using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using LinqToDB;
using Nop.Core.Domain.Catalog;
using Nop.Data;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;

public partial class MigrationUndoService
{
    public async Task<UndoAction> UndoCategoryAsync(MigrationMap map, bool hardDelete)
    {
        var category = map.CreatedByPlugin
            ? await _categoryService.GetCategoryByIdAsync(map.NopEntityId)
            : null;

        // Если хотя бы один магазин ещё использует категорию —
        // отвязываем только conditional mapping, не трогая саму категорию.
        if (category is null || await IsUsedByOtherStoreAsync(map))
            return UndoAction.Unlinked;

        if (!category.Deleted)
            await _categoryService.DeleteCategoryAsync(category);

        await DeleteTracesAsync(nameof(Category), category.Id, hardDelete);

        // Удаляем навигацию категории
        var catInfo = new { categoryId = category.Id, categoryType = 1 };
        var navItems = await _dataProvider.GetTable<Nop.Core.Domain.Menus.MenuItem>()
            .Where(m => m.MenuItemTypeId == catInfo.categoryType && m.EntityId == catInfo.categoryId)
            .OrderBy(m => m.Id)
            .ToListAsync();

        foreach (var item in navItems)
        {
            var has = await _dataProvider.GetTable<Nop.Core.Domain.Menus.MenuItem>()
                .AnyAsync(x => x.Id == item.Id);

            if (has)
            {
                await _menuService.DeleteMenuItemAsync(item);
            }
        }

        if (hardDelete)
            await _categoryRepository.DeleteAsync(c => c.Id == category.Id);

        return UndoAction.Deleted;
    }

    public async Task<UndoAction> UndoCountryAsync(MigrationMap map)
    {
        var country = map.CreatedByPlugin
            ? await _countryService.GetCountryByIdAsync(map.NopEntityId)
            : null;

        if (country is null)
            return UndoAction.Unlinked;

        var countryId = country.Id;
        var states = _dataProvider.GetTable<Nop.Core.Domain.Directory.StateProvince>()
            .Where(s => s.CountryId == countryId);

        var hasRefs = await _addressRepository.Table.AnyAsync(a =>
            a.CountryId == countryId ||
            states.Any(s => s.Id == a.StateProvinceId));

        if (hasRefs)
            return UndoAction.Unlinked;

        var hasCustomers = await _customerRepository.Table.AnyAsync(c =>
            c.CountryId == countryId &&
            !c.Deleted);

        if (hasCustomers)
            return UndoAction.Unlinked;

        await _countryService.DeleteCountryAsync(country);

        return UndoAction.Deleted;
    }
}
