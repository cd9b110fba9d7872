/*
 * Whether variants become separate products or are skipped; SeparateProducts is the zero default.
 */
namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;

public enum VariantMode
{
    SeparateProducts = 0,
    SkipVariants = 10
}
