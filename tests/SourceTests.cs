/*
 * Checks that the MySQL and bridge transports read the same sample shop. The theory pings each
 * source, detects its schema, reads the shop info and pages its products. The facts check that a
 * wrong bridge token is refused, and that images download over the store URL and from a local
 * folder. Each test creates its own source through the host's factory and disposes it with await
 * using.
 */
using System.Text.Json;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Tests;

/// <summary>Reading the sample shop (stubs/opencart) over MySQL and through the bridge.</summary>
public class SourceTests(HostFactory host) : IClassFixture<HostFactory>
{
    /// <summary>
    /// The token defaults to the shop's own, so only the wrong-token test overrides it.
    /// </summary>
    private async Task<IOpenCartSource> CreateAsync(SourceTransport transport, string token = Shop.BridgeToken)
    {
        return await host.Get<OpenCartSourceFactory>().CreateAsync(Shop.Settings(transport, token));
    }

    /// <summary>
    /// Runs once per transport, so MySQL and the bridge must satisfy every assertion below alike.
    /// </summary>
    [Theory]
    [InlineData(SourceTransport.MySql)]
    [InlineData(SourceTransport.Bridge)]
    public async Task SourceIdentifiesTheShopAndPagesItsProducts(SourceTransport transport)
    {
        await using var source = await CreateAsync(transport);
        var ping = await source.PingAsync(CancellationToken.None);
        // The server version must come through both transports.
        Assert.Contains("MariaDB", ping.ServerVersion);

        // Auto lets the detector pick the family from the source itself.
        var schema = await new SchemaDetector().DetectAsync(source, SchemaFamily.Auto, CancellationToken.None);
        Assert.Equal(SchemaFamily.V30, schema.Family);
        Assert.Contains("flag_product_option_value_pk", schema.GetFlags());
        // The document is turned into a JSON string and parsed back, so Parse reads a plain
        // JsonElement.
        var document = await SourceInfo.ReadDocumentAsync(source, schema, Shop.Settings(transport), CancellationToken.None);
        Assert.Equal("Sample Shop", SourceInfo.Parse(JsonDocument.Parse(document.ToJsonString()).RootElement).Name);

        // This is keyset paging: last is the highest product id already read and n is the page
        // size. With last 0 and n 2 the page is ids 1 and 2. With last 2 it is 3 and 4, so no
        // product is skipped or repeated.
        var sql = OpenCartQueries.ProductPage(schema, false);
        var first = await source.QueryAsync(sql, new Dictionary<string, object> { ["last"] = 0, ["n"] = 2 }, CancellationToken.None);
        Assert.Equal(new long[] { 1, 2 }, first.Select(r => r.Long("product_id")));
        var next = await source.QueryAsync(sql, new Dictionary<string, object> { ["last"] = 2, ["n"] = 2 }, CancellationToken.None);
        Assert.Equal(new long[] { 3, 4 }, next.Select(r => r.Long("product_id")));
    }

    [Fact]
    public async Task BridgeRefusesAWrongToken()
    {
        // This token has the same length and hex form as the real one, so only its value differs.
        await using var source = await CreateAsync(SourceTransport.Bridge, "0123456789abcdef0123456789abcdef");
        // Creating the source succeeds; the refusal only surfaces on the ping, as an
        // OpenCartSourceException.
        var error = await Assert.ThrowsAsync<OpenCartSourceException>(() => source.PingAsync(CancellationToken.None));
        Assert.Contains("rejected", error.Message);
    }

    [Fact]
    public async Task ImagesComeOverTheStoreUrlAndAMissingOneIsReported()
    {
        await using var source = await CreateAsync(SourceTransport.MySql);
        var downloader = host.Get<OpenCartFileDownloader>();
        // The options come from settings whose ImageSource is StoreUrl, so the first two downloads
        // go to the shop over HTTP.
        var files = FileSourceOptions.Create(Shop.Settings(SourceTransport.MySql), source, null);

        // The bytes of this existing image are kept to seed the local-folder case below.
        var (bytes, mime, error) = await downloader.DownloadAsync(files, "catalog/products/phone.jpg", SourceFileArea.Image, 1 << 20, CancellationToken.None);
        Assert.Null(error);
        Assert.Equal("image/jpeg", mime);
        Assert.NotEmpty(bytes);
        var jpeg = bytes;

        (bytes, _, error) = await downloader.DownloadAsync(files, "catalog/products/missing-book.png", SourceFileArea.Image, 1 << 20, CancellationToken.None);
        // A missing file gives null bytes and an error text that carries the 404 status, not an
        // exception.
        Assert.Null(bytes);
        Assert.Contains("404", error);

        // the shop's image folder read locally: a picture saved as .jpeg
        var folder = Directory.CreateTempSubdirectory().FullName;
        await File.WriteAllBytesAsync(Path.Combine(folder, "phone.jpeg"), jpeg);
        (files.Mode, files.ImagesLocalPath) = (ImageSource.LocalFolder, folder);
        (bytes, mime, error) = await downloader.DownloadAsync(files, "phone.jpeg", SourceFileArea.Image, 1 << 20, CancellationToken.None);
        // The folder is removed before the asserts, so a failing assert does not leave it behind.
        Directory.Delete(folder, true);
        // bytes?.Length keeps a null result from throwing before the tuple compare.
        Assert.Equal((null, "image/jpeg", jpeg.Length), (error, mime, bytes?.Length));
    }
}
