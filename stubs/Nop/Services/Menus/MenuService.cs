// Stand-in for nopCommerce's Nop.Services.Menus.IMenuService: menus and menu items over their tables.
using Nop.Core.Domain.Menus;
using Nop.Data;

namespace Nop.Services.Menus;

public interface IMenuService
{
    Task<Menu> GetMenuByIdAsync(int menuId);

    Task<IList<Menu>> GetAllMenusAsync(MenuType? menuType = null, int storeId = 0, bool showHidden = false);

    Task UpdateMenuAsync(Menu menu);

    Task<IList<MenuItem>> GetAllMenuItemsAsync(int menuId = 0, int storeId = 0, bool showHidden = false);

    Task InsertMenuItemAsync(MenuItem menuItem);

    Task DeleteMenuItemAsync(MenuItem menuItem);
}

public class MenuService : IMenuService
{
    protected readonly IRepository<Menu> _menuRepository;
    protected readonly IRepository<MenuItem> _menuItemRepository;

    public MenuService(IRepository<Menu> menuRepository, IRepository<MenuItem> menuItemRepository)
    {
        _menuRepository = menuRepository;
        _menuItemRepository = menuItemRepository;
    }

    public virtual async Task<Menu> GetMenuByIdAsync(int menuId) => await _menuRepository.GetByIdAsync(menuId);

    /// <summary>
    /// storeId is ignored, so no store-mapping filter is applied here, unlike nopCommerce, which
    /// narrows the result when it is above zero.
    /// </summary>
    public virtual async Task<IList<Menu>> GetAllMenusAsync(MenuType? menuType = null, int storeId = 0, bool showHidden = false)
    {
        var query = _menuRepository.Table.Where(m => !m.Deleted);
        if (menuType.HasValue)
            query = query.Where(m => m.MenuTypeId == (int)menuType.Value);
        if (!showHidden)
            query = query.Where(m => m.Published);

        return await query.OrderBy(m => m.DisplayOrder).ThenBy(m => m.Id).ToListAsync();
    }

    public virtual async Task UpdateMenuAsync(Menu menu) => await _menuRepository.UpdateAsync(menu);

    /// <summary>
    /// storeId is ignored here as well, so items are not filtered by store mapping.
    /// </summary>
    public virtual async Task<IList<MenuItem>> GetAllMenuItemsAsync(int menuId = 0, int storeId = 0, bool showHidden = false)
    {
        var query = _menuItemRepository.Table;
        if (menuId > 0)
            query = query.Where(i => i.MenuId == menuId);
        if (!showHidden)
            query = query.Where(i => i.Published);

        return await query.OrderBy(i => i.DisplayOrder).ThenBy(i => i.Id).ToListAsync();
    }

    public virtual async Task InsertMenuItemAsync(MenuItem menuItem) => await _menuItemRepository.InsertAsync(menuItem);

    public virtual async Task DeleteMenuItemAsync(MenuItem menuItem) => await _menuItemRepository.DeleteAsync(menuItem);
}
