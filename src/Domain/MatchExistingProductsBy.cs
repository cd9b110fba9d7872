/*
 * Chooses whether products already in the new shop are matched by SKU, by slug, or not at all.
 */
namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;

public enum MatchExistingProductsBy
{
    None = 0,
    Sku = 10,
    Slug = 20
}
