/*
 * Sets product publish state: keep the old flag, or force all products unpublished or all
 * published.
 */
namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;

public enum ProductPublishMode
{
    AsInOpenCart = 0,
    AllUnpublished = 10,
    AllPublished = 20
}
