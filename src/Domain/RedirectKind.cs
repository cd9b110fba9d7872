/*
 * Kind of redirect created for an old address; numbering starts at one and skips eight.
 */
namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;

public enum RedirectKind
{
    Product = 1,
    Category = 2,
    Manufacturer = 3,
    Information = 4,
    SeoUrl = 5,
    QueryString = 6,
    Fixed = 7,
    Manual = 9
}
