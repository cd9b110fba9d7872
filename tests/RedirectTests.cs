/*
 * Checks the old-shop redirects built by the catalog, information and SEO steps. Old routes and
 * keywords must answer with 301 or 302 pointing at the new slugs. The tests also cover the on/off
 * setting, the admin grid, the create, edit and delete forms, target refresh, cache clearing and
 * the path tester. RedirectRun runs the six steps once and every test shares that host, so a test
 * that changes a setting restores it, and a test that adds rows uses paths no other test looks up.
 * VisitAsync returns the raw answer to a request, PostAsync posts from the list page, and IdAsync
 * reads a row's id from the table.
 */
using System.Text.Json;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;
using Nop.Core.Domain.Catalog;
using Nop.Data;
using Nop.Services.Seo;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Tests;

/// <summary>The host after one run of the catalog, information and SEO steps over the sample shop.</summary>
public class RedirectRun : HostFactory, IAsyncLifetime
{
    /// <summary>
    /// Unlike RunHost, this calls UseShopAsync without a transport. Because Completed is asserted
    /// inside the fixture, every test in the class fails if the run did not end cleanly.
    /// </summary>
    public async Task InitializeAsync()
    {
        await UseShopAsync();
        var run = await StartAndWaitAsync(MigrationStepType.Localization, MigrationStepType.Categories, MigrationStepType.Manufacturers,
            MigrationStepType.Products, MigrationStepType.Information, MigrationStepType.SeoUrls);
        Assert.Equal(MigrationRunStatus.Completed, run.Status);
    }

    /// <summary>
    /// An explicit no-op, present only because IAsyncLifetime requires a DisposeAsync.
    /// </summary>
    Task IAsyncLifetime.DisposeAsync() => Task.CompletedTask;
}

public class RedirectTests(RedirectRun run) : IClassFixture<RedirectRun>
{
    private const string Page = "/Admin/OpenCartMigrationRedirect/";

    /// <summary>
    /// The tests expect 301 and 302 answers, so the client returns the redirect itself instead of
    /// following it. Location is null when the answer has none, and OriginalString keeps a relative
    /// target such as /acme exactly as sent.
    /// </summary>
    private async Task<(int Status, string Location)> VisitAsync(string url)
    {
        var response = await run.Client.GetAsync(url);
        return ((int)response.StatusCode, response.Headers.Location?.OriginalString);
    }

    /// <summary>
    /// Every post goes out from the List page, with the action name appended to the same prefix.
    /// </summary>
    private Task<HttpResponseMessage> PostAsync(string action, params (string Name, string Value)[] fields) =>
        run.Client.PostFormAsync(Page + "List", Page + action, fields.Select(field => new KeyValuePair<string, string>(field.Name, field.Value)));

    /// <summary>
    /// Reads the id straight from the table; the tests take 0 to mean there is no row with that
    /// path.
    /// </summary>
    private Task<int> IdAsync(string sourcePath) =>
        run.ScalarAsync<int>("SELECT Id FROM solvitra_ocmt_migration_redirect WHERE SourcePath = @path", ("@path", sourcePath));

    [Fact]
    public async Task OldShopUrlsLandOnTheNewSlugs()
    {
        // Each pair is an old path and the slug it must land on: numeric routes, language-specific
        // keywords, a category path, and the manufacturer route written with either '/' or '.'.
        foreach (var (old, slug) in new[]
                 {
                     ("/index.php?route=product/product&product_id=1", "/laptop-pro-15"), ("/laptop-pro-15-de", "/laptop-pro-15"),
                     ("/index.php?route=product/category&path=1_2", "/computers"), ("/elektronik", "/electronics"), ("/electronics/computers", "/computers"),
                     ("/index.php?route=product/manufacturer/info&manufacturer_id=1", "/acme"), ("/brand/acme", "/acme"),
                     ("/index.php?route=product/manufacturer.info&manufacturer_id=1", "/acme"),
                     ("/index.php?route=information/information&information_id=1", "/about-us"), ("/en-gb/about-us", "/about-us")
                 })
        {
            var (status, location) = await VisitAsync(old);
            // Only the part before '?' is compared, so an appended query does not matter here; the
            // failure message shows the path together with what came back.
            Assert.True((status, location?.Split('?')[0]) == (301, slug), $"{old}: {status} {location}");
        }

        // the visitor's own query string is kept (OpenCart's sort is not), the row's hit counted; the unknown passes on
        Assert.Equal((301, "/laptop-pro-15?utm_source=mail"), await VisitAsync("/outlet-laptop?utm_source=mail&sort=p.price"));
        // The loop above visited /elektronik, so its row's hit count must be above zero.
        Assert.True(await run.ScalarAsync<int>("SELECT HitCount FROM solvitra_ocmt_migration_redirect WHERE SourcePath = '/elektronik'") > 0);
        Assert.Equal(404, (await VisitAsync("/no-such-page")).Status);
        // A well-formed route for a product the shop never had still gives 404.
        Assert.Equal(404, (await VisitAsync("/index.php?route=product/product&product_id=999")).Status);

        // a sub-category's path of its ancestors' keywords gets a row of its own
        Assert.True(await IdAsync("/electronics/computers/laptops") > 0);
    }

