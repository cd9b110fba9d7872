/*
 * Reads values out of JSON loosely and writes source rows back into JSON. Parse yields a detached
 * element and TryGet walks a path through it. Get and every typed reader built on it return null
 * or an empty sequence for a missing step, a wrong kind or JSON null. The numeric and boolean
 * readers share Dec's conversions. The date helpers move shop-local times to and from UTC, and
 * Put, ToNode and ToCompactJson build JSON objects from row columns and serialize them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;

/// <summary>
/// Tolerant reads of staged/source JSON. A path is a '/'-separated list of property names
/// (or array indexes), e.g. "keywords/1"; a null or empty path is the element itself.
/// Property names match exactly first, then ignoring case. Missing values read as null.
/// </summary>
public static class OpenCartJson
{
    /// <summary>
    /// Relaxed escaping leaves non-ASCII letters and characters such as &lt; and &amp; as they are,
    /// rather than writing them as Unicode escape sequences, which keeps stored JSON readable.
    /// </summary>
    private static readonly JsonSerializerOptions _compact = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public static JsonElement Parse(string text)
    {
        // Blank text gives the default element, whose kind is Undefined, and TryGet reports that
        // as absent.
        if (string.IsNullOrWhiteSpace(text))
            return default;

        using var document = JsonDocument.Parse(text);
        // The clone owns its data, so it stays usable after the document is disposed when this
        // method returns.
        return document.RootElement.Clone();
    }

    public static bool TryGet(JsonElement element, string path, out JsonElement value)
    {
        value = element;
        // An empty path only asks whether the element exists at all.
        if (string.IsNullOrEmpty(path))
            return element.ValueKind != JsonValueKind.Undefined;

        foreach (var part in path.Split('/'))
        {
            // Arrays take the part as a zero-based index that must be in range, so "keywords/1"
            // yields the second keyword; any other kind, such as a string reached mid-path, ends
            // the walk with false.
            if (value.ValueKind == JsonValueKind.Object)
            {
                // An exact name match wins; only when there is none is the first property equal to
                // the part ignoring case taken.
                if (value.TryGetProperty(part, out var child))
                {
                    value = child;
                    continue;
                }

                var match = value.EnumerateObject().FirstOrDefault(p => string.Equals(p.Name, part, StringComparison.OrdinalIgnoreCase));
                // When nothing matches, FirstOrDefault gives a default property whose value kind
                // is Undefined.
                if (match.Value.ValueKind == JsonValueKind.Undefined)
                    return false;
                value = match.Value;
            }
            else if (value.ValueKind == JsonValueKind.Array && int.TryParse(part, out var index) && index >= 0 && index < value.GetArrayLength())
                value = value[index];
            else
                return false;
        }

        return true;
    }

    public static JsonElement? Get(this JsonElement element, string path = null)
    {
        // A JSON null is treated the same as a missing value.
        return TryGet(element, path, out var value) && value.ValueKind != JsonValueKind.Null ? value : null;
    }

    public static string Str(this JsonElement element, string path = null)
    {
        if (Get(element, path) is not { } value)
            return null;

        // Non-string values come back as their JSON text, so the number 12.50 reads as "12.50" and
        // an object as its serialized form.
        return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
    }

    public static decimal? Dec(this JsonElement element, string path = null)
    {
        if (Get(element, path) is not { } value)
            return null;

        // Strings are trimmed and parsed with the invariant culture, so " 1e2 " gives 100 while
        // "1,5" gives null; numbers that do not fit a decimal go through double.
        return value.ValueKind switch
        {
            JsonValueKind.Number => value.TryGetDecimal(out var number) ? number : (decimal)value.GetDouble(),
            JsonValueKind.True => 1m,
            JsonValueKind.False => 0m,
            JsonValueKind.String => decimal.TryParse(value.GetString()?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed) ? parsed : null,
            _ => null
        };
    }

    public static int? Int(this JsonElement element, string path = null)
    {
        // Clamping first keeps the cast in range; Math.Round rounds halves to even, so 2.5 gives 2
        // and 3.5 gives 4.
        return Dec(element, path) is { } value ? (int)Math.Round(Math.Clamp(value, int.MinValue, int.MaxValue)) : null;
    }

    public static long? Long(this JsonElement element, string path = null)
    {
        // Uses the same clamp and rounding as Int, over the long range.
        return Dec(element, path) is { } value ? (long)Math.Round(Math.Clamp(value, long.MinValue, long.MaxValue)) : null;
    }

    public static bool? BoolN(this JsonElement element, string path = null)
    {
        if (Get(element, path) is not { } value)
            return null;

        // bool.TryParse accepts "true" or "False" in any letter case.
        if (value.ValueKind == JsonValueKind.String && bool.TryParse(value.GetString(), out var parsed))
            return parsed;

        // Otherwise any non-zero number is true: "1" and 2 give true, "0" gives false, and "yes"
        // gives null.
        return Dec(value) is { } number ? number != 0m : null;
    }

    public static bool Bool(this JsonElement element, string path, bool defaultValue = false)
    {
        return BoolN(element, path) ?? defaultValue;
    }

    public static IEnumerable<JsonElement> Arr(this JsonElement element, string path = null)
    {
        // The elements are copied into a list so callers can enumerate them more than once.
        return Get(element, path) is { ValueKind: JsonValueKind.Array } value ? value.EnumerateArray().ToList() : [];
    }

    /// <summary>Ids from an array of numbers/strings or from a comma-separated string.</summary>
    public static IList<long> Ids(this JsonElement element, string path = null)
    {
        // A string such as "3, 5,,x" splits into "3", "5" and "x"; empty parts are dropped and
        // parts that do not parse become null.
        var items = Get(element, path) is { ValueKind: JsonValueKind.String } text
            ? text.GetString().Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(part => decimal.TryParse(part, NumberStyles.Float, CultureInfo.InvariantCulture, out var id) ? id : (decimal?)null)
            : Arr(element, path).Select(item => Dec(item));

        // Nulls are removed and the cast truncates fractions, so 2.7 becomes 2.
        return items.Where(id => id != null).Select(id => (long)id.Value).ToList();
    }

    public static IEnumerable<(string Name, JsonElement Value)> Props(this JsonElement element, string path = null)
    {
        // Properties come back in document order, and duplicate names are kept.
        return Get(element, path) is { ValueKind: JsonValueKind.Object } value
            ? value.EnumerateObject().Select(property => (property.Name, property.Value)).ToList()
            : [];
    }

    /// <summary>A date as the shop wrote it (its local time), unconverted.</summary>
    public static DateTime? LocalDate(this JsonElement element, string path)
    {
        return OpenCartRow.ParseDate(Str(element, path));
    }

    /// <summary>A date the shop wrote in its time zone, as UTC.</summary>
    public static DateTime? OcDate(this JsonElement element, string path, TimeZoneInfo timeZone)
    {
        return ToUtc(LocalDate(element, path), timeZone);
    }

    public static DateTime? ToUtc(DateTime? local, TimeZoneInfo timeZone)
    {
        if (local == null)
            return null;

        // Marking the value Unspecified makes ConvertTimeToUtc read it as a time in the given zone
        // rather than by its own Kind; a null zone means UTC.
        var value = DateTime.SpecifyKind(local.Value, DateTimeKind.Unspecified);
        try
        {
            return TimeZoneInfo.ConvertTimeToUtc(value, timeZone ?? TimeZoneInfo.Utc);
        }
        catch (ArgumentException)
        {
            // A time the zone cannot convert, such as one skipped when clocks move forward, is
            // shifted by the zone's base offset alone; at +02:00, 02:30 becomes 00:30 UTC.
            return DateTime.SpecifyKind(value - (timeZone ?? TimeZoneInfo.Utc).BaseUtcOffset, DateTimeKind.Utc);
        }
    }

    public static DateTime? FromUtc(DateTime? utc, TimeZoneInfo timeZone)
    {
        // The local result is marked Unspecified, the same kind ToUtc sets before converting.
        return utc == null
            ? null
            : DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc.Value, DateTimeKind.Utc), timeZone ?? TimeZoneInfo.Utc), DateTimeKind.Unspecified);
    }

    public static JsonNode ToNode(object value)
    {
        // DBNull from a database row maps to a missing node, just as null does; other values are
        // serialized by their runtime type.
        return value is null or DBNull ? null : JsonSerializer.SerializeToNode(value, value.GetType());
    }

    /// <summary>Copies the given row columns into the object; columns the row lacks are left out.</summary>
    public static JsonObject Put(this JsonObject target, OpenCartRow row, params (string jsonKey, string column)[] columns)
    {
        foreach (var (jsonKey, column) in columns)
        {
            // A column the row lacks leaves the key absent, while a column holding null writes an
            // explicit JSON null.
            if (!row.Has(column))
                continue;

            // Strings, dates and byte arrays are stored as the row's Str text for that column.
            target[jsonKey] = row.Raw(column) switch
            {
                null => null,
                string or DateTime or byte[] => JsonValue.Create(row.Str(column)),
                var value => ToNode(value)
            };
        }

        // Returns the same object so calls can be chained.
        return target;
    }

    public static string ToCompactJson(this JsonNode node)
    {
        // A null node gives null rather than the text "null".
        return node?.ToJsonString(_compact);
    }
}
