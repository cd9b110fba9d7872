using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart
{
    /// <summary>
    /// Table → column → data-type lookup. Returns <c>false</c> if the table or
    /// column is absent.
    /// </summary>
    internal static class SchemaExtensions
    {
        public static bool TryGetType(
            this IDictionary<string, IDictionary<string, string>> columns,
            string table,
            string column,
            out string dataType)
        {
            dataType = null;
            return columns.TryGetValue(table, out var cols) && cols.TryGetValue(column, out dataType);
        }
    }
}
