/*
 * Records how an old web address was matched: by row, query string or keyword.
 */
namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;

public enum RedirectMatchSource
{
    Row = 0,
    QueryString = 1,
    Keyword = 2
}
