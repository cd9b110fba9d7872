/*
 * Names the migration steps, with one migrator per type. Undo and Clear sit apart at 90 and 91,
 * and no member is zero.
 */
namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;

public enum MigrationStepType
{
    Source = 1,
    Localization = 2,
    Categories = 3,
    Manufacturers = 4,
    Options = 5,
    Attributes = 6,
    Products = 7,
    Customers = 8,
    Coupons = 9,
    Vouchers = 10,
    Orders = 11,
    Returns = 12,
    Reviews = 13,
    Information = 14,
    SeoUrls = 15,
    Undo = 90,
    Clear = 91
}