    [Fact]
    public async Task TurnedOffRedirectsPassOn()
    {
        // The setting is switched back on in finally, so the other tests on this host still get
        // redirects even if an assertion here fails.
        await run.SaveSettingsAsync(settings => settings.RedirectsEnabled = false);
        try
        {
            // Both a keyword row and a numeric route stop redirecting as soon as the setting is
            // saved.
            Assert.Equal(404, (await VisitAsync("/elektronik")).Status);
            Assert.Equal(404, (await VisitAsync("/index.php?route=product/product&product_id=1")).Status);
        }
        finally
        {
            await run.SaveSettingsAsync(settings => settings.RedirectsEnabled = true);
        }
    }

    [Fact]
    public async Task ListFiltersByStoreKindAndText()
    {
        var list = await run.Client.PageAsync(Page + "List");
        Assert.Contains("redirect-grid", list);
        Assert.Contains(">All languages</option>", list);
        // This grid pages with Page and PageSize, not with the Start and Length used by the map
        // and log grids; LanguageId is fixed at -1 in every query.
        async Task<string[]> PathsAsync(int storeId, RedirectKind kind, string text) =>
            JsonDocument.Parse(await (await PostAsync("RedirectList", ("StoreId", storeId.ToString()), ("KindId", ((int)kind).ToString()),
                    ("LanguageId", "-1"), ("SearchText", text), ("Page", "1"), ("PageSize", "50"))).Content.ReadAsStringAsync())
                .RootElement.GetProperty("data").EnumerateArray().Select(row => row.GetProperty("sourcePath").GetString()).ToArray();

        // SearchText matches anywhere in the path, and the rows come back sorted by path, so
        // /electronics/computers/laptops comes before /laptop-pro-15.
        Assert.Equal(new[] { "/electronics/computers/laptops", "/laptop-pro-15", "/laptop-pro-15-de", "/laptops", "/outlet-laptop" }, await PathsAsync(1, RedirectKind.SeoUrl, "laptop"));
        Assert.Equal(new[] { "/cart" }, await PathsAsync(1, RedirectKind.Fixed, "cart"));
        // Store 2 gets no rows for the same filter, so the grid is limited to one store.
        Assert.Empty(await PathsAsync(2, RedirectKind.SeoUrl, "laptop"));
    }

