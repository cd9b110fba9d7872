using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;

/// <summary>
/// One result row: a case-insensitive column dictionary. Typed accessors read tolerantly -
/// numbers may arrive as any numeric type, as bytes or as a numeric string, and dates/strings
/// are parsed defensively.
/// </summary>
public class OpenCartRow : Dictionary<string, object>
{
    public OpenCartRow() : base(StringComparer.OrdinalIgnoreCase)
    {
    }

    /// <summary>
    /// Name of the first column; scalar reads take their value from this column.
    /// </summary>
    public string FirstColumn { get; set; }

    /// <summary>Raw cell value or null (missing key, DBNull and null all map to null).</summary>
    protected object Value(string column)
    {
        return TryGetValue(column, out var value) && value != null && value is not DBNull ? value : null;
    }

    protected static decimal? ToDecimal(object value)
    {
        switch (value)
        {
            case null: return null;
            case decimal d: return d;
            case int i: return i;
            case long l: return l;
            case uint u: return u;
            case ulong ul: return ul;
            case short s: return s;
            case ushort us: return us;
            case byte b: return b;
            case sbyte sb: return sb;
            case bool bo: return bo ? 1m : 0m;
            case double dbl: return double.IsFinite(dbl) ? (decimal)dbl : null;
            case float f: return float.IsFinite(f) ? (decimal)f : null;
            case byte[] bytes: return ToDecimal(System.Text.Encoding.UTF8.GetString(bytes));
            case string s: return decimal.TryParse(s.Trim(), NumberStyles.Float | NumberStyles.AllowThousands | NumberStyles.AllowTrailingSign, CultureInfo.InvariantCulture, out var parsed) ? parsed : null;
            default: return ToDecimal(Convert.ToString(value, CultureInfo.InvariantCulture));
        }
    }

    /// <summary>True when the column exists on the source.</summary>
    public bool Has(string column) => ContainsKey(column);

    public object Raw(string column) => Value(column);

    public string Str(string column) => Value(column) is { } value ? value switch
    {
        string s => s,
        byte[] bytes => System.Text.Encoding.UTF8.GetString(bytes),
        DateTime dt => dt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
        bool b => b ? "1" : "0",
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString()
    } : null;

    public decimal? DecN(string column) => ToDecimal(Value(column));

    public decimal Dec(string column, decimal defaultValue = 0m) => DecN(column) ?? defaultValue;

    public int? IntN(string column)
    {
        var value = DecN(column);
        return value == null ? null : value.Value > int.MaxValue ? int.MaxValue : value.Value < int.MinValue ? int.MinValue : (int)Math.Round(value.Value);
    }

    public int Int(string column, int defaultValue = 0) => IntN(column) ?? defaultValue;

    public long Long(string column, long defaultValue = 0L) => DecN(column) is { } v ? (long)Math.Round(v) : defaultValue;

    /// <summary>
    /// Bool reads accept a bool as-is, a "true"/"false" string, or any numeric value (non-zero is true).
    /// </summary>
    public bool Bool(string column, bool defaultValue = false)
    {
        var value = Value(column);
        if (value == null) return defaultValue;
        if (value is bool bo) return bo;
        if (value is string text && bool.TryParse(text, out var parsed)) return parsed;
        var numeric = ToDecimal(value);
        return numeric == null ? defaultValue : numeric.Value != 0m;
    }

    /// <summary>Parse a MySQL date/datetime; zero/invalid dates (and dates before 1753) map to null.</summary>
    public DateTime? Date(string column)
    {
        var value = Value(column);
        DateTime raw;
        switch (value)
        {
            case null: return null;
            case DateTime dt: raw = dt; break;
            case DateTimeOffset dto: return DateTime.SpecifyKind(dto.DateTime, DateTimeKind.Unspecified);
            default: return ParseDate(Str(column));
        }

        return raw == DateTime.MinValue || raw.Year < 1753 ? null : DateTime.SpecifyKind(raw, DateTimeKind.Unspecified);
    }

    public static DateTime? ParseDate(string text)
    {
        if (string.IsNullOrWhiteSpace(text) || text.StartsWith("0000", StringComparison.Ordinal))
        {
            return null;
        }

        string[] formats = ["yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ssZ", "yyyyMMdd"];
        if (DateTime.TryParseExact(text.Trim(), formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var strict) && strict.Year >= 1753)
        {
            return DateTime.SpecifyKind(strict, DateTimeKind.Unspecified);
        }

        if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out strict) && strict.Year >= 1753)
        {
            return DateTime.SpecifyKind(strict, DateTimeKind.Unspecified);
        }

        return null;
    }
}
