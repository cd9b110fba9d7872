using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Logger;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;

/// <summary>
/// The HTTP side of the toolkit - it POSTs to the bridge file that is dropped on
/// the OpenCart server, which is the only way into a database that is reachable from
/// the store but not from here.
/// </summary>
public class BridgeSource : OpenCartSourceBase
{
    protected readonly HttpClient _httpClient;
    protected Uri _bridgeUri = null!;

    public BridgeSource(HttpClient httpClient, ZENDATRALogger zendatraLogger)
    {
        //an analysis or an import of a large catalogue can legitimately run for many
        //minutes, and the call already carries its own time limit, so the client's
        //default - which would cut it down well inside an hour - is switched off rather
        //than fought with
        httpClient.Timeout = Timeout.InfiniteTimeSpan;
        httpClient.DefaultRequestHeaders.UserAgent.ParseAdd(OpenCartMigrationDefaults.BridgeUserAgent);

        _httpClient = httpClient;
        _zendatraLogger = zendatraLogger;
    }

    /// <summary>
    /// Turns a query parameter into the JSON value the bridge binds. Dates go over as
    /// the text wire format MySQL expects, everything else maps onto a native JSON type.
    /// </summary>
    protected static JsonNode? ToJson(object? value)
    {
        switch (value)
        {
            case null or DBNull:
                return null;

            case DateTime dt:
                return JsonValue.Create(dt.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));

            case string s:
                return JsonValue.Create(s);

            case System.Collections.IEnumerable e when value is not byte[]:
                var list = new JsonArray();
                foreach (var item in e)
                    list.Add(ToJson(item));
                return list;
        }

