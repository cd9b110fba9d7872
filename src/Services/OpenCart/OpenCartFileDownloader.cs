using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;

/// <summary>
/// Downloads files from an OpenCart installation (product images live in OpenCart/image/, downloads in system/storage/download/)
/// </summary>
public class OpenCartFileDownloader
{
    #region Properties

    protected const string StoreUrlMissing = "The store URL is not set: enter the store URL on the configuration page " +
        "(OpenCart keeps it in config.php, the database may not have it)";

    protected readonly HttpClient _httpClient;
    protected readonly INopFileProvider _fileProvider;

    #endregion

    #region Ctor

    [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope",
        Justification = "The HTTP client is a singleton, is disposed by DI together with the plugin")]
    public OpenCartFileDownloader(HttpClient httpClient, INopFileProvider fileProvider)
    {
        // Per-request timeouts are handled by linked CancellationTokenSource instances:
        // a fixed HttpClient.Timeout would cut off large downloads (video sample products)
        httpClient.Timeout = Timeout.InfiniteTimeSpan;
        //a short identifiable User-Agent that OpenCart storefront can be grepped on during debugging
        httpClient.DefaultRequestHeaders.UserAgent.ParseAdd(OpenCartMigrationDefaults.BridgeUserAgent);

        _httpClient = httpClient;
        _fileProvider = fileProvider;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Gets a MIME type by a file extension
    /// </summary>
    /// <param name="fileName">File name or path</param>
    public static string? GetMimeTypeByExtension(string? fileName)
    {
        return MimeTypes.GetValueOrDefault(Path.GetExtension(fileName ?? string.Empty));
    }

    /// <summary>
    /// Returns the server content type when it is an image, otherwise guesses the MIME type by the file extension
    /// (some production servers serve images as text/plain or application/octet-stream)
    /// </summary>
    protected static string? GetImageMimeType(string? contentType, string? path)
    {
        var fromServer = contentType?.ToLowerInvariant();
        if (fromServer is OpenCartMigrationDefaults.MimeOctetStream or OpenCartMigrationDefaults.MimeTextPlain)
            fromServer = null;
        if (!string.IsNullOrEmpty(fromServer) && fromServer.StartsWith(OpenCartMigrationDefaults.MimePrefix))
            return fromServer;

        var fromExtension = GetMimeTypeByExtension(Uri.TryCreate(path, UriKind.Absolute, out var uri) ? uri.AbsolutePath : path);
        return fromExtension?.StartsWith(OpenCartMigrationDefaults.MimePrefix) == true ? fromExtension : null;
    }

    /// <summary>
    /// Detects an image MIME type by the content itself (the file signature in the first bytes), for banners
    /// where a mislabeled file would otherwise become a picture with a broken display
    /// </summary>
    /// <param name="bytes">Downloaded file content</param>
    /// <returns>MIME type, or null when the content is not an image</returns>
    public static string? SniffImageMimeType(byte[]? bytes)
    {
        //any local storefront or load balancer can answer a request with an LFI or XSS proof-of-concept payload
        //(e.g. <img onerror="...">), this is why the content itself must be verified, not the path in the URL
        if (bytes == null || bytes.Length < 12)
            return null;

        if (StartsWith(0, [0xFF, 0xD8, 0xFF]))
            return OpenCartMigrationDefaults.MimeJpeg;
        if (StartsWith(0, [0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A]))
            return OpenCartMigrationDefaults.MimePng;
        if (StartsWithAscii(0, "GIF87a") || StartsWithAscii(0, "GIF89a"))
            return OpenCartMigrationDefaults.MimeGif;
        if (StartsWithAscii(0, "RIFF") && StartsWithAscii(8, "WEBP"))
            return OpenCartMigrationDefaults.MimeWebp;
        if (StartsWithAscii(4, "ftyp"))
        {
            var brand = Encoding.ASCII.GetString(bytes, 8, 4);
            if (brand is "avif" or "avis")
                return OpenCartMigrationDefaults.MimeAvif;
            if (brand is "heic" or "heix" or "hevc" or "heim")
                return OpenCartMigrationDefaults.MimeHeic;
        }
        if (StartsWithAscii(0, "BM"))
            return OpenCartMigrationDefaults.MimeBmp;
        if (StartsWith(0, [(byte)'I', (byte)'I', 42, 0]) || StartsWith(0, [(byte)'M', (byte)'M', 0, 42]))
            return OpenCartMigrationDefaults.MimeTiff;
        if (StartsWith(0, [0, 0, 1, 0]))
            return OpenCartMigrationDefaults.MimeIcon;

        //the rest is markup served instead of an image, recognized by the first 4 KB of the text
        var prefix = Encoding.UTF8.GetString(bytes, 0, Math.Min(bytes.Length, 4096)).TrimStart('\uFEFF', ' ', '\t', '\r', '\n');
        if (prefix.StartsWith('<') && prefix.Contains(OpenCartMigrationDefaults.StoreUrlMarker, StringComparison.OrdinalIgnoreCase))
            return OpenCartMigrationDefaults.MimeHtml;

        return null;

        bool StartsWith(int offset, byte[] signature) => bytes!.Length >= offset + signature.Length &&
            bytes.AsSpan(offset, signature.Length).SequenceEqual(signature);
        bool StartsWithAscii(int offset, string text) => StartsWith(offset, Encoding.ASCII.GetBytes(text));
    }

    /// <summary>
    /// Determines whether the image is the OpenCart placeholder rather than a real product image
    /// (it must not be saved as a product image)
    /// </summary>
    /// <param name="relativePath">Relative image path</param>
    public static bool IsNoImage(string? relativePath)
    {
        if (string.IsNullOrWhiteSpace(relativePath))
            return true;

        var fileName = Path.GetFileName(relativePath.Replace('\\', '/').Trim());
        return OpenCartMigrationDefaults.NoImageFileNames.Contains(fileName, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Builds the absolute image URL from the base URL of the OpenCart site and a relative path from the product record
    /// </summary>
    /// <param name="storeUrl">Base URL of the OpenCart site</param>
    /// <param name="relativePath">Relative image path from the product record</param>
    public static string? BuildImageUrl(string? storeUrl, string? relativePath)
    {
        var path = relativePath?.Trim() ?? string.Empty;
        if (Uri.TryCreate(path, UriKind.Absolute, out var url) && (url.Scheme == Uri.UriSchemeHttp || url.Scheme == Uri.UriSchemeHttps))
            return path;

        if (string.IsNullOrWhiteSpace(storeUrl) || !Uri.TryCreate(storeUrl.Trim(), UriKind.Absolute, out _))
            return null;

        var segments = path.Replace('\\', '/').TrimStart('/').Split('/', StringSplitOptions.RemoveEmptyEntries)
            .Select(Uri.EscapeDataString);

        return storeUrl.Trim().TrimEnd('/') + '/' + OpenCartMigrationDefaults.OpenCartImageFolder + '/' + string.Join('/', segments);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets the absolute path of a file in the local folder (the path must stay inside the root folder)
    /// </summary>
    protected string? GetLocalPath(string? root, string? relativePath)
    {
        if (string.IsNullOrWhiteSpace(root) || string.IsNullOrWhiteSpace(relativePath))
            return null;

        root = root.Trim();
        if (root.StartsWith(OpenCartMigrationDefaults.LocalPathRoot) || root.StartsWith(OpenCartMigrationDefaults.LocalPathRootAlt))
            root = _fileProvider.MapPath(root);

        var fullRoot = Path.GetFullPath(root.TrimEnd('\\', '/') + Path.DirectorySeparatorChar);
        var fullPath = Path.GetFullPath(Path.Combine(fullRoot, relativePath.Replace('/', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar)));

        return fullPath.StartsWith(fullRoot, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
    }

    /// <summary>
    /// Determines whether an address is public, loopback, private or reserved address ranges are rejected
    /// </summary>
    protected static bool IsPublicAddress(IPAddress address)
    {
        if (address.IsIPv4MappedToIPv6)
            address = address.MapToIPv4();

        if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
        {
            var bytes = address.GetAddressBytes();
            //64:ff9b::/96 embeds an IPv4 address in the last 4 bytes (routable NAT64 prefix, except the reserved
            //64:ff9b:1::/48): 64:ff9b::169.254.169.254 embeds the EC2 metadata service and must be rejected
            var nat64 = bytes[0] == 0 && bytes[1] == 0x64 && bytes[2] == 0xFF && bytes[3] == 0x9B &&
                bytes.AsSpan(4, 8).IndexOfAnyExcept((byte)0) < 0;
            //IPv4-compatible addresses (::a.b.c.d) place the IPv4 address in the last four bytes as well
            if ((nat64 || (bytes.AsSpan(0, 12).IndexOfAnyExcept((byte)0) < 0 &&
                !IPAddress.IsLoopback(address) && !address.Equals(IPAddress.IPv6Any))))
                return IsPublicAddress(new(bytes.AsSpan(12, 4)));
            //6to4 (2002::/16) embeds an IPv4 address in the second and third bytes
            if (bytes[0] == 0x20 && bytes[1] == 0x02)
                return IsPublicAddress(new(bytes.AsSpan(2, 4)));

            return !address.Equals(IPAddress.IPv6Any) && !IPAddress.IsLoopback(address) && !address.IsIPv6LinkLocal &&
                !address.IsIPv6SiteLocal && !address.IsIPv6UniqueLocal && !address.IsIPv6Multicast;
        }

        if (address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
            return false;

        var ipv4 = address.GetAddressBytes();
        if (ipv4[0] is 0 or 10 or 127 ||                                                //0.0.0.0/8, 10.0.0.0/8, 127.0.0.0/8
            ipv4[0] >= 224 ||                                                           //multicast, class E, broadcast
            ipv4[0] == 100 && ipv4[1] is >= 64 and <= 127 ||                            //100.64.0.0/10 shared address space (RFC 6598)
            ipv4[0] == 169 && ipv4[1] == 254 ||                                         //169.254.0.0/16 link-local incl. cloud metadata
            ipv4[0] == 172 && ipv4[1] is >= 16 and <= 31 ||                             //172.16.0.0/12
            ipv4[0] == 192 && ipv4[1] == 168)                                           //192.168.0.0/16
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Determines whether the URL host resolves only to public addresses
    /// (IP-literal hosts are validated without DNS)
    /// </summary>
    [SuppressMessage("Design", "CA1031:Do not catch general exception types",
        Justification = "Any resolution failure means it could not be proven public")]
    protected static async Task<bool> IsPublicHostAsync(Uri uri, CancellationToken cancellationToken)
    {
        try
        {
            var addresses = IPAddress.TryParse(uri.DnsSafeHost, out var literal) ? [literal]
                : await Dns.GetHostAddressesAsync(uri.DnsSafeHost, cancellationToken);

            return addresses.Length > 0 && addresses.All(IsPublicAddress);
        }
        catch (System.Net.Sockets.SocketException e)
        {
            throw new HttpRequestException($"{uri.Host}: {e.Message}", e);
        }
    }

    /// <summary>
    /// Removes the www. prefix - response redirects from www.example.com to example.com (and back) are legitimate
    /// </summary>
    protected static string? WithoutWww(string? host)
    {
        return host?.StartsWith(OpenCartMigrationDefaults.WwwPrefix, StringComparison.OrdinalIgnoreCase) == true ? host[4..] : host;
    }

    /// <summary>
    /// Sends a request manually following up to five redirects, the URL (including every redirect target)
    /// must be HTTP/HTTPS and either the configured store host or a public address
    /// </summary>
    [SuppressMessage("Design", "CA1031:Do not catch general exception types",
        Justification = "Any resolution failure means it could not be proven public")]
    protected virtual async Task<HttpResponseMessage> SendAsync(HttpMethod method, string url, string? storeUrl,
        CancellationToken cancellationToken)
    {
        //the configured store host (www and no-www variants) is trusted, any other host must be public -
        //otherwise a misconfigured store could turn the downloader into an open proxy
        var storeHost = Uri.TryCreate(storeUrl?.Trim(), UriKind.Absolute, out var store) ? WithoutWww(store.Host) : null;

        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            throw new OpenCartSourceException($"{url}: is not valid URL");

        for (var redirects = 0; ; redirects++)
        {
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                throw new OpenCartSourceException($"{uri}: only HTTP and HTTPS URLs are supported");

            //the store host may resolve to a loopback/private network address (OpenCart may run locally
            //during the migration), every other host must resolve to public addresses only
            if ((!string.Equals(WithoutWww(uri.Host), storeHost, StringComparison.OrdinalIgnoreCase) &&
                !await IsPublicHostAsync(uri, cancellationToken)))
            {
                throw new OpenCartSourceException($"{uri.Host}: downloads to a private/internal address are not allowed, only the configured store URL " +
                    "or a public address are accepted");
            }

            using var request = new HttpRequestMessage(method, uri);
            var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            if (response.StatusCode is HttpStatusCode.MovedPermanently or HttpStatusCode.Redirect or HttpStatusCode.SeeOther or HttpStatusCode.TemporaryRedirect or HttpStatusCode.PermanentRedirect &&
                response.Headers.Location != null && redirects < 5)
            {
                uri = response.Headers.Location.IsAbsoluteUri ? response.Headers.Location : new(uri, response.Headers.Location);
                response.Dispose();

                continue;
            }

            return response;
        }
    }

    /// <summary>
    /// Reads the whole content, aborting when the actual size exceeds the limit
    /// </summary>
    public static async Task<byte[]?> ReadBytesAsync(HttpContent content, long maxBytes, CancellationToken cancellationToken)
    {
        const int buffer = 81920;
        if (maxBytes <= 0)
            return await content.ReadAsByteArrayAsync(cancellationToken);

        await using var stream = await content.ReadAsStreamAsync(cancellationToken);

        using var memory = new MemoryStream();
        var chunk = new byte[buffer];
        while (await stream.ReadAsync(chunk, cancellationToken) is var read and > 0)
        {
            if (memory.Length + read > maxBytes)
                return null;

            memory.Write(chunk, 0, read);
        }

        return memory.ToArray();
    }

    /// <summary>
    /// Downloads a file by the absolute URL
    /// </summary>
    [SuppressMessage("Design", "CA1031:Do not catch general exception types",
        Justification = "The download errors are returned as an error message for display in the Control Panel")]
    protected virtual async Task<(byte[]? bytes, string? mimeType, string? error)> DownloadUrlAsync(string url, string? storeUrl,
        long maxBytes, bool imagesOnly, CancellationToken cancellationToken)
    {
        string? error = null;
        for (var attempt = 1; attempt <= 3; attempt++)
        {
            try
            {
                using var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                timeout.CancelAfter(TimeSpan.FromSeconds(OpenCartMigrationDefaults.ImageRequestTimeoutSeconds));

                using var response = await SendAsync(HttpMethod.Get, url, storeUrl, timeout.Token);
                if (!response.IsSuccessStatusCode)
                {
                    error = $"HTTP {(int)response.StatusCode}";
                    //a definitive answer (file not found in OpenCart), the missing file is reported
                    if (response.StatusCode is HttpStatusCode.Forbidden or HttpStatusCode.NotFound or HttpStatusCode.Gone)
                        return (null, null, error);
                }
                else
                {
                    if (maxBytes > 0 && response.Content.Headers.ContentLength > maxBytes)
                        return (null, null, $"File exceeds the limit of {maxBytes / 1024 / 1024} MB");

                    var mimeType = imagesOnly ? GetImageMimeType(response.Content.Headers.ContentType?.MediaType, url) :
                        response.Content.Headers.ContentType?.MediaType ?? GetMimeTypeByExtension(url);
                    if (imagesOnly && string.IsNullOrEmpty(mimeType))
                        return (null, null, $"{response.Content.Headers.ContentType?.MediaType} is not an image");

                    var bytes = await ReadBytesAsync(response.Content, maxBytes, timeout.Token);
                    return bytes == null ? (null, null, $"File exceeds the limit of {maxBytes / 1024 / 1024} MB") :
                        bytes.Length > 0 ? (bytes, mimeType, null) : (null, null, "File is empty");
                }
            }
            catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
            {
                error = $"No response from the server within {OpenCartMigrationDefaults.ImageRequestTimeoutSeconds} seconds";
            }
            catch (HttpRequestException e)
            {
                error = e.Message;
            }
            catch (OpenCartSourceException e)
            {
                return (null, null, e.Message);
            }

            if (attempt < 3)
                await Task.Delay(TimeSpan.FromSeconds(Math.Pow(2, attempt)), cancellationToken);
        }

        return (null, null, error);
    }
    /// <summary>
    /// Downloads a file from OpenCart by a relative path
    /// </summary>
    /// <param name="files">Connection settings</param>
    /// <param name="relativePath">Relative file path from the product record</param>
    /// <param name="area">File storage area</param>
    /// <param name="maxBytes">Maximum file size in bytes</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>File bytes, MIME type and error message (on failure)</returns>
    public virtual async Task<(byte[]? bytes, string? mimeType, string? error)> DownloadAsync(FileSourceOptions files, string? relativePath,
        SourceFileArea area, long maxBytes, CancellationToken cancellationToken)
    {
        var (bytes, mimeType, error) = await ReadAsync(files, relativePath, area, maxBytes, cancellationToken);
        if (bytes == null || area != SourceFileArea.Image)
            return (bytes, mimeType, error);

        //product images are identified by extension, a mislabeled file would become an image with a broken
        //display - the content itself decides, and SVG/HTML markup is rejected
        var storageType = SniffImageMimeType(bytes);
        if (storageType == null)
            return (null, null, $"Downloaded file is not an image ({mimeType})");
        if (storageType is OpenCartMigrationDefaults.MimeSvg or OpenCartMigrationDefaults.MimeHtml)
            return (null, null, $"Downloaded file is an SVG/XHTML document ({storageType}), not a raster image");

        return (bytes, storageType, null);
    }

    /// <summary>
    /// Gets file bytes and MIME type from OpenCart (without the content sniffing for product images)
    /// </summary>
    protected virtual async Task<(byte[]? bytes, string? mimeType, string? error)> ReadAsync(FileSourceOptions files,
        string? relativePath, SourceFileArea area, long maxBytes, CancellationToken cancellationToken)
    {
        if (area == SourceFileArea.Image && IsNoImage(relativePath))
            return (null, null, null);
        if (string.IsNullOrWhiteSpace(relativePath))
            return (null, null, "Image path is not provided");

        switch (files.GetMode(area))
        {
            case ImageSource.LocalFolder:
                var path = GetLocalPath(area == SourceFileArea.Download ? files.DownloadsLocalPath : files.ImagesLocalPath, relativePath);
                if (path == null)
                    return (null, null, "File path leads outside the OpenCart folder");
                if (!File.Exists(path))
                    return (null, null, "File not found in the OpenCart folder");

                var fileSize = new FileInfo(path).Length;
                if (maxBytes > 0 && fileSize > maxBytes)
                    return (null, null, $"File exceeds the limit of {maxBytes / 1024 / 1024} MB");

                var mimeType = area == SourceFileArea.Image ? GetImageMimeType(null, path) :
                    GetMimeTypeByExtension(path) ?? OpenCartMigrationDefaults.MimeOctetStream;
                if (area == SourceFileArea.Image && string.IsNullOrEmpty(mimeType))
                    return (null, null, "File is not an image");

                var bytes = await File.ReadAllBytesAsync(path, cancellationToken);
                return bytes.Length == 0 ? (null, null, "File is empty") : (bytes, mimeType, null);

            case ImageSource.Bridge:
                if (files.Source is not { Transport: SourceTransport.Bridge })
                    return (null, null, StoreUrlMissing);

                var (bridgeBytes, bridgeMimeType, bridgeError) = await files.Source.GetFileAsync(area, relativePath, maxBytes, false, cancellationToken);
                if (!string.IsNullOrEmpty(bridgeError))
                    return (null, null, bridgeError);
                if (area == SourceFileArea.Image)
                {
                    bridgeMimeType = GetImageMimeType(bridgeMimeType, relativePath);
                    if (string.IsNullOrEmpty(bridgeMimeType))
                        return (null, null, "File is not an image");
                }

                return (bridgeBytes, bridgeMimeType ?? GetMimeTypeByExtension(relativePath) ?? OpenCartMigrationDefaults.MimeOctetStream, null);

            default:
                //the HTTP downloader serves downloads through the filesystem or the bridge only,
                //OpenCart does not serve the system/storage/download/ folder over HTTP
                if (area == SourceFileArea.Download)
                    return (null, null, "Downloads are not served over HTTP, use the file system folder or the site bridge");

                var url = BuildImageUrl(files.StoreUrl, relativePath);
                if (url == null)
                    return (null, null, StoreUrlMissing);

                return await DownloadUrlAsync(url, files.TrustedUrl, maxBytes, true, cancellationToken);
        }
    }

    /// <summary>
    /// Reports whether the file is available and its size (from the file system or storefront HEAD request)
    /// </summary>
    /// <param name="files">Connection settings</param>
    /// <param name="relativePath">Relative file path from the product record</param>
    /// <param name="area">File storage area</param>
    /// <param name="cancellationToken">Cancellation token</param>
    public virtual async Task<(string? size, bool exists, string error)> ProbeAsync(FileSourceOptions files, string? relativePath, SourceFileArea area,
        CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(relativePath))
            return (null, false, "Image path is not provided");

        switch (files.GetMode(area))
        {
            case ImageSource.LocalFolder:
                var path = GetLocalPath(area == SourceFileArea.Download ? files.DownloadsLocalPath : files.ImagesLocalPath, relativePath);
                if (path == null)
                    return (null, false, "File path leads outside the OpenCart folder");

                return File.Exists(path) ? ((new FileInfo(path).Length / 1024.0).ToString("F1") + " KB", true, null)
                    : (null, false, "Not found in the OpenCart folder");

            case ImageSource.Bridge:
                if (files.Source is not { Transport: SourceTransport.Bridge })
                    return (null, false, StoreUrlMissing);

                var (exists, fileSize, error) = await files.Source.ProbeFileAsync(area, relativePath, cancellationToken);
                //existence without a reliable size is reported so the picture appears as checked with a warning
                return error == null ? (fileSize == null ? null : fileSize / 1024.0 + " KB", exists, exists && fileSize == null ? "Bridge did not return the file size" : null) :
                    exists ? ((string?)null, true, error) : (null, false, error);

            default:
                //the HTTP downloader serves downloads through the filesystem or the bridge only
                if (area == SourceFileArea.Download)
                    return (null, false, "Downloads are not served over HTTP, use the file system folder or the site bridge");

                var url = BuildImageUrl(files.StoreUrl, relativePath);
                if (url == null)
                    return (null, false, StoreUrlMissing);

                string? lastError = null;
                for (var attempt = 1; attempt <= OpenCartMigrationDefaults.RequestRetryCount; attempt++)
                {
                    try
                    {
                        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                        timeout.CancelAfter(TimeSpan.FromSeconds(OpenCartMigrationDefaults.ImageRequestTimeoutSeconds));

                        using var response = await SendAsync(HttpMethod.Head, url, files.TrustedUrl, timeout.Token);
                        if (response.IsSuccessStatusCode)
                        {
                            var size = response.Content.Headers.ContentLength;
                            return ((size == null ? (string?)null : (size.Value / 1024.0).ToString("F1") + " KB"), true, null);
                        }

                        lastError = $"HTTP {(int)response.StatusCode}";
                        //a definitive answer (file not found or not allowed), the result is reported at once
                        if (response.StatusCode is HttpStatusCode.Forbidden or HttpStatusCode.NotFound or HttpStatusCode.MethodNotAllowed or HttpStatusCode.Gone)
                            return (null, false, lastError);
                    }
                    catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                    {
                        lastError = $"No response from the server within {OpenCartMigrationDefaults.ImageRequestTimeoutSeconds} seconds";
                    }
                    catch (HttpRequestException e)
                    {
                        lastError = e.Message;
                    }
                    catch (OpenCartSourceException e)
                    {
                        return (null, false, e.Message);
                    }

                    if (attempt < OpenCartMigrationDefaults.RequestRetryCount)
                        await Task.Delay(TimeSpan.FromSeconds(Math.Pow(2, attempt)), cancellationToken);
                }

                return (null, false, lastError ?? "Image is not available");
        }
    }

    #endregion

    #region Static fields

    /// <summary>
    /// MIME types by file extension
    /// </summary>
    private static readonly Dictionary<string, string> MimeTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        { ".jpg", OpenCartMigrationDefaults.MimeJpeg },
        { ".jpeg", OpenCartMigrationDefaults.MimeJpeg },
        { ".jfif", OpenCartMigrationDefaults.MimeJpeg },
        { ".png", OpenCartMigrationDefaults.MimePng },
        { ".gif", OpenCartMigrationDefaults.MimeGif },
        { ".webp", OpenCartMigrationDefaults.MimeWebp },
        { ".svg", OpenCartMigrationDefaults.MimeSvg },
        { ".bmp", OpenCartMigrationDefaults.MimeBmp },
        { ".tiff", OpenCartMigrationDefaults.MimeTiff },
        { ".avif", OpenCartMigrationDefaults.MimeAvif },
        { ".heic", OpenCartMigrationDefaults.MimeHeic },
        { ".ico", OpenCartMigrationDefaults.MimeIcon },
        { ".avi", OpenCartMigrationDefaults.MimeAvi },
        { ".mov", OpenCartMigrationDefaults.MimeMov },
        { ".qt", OpenCartMigrationDefaults.MimeMov },
        { ".wmv", OpenCartMigrationDefaults.MimeWmv },
        { ".asf", OpenCartMigrationDefaults.MimeAsf },
        { ".mpeg", OpenCartMigrationDefaults.MimeMpeg },
        { ".flv", OpenCartMigrationDefaults.MimeFlv },
        { ".pdf", OpenCartMigrationDefaults.MimePdf },
        { ".ppt", OpenCartMigrationDefaults.MimePpt },
        { ".swf", OpenCartMigrationDefaults.MimeFlash },
        { ".ai", OpenCartMigrationDefaults.MimeLink }
    };

    #endregion
}