    [Fact]
    public async Task CreateEditAndDeleteRedirects()
    {
        (string, string)[] Form(string path, string target, string status, params (string, string)[] more) =>
            [("StoreId", "1"), ("SourcePath", path), ("TargetUrl", target), ("StatusCode", status), ("IsActive", "true"), .. more];

        // An empty path is refused with a message, and nothing is stored, not even a row for "/".
        Assert.Contains("Enter the old path.", await (await PostAsync("Create", Form("", "/books", "301"))).Content.ReadAsStringAsync());
        Assert.Equal(0, await IdAsync("/"));

        // save-continue makes Create redirect to the new row's edit page rather than to the list.
        var created = await PostAsync("Create", Form("/old-promo", "/paper-novel", "302", ("save-continue", "")));
        var id = await IdAsync("/old-promo");
        Assert.Equal($"{Page}Edit/{id}", created.Headers.Location?.OriginalString);
        Assert.Contains("<option selected=\"selected\" value=\"302\">Temporary (302)</option>", await run.Client.PageAsync($"{Page}Edit/{id}"));
        // The new row answers straight away without clearing the cache, unlike the row written
        // directly to the table in ClearCacheLetsNewRowsIn.
        Assert.Equal((302, "/paper-novel"), await VisitAsync("/old-promo"));

        // Edit takes the row's Id and replaces the target and the status together.
        await PostAsync("Edit", Form("/old-promo", "/t-shirt", "301", ("Id", id.ToString())));
        Assert.Equal((301, "/t-shirt"), await VisitAsync("/old-promo"));

        await PostAsync("Delete/" + id);
        Assert.Equal(404, (await VisitAsync("/old-promo")).Status);

        // Two rows made only so that DeleteSelected can remove them.
        await PostAsync("Create", Form("/promo-a", "/books", "0"));
        await PostAsync("Create", Form("/promo-b", "/books", "0"));
        var answer = await PostAsync("DeleteSelected", ("selectedIds", (await IdAsync("/promo-a")).ToString()), ("selectedIds", (await IdAsync("/promo-b")).ToString()));
        Assert.Contains("true", await answer.Content.ReadAsStringAsync());
        // Both lookups give 0, so both rows are gone.
        Assert.Equal((0, 0), (await IdAsync("/promo-a"), await IdAsync("/promo-b")));
    }

    [Fact]
    public async Task RefreshTargetsTakesTheCurrentSlugs()
    {
        // Product 2 gets a new slug for language id 0, and the slug stays changed for the rest of
        // the shared host.
        var product = await run.Get<IRepository<Product>>().GetByIdAsync(2);
        await run.Get<IUrlRecordService>().SaveSlugAsync(product, "smartphone-x-2025", 0);
        // RefreshTargets reports one changed row, and that row's target is now the new slug.
        Assert.Contains("1 redirect targets refreshed.", await run.Client.FollowAsync(await PostAsync("RefreshTargets")));
        Assert.Equal("/smartphone-x-2025", await run.ScalarAsync<string>("SELECT TargetUrl FROM solvitra_ocmt_migration_redirect WHERE SourcePath = '/smartphone-x'"));
    }

    [Fact]
    public async Task ClearCacheLetsNewRowsIn()
    {
        Assert.Equal(404, (await VisitAsync("/added-behind")).Status);
        // Written straight through the repository, not through the redirect service;
        // SourcePathHash is filled with GetPathHash for the same store and path.
        await run.Get<IRepository<MigrationRedirect>>().InsertAsync(new MigrationRedirect
        {
            StoreId = 1, SourcePath = "/added-behind", SourcePathHash = MigrationRedirectService.GetPathHash(1, "/added-behind"),
            TargetUrl = "/books", Kind = RedirectKind.Manual, IsActive = true, CreatedOnUtc = DateTime.UtcNow
        });
        // Still 404 after the insert, so the miss from the first visit was kept in the cache.
        Assert.Equal(404, (await VisitAsync("/added-behind")).Status);

        Assert.Contains("The redirect cache has been cleared.", await run.Client.FollowAsync(await PostAsync("ClearCache")));
        // Once the cache is cleared the row is found; with no StatusCode set, it answers with 301.
        Assert.Equal((301, "/books"), await VisitAsync("/added-behind"));
    }

    [Fact]
    public async Task TestTellsWhereAPathIsSent()
    {
        async Task<JsonElement> TestAsync(string path) =>
            JsonDocument.Parse(await run.Client.PageAsync(Page + "Test?path=" + Uri.EscapeDataString(path))).RootElement;

        // Uri.EscapeDataString makes the path's own ? and & reach the action as one query value;
        // manufacturer 2 resolves to /globex with a 301.
        var found = await TestAsync("/index.php?route=product/manufacturer/info&manufacturer_id=2");
        Assert.Equal((true, "/globex", 301), (found.GetProperty("found").GetBoolean(), found.GetProperty("target").GetString(), found.GetProperty("statusCode").GetInt32()));
        Assert.False((await TestAsync("/no-such-page")).GetProperty("found").GetBoolean());
    }
}