        return OpenCartJson.ToNode(value);
    }

    /// <summary>
    /// How long one request to the bridge is allowed to take - the store's own query
    /// limit plus a margin, so the bridge has time to give a clean error back rather
    /// than being cut off by an HTTP timeout.
    /// </summary>
    protected TimeSpan GetTimeout()
    {
        var queryTimeout = Math.Clamp(_settings.DbCommandTimeoutSeconds, 10, 3600);
        return TimeSpan.FromSeconds(queryTimeout + 30);
    }

    /// <summary>
    /// POSTs one body to the bridge, with the time limit the operation needs combined
    /// with the client's own cancellation so an interrupted run does not leave the
    /// bridge working on.
    /// </summary>
    protected async Task<HttpResponseMessage> PostAsync(JsonObject body, TimeSpan timeout, CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, _bridgeUri)
        {
            Content = new StringContent(body.ToJsonString(), Encoding.UTF8, OpenCartMigrationDefaults.BridgeProtocolMediaType)
        };

        request.Headers.Add(OpenCartMigrationDefaults.BridgeTokenHeader, _settings.BridgeToken ?? string.Empty);
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(OpenCartMigrationDefaults.BridgeProtocolMediaType));

        using var timeoutSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        timeoutSource.CancelAfter(timeout);

        try
        {
            return await _httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead, timeoutSource.Token);
        }
        catch (OperationCanceledException ex) when (!cancellationToken.IsCancellationRequested)
        {
            //the client's own limit ran out - a different situation from the operator
            //stopping the run, which carries on up as a cancellation and is not treated
            //as a failure anywhere
            throw new OpenCartSourceException(
                $"The request to the bridge on the store ran over its {timeout.TotalSeconds:0} second limit and was stopped.", ex, null, true, 0);
        }
        catch (HttpRequestException ex)
        {
            throw new OpenCartSourceException($"Could not reach the bridge at {_bridgeUri}: {ex.Message}", ex, null, true, 0);
        }
    }

    /// <summary>
    /// Parses the bridge's reply, and turns every failure that is not the query failing
    /// - a rejected key, a request it could not read, an unreachable OpenCart,
    /// HTML where a JSON answer was expected - into a message of its own.
    /// </summary>
    protected async Task<JsonElement> ReadJsonAsync(HttpResponseMessage response, string? sql, CancellationToken cancellationToken)
    {
        var text = await response.Content.ReadAsStringAsync(cancellationToken);
        var status = (int)response.StatusCode;

        JsonElement doc = default;
        var looksJson = false;

        if (!string.IsNullOrWhiteSpace(text) && text.TrimStart().StartsWith('{'))
        {
            try
            {
                doc = OpenCartJson.Parse(text);
                looksJson = doc.ValueKind == JsonValueKind.Object;
            }
            catch (JsonException)
            {
                looksJson = false;
            }
        }

        if (looksJson && response.IsSuccessStatusCode && OpenCartJson.Bool(doc, "ok"))
            return doc;

        var error = looksJson ? OpenCartJson.Str(doc, "error") : null;
        var errorCode = looksJson ? OpenCartJson.Int(doc, "code") ?? 0 : 0;

        //a database error is worth retrying only when it is one of the connection
        //failures; without one, a server or gateway error is, unless OpenCart itself
        //could not load its configuration
        var transient = errorCode > 0
            ? OpenCartMigrationDefaults.TransientMySqlErrors.Contains(errorCode)
            : (status == 500 || status is >= 502 and <= 504) && !(error?.StartsWith("OpenCart could not load its configuration", StringComparison.Ordinal) ?? false);

        var location = response.Headers.Location == null
            ? null
            : response.Headers.Location.IsAbsoluteUri ? response.Headers.Location : new Uri(_bridgeUri, response.Headers.Location);

        //a 3xx is the store's own redirect, such as one forcing http over to https - it
        //is reported rather than followed
        string detail = (status, location, error) switch
        {
            (>=300 and <=399, not null, _) =>
                $"{_bridgeUri} answered with a redirection to {location}. The drop-in file is being blocked from its own https address - the redirect is pointing the request somewhere it cannot go, and following it blindly would be worse than stopping here.",

            ((int)System.Net.HttpStatusCode.Unauthorized, _, _) =>
                "The bridge rejected the request - the key in this store's settings does not match the one in index.php on the store. Save them again from the new key and upload flow.",

            ((int)System.Net.HttpStatusCode.NotFound, _, _) when !looksJson =>
                $"There is no bridge answering at {_bridgeUri}",

            (_, _, not null and not "") =>
                $"The bridge answered HTTP {status}: {error}",

            _ when string.IsNullOrWhiteSpace(text) =>
                $"The bridge answered HTTP {status} with an empty response.",

            _ =>
                $"The bridge answered HTTP {status}: {(text.Length > 300 ? text[..300] : text)}"
        };

        throw new OpenCartSourceException(detail, null, sql, transient, errorCode > 0 ? errorCode : status);
    }

    protected override async Task<IList<OpenCartRow>> ExecuteAsync(string sql, IReadOnlyDictionary<string, object?> parameters, CancellationToken cancellationToken)
    {
        var bindings = new JsonObject();
        foreach (var (name, value) in parameters)
            bindings[name] = ToJson(value);

        var body = new JsonObject
        {
            ["action"] = OpenCartMigrationDefaults.BridgeActionQuery,
            ["sql"] = sql,
            ["params"] = bindings,
            ["timeout"] = (int)GetTimeout().TotalSeconds
        };

        using var response = await PostAsync(body, GetTimeout(), cancellationToken);
        var doc = await ReadJsonAsync(response, sql, cancellationToken);

        if (OpenCartJson.Bool(doc, "write"))
            throw new OpenCartSourceException("The bridge answered a read as if it were a write - it is out of date with what the toolkit expects. Upload the current drop-in file to the store again.", null, sql);

        var rows = new List<OpenCartRow>();

        foreach (var element in OpenCartJson.Arr(doc, "rows"))
        {
            if (element.ValueKind != JsonValueKind.Object)
                continue;

            var row = new OpenCartRow();
            foreach (var property in element.EnumerateObject())
            {
                row.FirstColumn ??= property.Name;
                row[property.Name] = property.Value.ValueKind switch
                {
                    JsonValueKind.Null or JsonValueKind.Undefined => null,
                    JsonValueKind.String => property.Value.GetString(),
                    _ => property.Value.GetRawText()
                };
            }

            rows.Add(row);
        }

        return rows;
    }

    public virtual BridgeSource Configure(OpenCartMigrationSettings settings)
    {
        Init(settings, _zendatraLogger);

        //the address and key are re-checked here because this can be called from anywhere,
        //not only behind the controller's own validation
        var url = settings.BridgeUrl?.Trim();
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
            throw new OpenCartSourceException("The bridge address must be a full http or https address.");

        if (string.IsNullOrWhiteSpace(settings.BridgeToken) || settings.BridgeToken.Trim().Length < OpenCartMigrationDefaults.BridgeTokenMinLength)
            throw new OpenCartSourceException($"The bridge key must be at least {OpenCartMigrationDefaults.BridgeTokenMinLength} characters.");

        _bridgeUri = uri;
        return this;
    }

    public override SourceTransport Transport => SourceTransport.Bridge;

    /// <summary>
    /// The bridge sits beside index.php, so the address with its own file name off the
    /// end is the store's front door.
    /// </summary>
    public override string? StoreRootUrl =>
        _bridgeUri == null ? null : new Uri(_bridgeUri, OpenCartMigrationDefaults.BridgeWebsiteRoot).GetLeftPart(UriPartial.Path);

    public override async Task<SourcePing> PingAsync(CancellationToken cancellationToken)
    {
        JsonElement doc;

        try
        {
            var body = new JsonObject { ["action"] = OpenCartMigrationDefaults.BridgeActionPing };
            using var response = await PostAsync(body, GetTimeout(), cancellationToken);
            doc = await ReadJsonAsync(response, null, cancellationToken);
        }
        catch (OpenCartSourceException ex)
        {
            throw MaskException(ex);
        }

        var plain = _bridgeUri.Scheme == Uri.UriSchemeHttp
            ? "The drop-in file is being called over plain http, which it will accept - but its key travels in the clear for every request. Use its https address as soon as it has one."
            : null;

        var server = OpenCartJson.Str(doc, "system") ?? string.Empty;

        return new SourcePing(
            server,
            server.Contains("MariaDB", StringComparison.OrdinalIgnoreCase),
            OpenCartJson.Str(doc, "php"),
            OpenCartJson.Str(doc, "storeVersion"),
            OpenCartJson.Str(doc, "database"),
            OpenCartJson.Str(doc, "prefix"),
            OpenCartJson.Str(doc, "image"),
            OpenCartJson.Str(doc, "download"),
            OpenCartJson.Int(doc, "tables") ?? 0,
            OpenCartJson.BoolN(doc, "ssl") ?? _bridgeUri.Scheme == Uri.UriSchemeHttps,
            plain);
    }

    public override async Task<(bool Exists, long? FileSize, string Error)> ProbeFileAsync(SourceFileArea area, string relativePath, CancellationToken cancellationToken)
    {
        var body = new JsonObject
        {
            ["action"] = OpenCartMigrationDefaults.BridgeActionFile,
            ["area"] = area == SourceFileArea.Download ? "download" : "image",
            ["path"] = relativePath?.Replace('\\', '/').TrimStart('/'),
            ["probe"] = true
        };

        try
        {
            using var response = await PostAsync(body, TimeSpan.FromSeconds(OpenCartMigrationDefaults.BridgeFileTimeoutSeconds), cancellationToken);
            var doc = await ReadJsonAsync(response, null, cancellationToken);
            return (true, OpenCartJson.Long(doc, "size"), null);
        }
        catch (OpenCartSourceException ex)
        {
            return (false, null, Mask(ex.Message));
        }
    }

    public override async Task<(byte[]? Bytes, string? ContentType, string? Error)> GetFileAsync(
        SourceFileArea area,
        string relativePath,
        long maxBytes,
        bool probe,
        CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(relativePath))
            return (null, null, "There is no file to fetch.");

        var body = new JsonObject
        {
            ["action"] = OpenCartMigrationDefaults.BridgeActionFile,
            ["area"] = area == SourceFileArea.Download ? "download" : "image",
            ["path"] = relativePath.Replace('\\', '/').TrimStart('/'),
            ["probe"] = probe
        };

        try
        {
            using var response = await PostAsync(
                body,
                TimeSpan.FromSeconds(OpenCartMigrationDefaults.BridgeFileTimeoutSeconds),
                cancellationToken);

            //a 404 is not raised as an error - either the address is not the bridge, or
            //the bridge answered that the file is not on the store
            if ((int)response.StatusCode == (int)System.Net.HttpStatusCode.NotFound)
            {
                if (!(await response.Content.ReadAsStringAsync(cancellationToken)).TrimStart().StartsWith('{'))
                    return (null, null, $"There is no bridge answering at {_bridgeUri}");

                return (null, null, "Not here.");
            }

            if ((int)response.StatusCode == (int)System.Net.HttpStatusCode.RequestEntityTooLarge)
                return (null, null, "The file is larger than the file server's own limit, so it was not sent.");

            if (!response.IsSuccessStatusCode || probe)
            {
                var doc = await ReadJsonAsync(response, null, cancellationToken);

                if (probe && maxBytes > 0 && OpenCartJson.Long(doc, "size") is long size && size > maxBytes)
                    return (null, null, $"The file is larger than the {maxBytes / 1024 / 1024} MB limit, so it was not downloaded.");

                return ([], null, null);
            }

            if (maxBytes > 0 && response.Content.Headers.ContentLength is long headerSize && headerSize > maxBytes)
                return (null, null, $"The file is larger than the {maxBytes / 1024 / 1024} MB limit, so it was not downloaded.");

            var bytes = await OpenCartFileDownloader.ReadBytesAsync(response.Content, maxBytes, cancellationToken);

            if (bytes == null)
                return (null, null, $"The file is larger than the {maxBytes / 1024 / 1024} MB limit, so it was not downloaded.");

            if (bytes.Length == 0)
                return (null, null, "The bridge sent back an empty file.");

            return (bytes, response.Content.Headers.ContentType?.MediaType, null);
        }
        catch (OpenCartSourceException ex)
        {
            return (null, null, Mask(ex.Message));
        }
    }
}
