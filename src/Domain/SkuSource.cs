/*
 * Which old product field becomes the SKU; SkuThenModel is the zero default.
 */
namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;

public enum SkuSource
{
    SkuThenModel = 0,
    Model = 10,
    Sku = 20
}
