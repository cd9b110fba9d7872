/*
 * Defines the contract that every reader of the old shop uses, whichever transport backs it, and
 * SourceFileArea, which picks the image or download folder for file fetches. The members are
 * independent calls. PingAsync tests the connection and identifies the cart. QueryAsync and
 * ScalarAsync run parameterized SELECTs: only values travel in the parameter dictionary, so table
 * names must carry Prefix in the SQL text. GetFileAsync pulls one file, capped at maxBytes. The
 * source is async-disposable, so its owner must dispose it with await using or DisposeAsync once
 * reading ends.
 */
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;

/// <summary>
/// Which file sub-area a source reads: catalog images or downloads.
/// </summary>
public enum SourceFileArea
{
    /// <summary>The store's image folder (OpenCart image/catalog).</summary>
    Image = 0,

    /// <summary>The store's private download folder (OpenCart system/storage/download).</summary>
    Download = 10
}

/// <summary>
/// The source abstraction every OpenCart reader uses: either a direct MySQL
/// connection or the companion PHP bridge.
/// </summary>
public interface IOpenCartSource : IAsyncDisposable
{
    /// <summary>
    /// Reports which SourceTransport backs this source: MySql for a direct database connection, or
    /// Bridge for the helper script.
    /// </summary>
    SourceTransport Transport { get; }

    /// <summary>The table prefix for this cart ("oc_", "opencart_", "" ...).</summary>
    string Prefix { get; }

    /// <summary>Base store root URL.</summary>
    string StoreRootUrl { get; }

    /// <summary>Test connection / identify the cart.</summary>
    Task<SourcePing> PingAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Run a parameterized SELECT; rows returned as column-name → value dictionaries.
    /// </summary>
    Task<IList<OpenCartRow>> QueryAsync(
        string sql,
        IReadOnlyDictionary<string, object> parameters,
        CancellationToken cancellationToken);

    /// <summary>Single scalar (counts).</summary>
    Task<T> ScalarAsync<T>(
        string sql,
        IReadOnlyDictionary<string, object> parameters,
        CancellationToken cancellationToken);

    /// <summary>
    /// Fetch one file from the store's image or download directory, addressed by
    /// its area-relative path, bounded by <paramref name="maxBytes"/>.
    /// <paramref name="probe"/> fetches only the first bytes.
    /// </summary>
    Task<(byte[] Bytes, string ContentType, string Error)> GetFileAsync(
        SourceFileArea area,
        string relativePath,
        long maxBytes,
        bool probe,
        CancellationToken cancellationToken);

    /// <summary>
    /// Whether one file of the image or download directory exists, and its size when the source knows it.
    /// </summary>
    Task<(bool Exists, long? FileSize, string Error)> ProbeFileAsync(
        SourceFileArea area,
        string relativePath,
        CancellationToken cancellationToken);
}
