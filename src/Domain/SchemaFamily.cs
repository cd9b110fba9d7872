/*
 * Generation of the old shop's schema to read; Auto, at zero, is the default.
 */
namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;

public enum SchemaFamily
{
    Auto = 0,
    V15 = 15,
    V20 = 20,
    V30 = 30,
    V40 = 40,
    V41 = 41
}
