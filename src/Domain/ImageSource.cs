/*
 * Picks where images are read from; StoreUrl, valued zero, is the default.
 */
namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;

public enum ImageSource
{
    StoreUrl = 0,
    LocalFolder = 10,
    Bridge = 20
}
