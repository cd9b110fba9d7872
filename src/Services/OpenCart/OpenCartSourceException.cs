using System;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;

/// <summary>
/// Source access failure wrapper: carries the statement (also stored under an exception data
/// key), a transient-failure flag driving retries, and the driver error number.
/// </summary>
public class OpenCartSourceException : Exception
{
    public OpenCartSourceException(string message, Exception innerException = null, string sql = null, bool isTransient = false, int errorNumber = 0)
        : base(message, innerException)
    {
        Sql = sql;
        IsTransient = isTransient;
        ErrorNumber = errorNumber;
        if (!string.IsNullOrEmpty(sql))
        {
            Data["kit_last_sql"] = sql;
        }
    }

    public string Sql { get; }

    public bool IsTransient { get; }

    public int ErrorNumber { get; }
}
