using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;

public static class PhpSerialized
{
    private const int MaxDepth = 64;

    private static JsonNode? Parse(byte[] bytes, ref int offset, int depth = 0)
    {
        if (offset >= bytes.Length)
            throw new FormatException("Unexpected end of PHP serialized data.");

        if (depth > MaxDepth)
            throw new FormatException($"PHP serialized data nesting exceeds supported depth of {MaxDepth}.");

        var type = (char)bytes[offset];
        switch (type)
        {
            case 'N': // N;
                ExpectLiteral(bytes, ref offset, "N;");
                return null;

            case 'b': // b:1;
                offset += 2;
                return JsonValue.Create(ReadToTerminator(bytes, ref offset, ';') == "1")!;

            case 'i': // i:123;
                offset += 2;
                var intValue = ReadToTerminator(bytes, ref offset, ';');
                return long.TryParse(intValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? JsonValue.Create(n) : JsonValue.Create(intValue);

            case 'd': // d:12.5;
                offset += 2;
                var doubleValue = ReadToTerminator(bytes, ref offset, ';');
                return decimal.TryParse(doubleValue, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? JsonValue.Create(d) : JsonValue.Create(doubleValue);

            case 's': // s:4:"pass";
                offset += 2;
                var length = ReadLength(bytes, ref offset);
                ExpectLiteral(bytes, ref offset, "\"");
                if (offset + length > bytes.Length)
                    throw new FormatException("PHP serialized string length exceeds data length.");

                var s = Encoding.UTF8.GetString(bytes, offset, length);
                offset += length;
                ExpectLiteral(bytes, ref offset, "\";");
                return JsonValue.Create(s);

            case 'a': // a:2:{...}
                offset += 2;
                var pairCount = ReadLength(bytes, ref offset);
                ExpectLiteral(bytes, ref offset, "{");
                var items = ParsePairs(bytes, ref offset, pairCount, depth);
                ExpectLiteral(bytes, ref offset, "}");

                return BuildArrayOrObject(items);

            case 'O': // O:4:"Name":2:{...}
                offset += 2;
                var classNameLen = ReadLength(bytes, ref offset);
                if (offset + classNameLen + 3 > bytes.Length)
                    throw new FormatException("PHP serialized object class name exceeds data length.");

                offset += classNameLen + 3; // skip "Name":
                var objectPairs = ReadLength(bytes, ref offset);
                ExpectLiteral(bytes, ref offset, "{");
                var objectItems = ParsePairs(bytes, ref offset, objectPairs, depth);
                ExpectLiteral(bytes, ref offset, "}");

                var obj = new JsonObject();
                foreach (var (key, val) in objectItems)
                    obj[key.TrimStart('\0', '*')] = val;

                return obj;

            default:
                throw new FormatException($"Unsupported PHP serialized token '{type}' at offset {offset}.");
        }
    }

    private static List<(string Key, JsonNode? Value)> ParsePairs(byte[] bytes, ref int offset, int count, int depth)
    {
        var items = new List<(string Key, JsonNode? Value)>(Math.Clamp(count, 0, 1024));
        for (var i = 0; i < count; i++)
        {
            var key = Parse(bytes, ref offset, depth + 1);
            var value = Parse(bytes, ref offset, depth + 1);
            items.Add((key?.ToString() ?? string.Empty, value));
        }

        return items;
    }

    private static JsonNode? BuildArrayOrObject(List<(string Key, JsonNode? Value)> items)
    {
        var isSequentialList = items.Select((kv, i) => kv.Key == i.ToString(CultureInfo.InvariantCulture)).All(match => match);
        if (isSequentialList)
        {
            var array = new JsonArray();
            foreach (var (_, value) in items)
                array.Add(value);

            return array;
        }

        var obj = new JsonObject();
        foreach (var (key, value) in items)
            obj[key] = value;

        return obj;
    }

    private static string ReadToTerminator(byte[] bytes, ref int offset, char terminator)
    {
        var start = offset;
        while (offset < bytes.Length && bytes[offset] != (byte)terminator)
            offset++;

        if (offset >= bytes.Length)
            throw new FormatException($"PHP serialized value was not terminated by '{terminator}'.");

        var value = Encoding.ASCII.GetString(bytes, start, offset - start);
        offset++;
        return value;
    }

    private static int ReadLength(byte[] bytes, ref int offset)
    {
        var raw = ReadToTerminator(bytes, ref offset, ':');
        var length = int.Parse(raw, CultureInfo.InvariantCulture);
        if (length < 0)
            throw new FormatException($"Invalid PHP serialized length '{length}'.");

        return length;
    }

    private static void ExpectLiteral(byte[] bytes, ref int offset, string literal)
    {
        foreach (var c in literal)
        {
            if (offset >= bytes.Length || bytes[offset] != (byte)c)
                throw new FormatException($"Expected '{literal}' at offset {offset}.");

            offset++;
        }
    }

    public static bool IsSerialized(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return false;

        var trimmed = text.Trim();
        return trimmed == "N;"
               || (trimmed.Length >= 4
                   && trimmed[1] == ':'
                   && trimmed[0] is 'O' or 'a' or 'b' or 'd' or 'i' or 's'
                   && trimmed[^1] is ';' or '}');
    }

    public static JsonNode? Parse(string? text)
    {
        if (!IsSerialized(text))
            return null;

        try
        {
            var bytes = Encoding.UTF8.GetBytes(text!.Trim());
            var offset = 0;
            return Parse(bytes, ref offset);
        }
        catch (Exception ex) when (ex is FormatException or OverflowException or ArgumentException)
        {
            return null;
        }
    }

    public static JsonNode? ToNode(JsonElement? value)
    {
        if (value is null || value.Value.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null)
            return null;

        if (value.Value.ValueKind != JsonValueKind.String)
            return JsonNode.Parse(value.Value.GetRawText());

        var text = value.Value.GetString();
        if (IsSerialized(text))
            return Parse(text);

        var trimmed = text?.Trim() ?? string.Empty;
        if (trimmed.StartsWith('[') || trimmed.StartsWith('{'))
        {
            try
            {
                return JsonNode.Parse(trimmed);
            }
            catch (JsonException)
            {
                return JsonValue.Create(text);
            }
        }

        return string.IsNullOrEmpty(text) ? null! : JsonValue.Create(text);
    }

    public static JsonNode? ParseSetting(string? value, bool serialized)
    {
        if (string.IsNullOrEmpty(value))
            return null;

        if (!serialized)
            return JsonValue.Create(value);

        var trimmed = value.Trim();
        if (IsSerialized(trimmed))
            return Parse(trimmed) ?? JsonValue.Create(value);

        try
        {
            return JsonNode.Parse(trimmed);
        }
        catch (JsonException)
        {
            return JsonValue.Create(value);
        }
    }

    public static IList<long> ParseIds(string? value)
    {
        var ids = new List<long>();
        if (string.IsNullOrWhiteSpace(value))
            return ids;

        var trimmed = value.Trim();
        JsonNode? node;
        if (IsSerialized(trimmed))
            node = Parse(trimmed);
        else
        {
            try
            {
                node = JsonNode.Parse(trimmed);
            }
            catch (JsonException)
            {
                node = JsonValue.Create(trimmed);
            }
        }

        switch (node)
        {
            case JsonArray array:
                foreach (var item in array)
                    AddId(item, ids);

                break;

            case JsonObject obj:
                foreach (var (key, objectValue) in obj)
                {
                    if (objectValue is JsonObject or JsonArray || objectValue is null)
                        AddId(JsonValue.Create(key), ids);
                    else
                        AddId(objectValue, ids);
                }
                break;

            default:
                AddId(node, ids);
                break;
        }

        return ids;
    }

    private static void AddId(JsonNode? item, List<long> ids)
    {
        var text = item is JsonValue value && value.TryGetValue<string>(out var s)
            ? s
            : item?.ToJsonString();

        if (long.TryParse(text?.Trim('"'), NumberStyles.Integer, CultureInfo.InvariantCulture, out var id) && id > 0 && !ids.Contains(id))
            ids.Add(id);
    }
}
