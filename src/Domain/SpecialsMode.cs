/*
 * How old special prices are mapped: Auto, tier prices only, or price only.
 */
namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;

public enum SpecialsMode
{
    Auto = 0,
    TierPricesOnly = 10,
    PriceOnly = 20
}
