using System.Globalization;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs;
using Newtonsoft.Json;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;

public partial class MigrationUndoService
{
    public enum UndoAction
    {
        Deleted,
        Restored,
        Unlinked,
        Kept
    }
    public async Task UnpublishCategoriesMenuAsync(MigrationContext context)
    {
        try
        {
            var source = await _mapService.GetForUndoAsync(0, context.StoreId,
                new[] { OpenCartEntityType.Category }, 0, 1);
            if (!source.Any())
            {
                var key = OpenCartMigrationDefaults.PublishedMenuAttribute;
                foreach (var attribute in await _genericAttributeRepository.Table
                    .Where(a => a.KeyGroup == "Menu" && a.Key == key).ToListAsync())
                {
                    var menu = await _menuService.GetMenuByIdAsync(attribute.EntityId);
                    if (menu != null && !menu.Deleted && menu.Published)
                    {
                        menu.Published = false;
                        if (int.TryParse(attribute.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var order))
                            menu.DisplayOrder = order;
                        await _menuService.UpdateMenuAsync(menu);
                        await LogAsync(context, MigrationLogLevel.Info,
                            $"Restored nopCommerce public menu visibility for {menu.Name}.");
                    }
                    await _genericAttributeRepository.DeleteAsync(attribute);
                }
                return;
            }
        }
        catch (OperationCanceledException) when (context.CancellationToken.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception ex)
        {
            await LogAsync(context, MigrationLogLevel.Error,
                $"Failed to restore nopCommerce public menu visibility: {ex.Message}", ex.ToString());
        }
    }
}
