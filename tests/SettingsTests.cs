/*
 * Drives the plugin's settings page over HTTP as a signed-in admin would. Each post loads the
 * page, rebuilds the form from the page's own HTML, overrides some fields and submits with a named
 * button. Form reads each select's chosen option and each input, leaving out the antiforgery token
 * and unchecked checkboxes, then applies the changes. Notifications turns the alert boxes into
 * 'kind: text' lines for the assertions. The facts cover store-scope overrides, validation on
 * save, connection checks over MySQL and the bridge, bridge token generation and download, and the
 * debug log.
 */
using System.Net;
using System.Text.RegularExpressions;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Tests;

/// <summary>The settings page, driven as an admin drives it on the sample shop.</summary>
public class SettingsTests(HostFactory host) : IClassFixture<HostFactory>
{
    /// <summary>
    /// Page is where the form is read from; Action is where it is posted.
    /// </summary>
    private const string Page = "/Admin/OpenCartMigrationSettings/Configure";
    private const string Action = "/Admin/OpenCartMigrationToolkit/Configure";

    /// <summary>The fields of the settings form as a browser posts them, with some changed.</summary>
    private static List<KeyValuePair<string, string>> Form(string page, params (string Name, string Value)[] changes)
    {
        // Only the first post form whose action ends in /Configure is read, and lazy matching
        // stops at its first closing form tag.
        var form = Regex.Match(page, "<form method=\"post\" action=\"[^\"]*/Configure\">(.*?)</form>", RegexOptions.Singleline).Value;
        var fields = new List<KeyValuePair<string, string>>();
        // One pattern takes either a whole select, capturing its name and options, or a single
        // input tag.
        foreach (Match m in Regex.Matches(form, "<select [^>]*name=\"(\\w+)\"[^>]*>(.*?)</select>|<input [^>]*>", RegexOptions.Singleline))
        {
            // Reads one attribute and decodes HTML entities so values come back as a browser posts
            // them; a missing attribute gives an empty string.
            string Attr(string text, string name) => WebUtility.HtmlDecode(Regex.Match(text, $" {name}=\"([^\"]*)\"").Groups[1].Value);
            if (m.Groups[1].Success)
                fields.Add(new(m.Groups[1].Value, Attr(Regex.Match(m.Groups[2].Value, m.Groups[2].Value.Contains("<option selected") ? "<option selected[^>]*>" : "<option[^>]*>").Value, "value")));
            else if (Attr(m.Value, "name") != "__RequestVerificationToken" && (Attr(m.Value, "type") != "checkbox" || m.Value.Contains("checked")))
                fields.Add(new(Attr(m.Value, "name"), Attr(m.Value, "value")));
        }
        foreach (var (name, value) in changes)
        {
            // A change replaces every entry of that name and is appended, so a later change to the
            // same name wins over an earlier one.
            fields.RemoveAll(field => field.Key == name);
            fields.Add(new(name, value));
        }
        return fields;
    }

    /// <summary>
    /// Each alert div yields its class suffix and decoded text, e.g. 'success: The settings have
    /// been saved.'.
    /// </summary>
    private static string Notifications(string page) => string.Join("\n", Regex.Matches(page, "<div class=\"alert alert-(\\w+)\">(.*?)</div>")
        .Select(m => m.Groups[1].Value + ": " + WebUtility.HtmlDecode(m.Groups[2].Value)));

    /// <summary>Posts the settings form (as on the page, changed as given) with the button <paramref name="button"/>.</summary>
    private static async Task<string> PostAsync(HttpClient client, string button, params (string, string)[] changes)
    {
        // The form comes from a fresh load of the page, so unchanged fields keep their stored
        // values; the button is sent as a field whose name and value are both the button's name.
        var response = await client.PostFormAsync(Page, Action, Form(await client.PageAsync(Page), [.. changes, (button, button)]));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await response.Content.ReadAsStringAsync();
    }

    /// <summary>
    /// The fields of a direct database connection to the sample shop, which later facts extend or
    /// override.
    /// </summary>
    private static readonly (string, string)[] MySql = [("Enabled", "true"), ("TransportId", "0"), ("DbHost", "127.0.0.1"), ("DbName", "opencart"),
        ("DbUser", "nop"), ("DbPassword", "nop"), ("TablePrefix", "oc_"), ("StoreUrl", Shop.Url)];

    [Fact]
    public async Task OpenShowsEveryListAndTheStoreScopeOverrides()
    {
        var page = await Admin.Client(host).PageAsync(Page);
        var lists = Regex.Matches(page, "<select [^>]*name=\"(\\w+)\"[^>]*>(.*?)</select>", RegexOptions.Singleline);
        Assert.Equal(21, lists.Count); // the store-scope selector and the twenty lists of the settings
        Assert.All(lists, list => Assert.Contains("<option", list.Groups[2].Value));
        Assert.Contains("value=\"oc_\"", page);
        // Without a chosen store scope no override checkboxes are rendered.
        Assert.DoesNotContain("_OverrideForStore", page);

        var store = Admin.Client(host);
        // Choosing store 1 as the scope shows the _OverrideForStore boxes, so the value saved next
        // applies to that store.
        await store.FollowAsync(await store.GetAsync("/Admin/Home/ChangeStoreScope?storeId=1&returnUrl=" + Page));
        Assert.Contains("success: The settings have been saved.", Notifications(await PostAsync(store, "save", ("PageSize_OverrideForStore", "true"), ("PageSize", "250"))));
        page = await store.PageAsync(Page);
        Assert.Matches("<input checked=\"checked\"[^>]*name=\"PageSize_OverrideForStore\"", page);
        Assert.Matches("name=\"PageSize\" type=\"number\" value=\"250\"", page);
        // A fresh client on the all-stores scope still sees 500, so the 250 was stored for store 1
        // alone.
        Assert.Matches("name=\"PageSize\" type=\"number\" value=\"500\"", await Admin.Client(host).PageAsync(Page));
    }

    [Fact]
    public async Task SaveRefusesAnInvalidConnectionAndSavesAValidOne()
    {
        var client = Admin.Client(host);
        // DbHost and DbName come after MySql in the list, so their values replace the ones MySql
        // sets.
        var page = await PostAsync(client, "save", [.. MySql, ("DbHost", ""), ("DbName", "kept-name")]);
        var rule = await host.Get<ILocalizationService>().GetResourceAsync(OpenCartMigrationDefaults.LOCALE_RESOURCE_DB_HOST_PREFIX + "Required");
        // The rejected page shows the required-host message from the locale resources and keeps
        // the posted name, while a fresh load shows the name was not saved.
        Assert.Contains(rule, page);
        Assert.Contains("value=\"kept-name\"", page);
        Assert.DoesNotContain("value=\"kept-name\"", await client.PageAsync(Page));

        Assert.Contains("success: The settings have been saved.", Notifications(await PostAsync(client, "save", [.. MySql, ("DbName", "saved-name")])));
        Assert.Contains("value=\"saved-name\"", await client.PageAsync(Page));
    }

    [Fact]
    public async Task TestConnectionOverMySqlReportsTheShopOrTheFailure()
    {
        var client = Admin.Client(host);
        var page = await PostAsync(client, "check-connection", MySql);
        Assert.Contains("success: Connected to Sample Shop (OpenCart V30) over My Sql.", Notifications(page));
        // The space after 6 keeps the pattern from matching the first digit of a longer number.
        Assert.Matches("Products</td><td>6 ", page);
        Assert.Contains("1 orders are missing (order status 0).", page);
        Assert.Contains("<td>Time zone</td><td>Europe/London (", page);
        // the connection is kept: the shop's stores are listed, the order statuses are read
        Assert.Contains("Outlet Store", await client.PageAsync(Page));
        // The order status page reads the shop over the kept connection, and its failure text must
        // not appear.
        Assert.DoesNotContain("could not be reached", await client.PageAsync("/Admin/OpenCartMigrationToolkit/OrderStatus"));

        // Only the password differs, and the server's access-denied text comes through in the
        // error.
        page = await PostAsync(client, "check-connection", [.. MySql, ("DbPassword", "wrong")]);
        Assert.Matches("error: The connection failed: .*Access denied", Notifications(page));
    }

    [Fact]
    public async Task RegeneratedTokenGoesIntoTheBridgeWhichAnswersBesideTheShop()
    {
        var client = Admin.Client(host);
        // Both token requests below build their form from this page as it was before any bridge
        // change.
        var old = await client.PageAsync(Page);
        // a fresh install: transport Bridge with no token yet; another field's error still refuses
        (string, string)[] bridgeSettings = [.. MySql, ("TransportId", "10"), ("BridgeUrl", Shop.Url + "wa-phase1.php"), ("BridgeToken", "")];
        // The invalid BridgeUrl comes last, so it replaces the one in bridgeSettings and the token
        // request is refused.
        var response = await client.PostFormAsync(Page, "/Admin/OpenCartMigrationSettings/GenerateBridgeToken", Form(old, [.. bridgeSettings, ("BridgeUrl", "no-url")]));
        Assert.DoesNotContain("success:", Notifications(await response.Content.ReadAsStringAsync()));
        response = await client.PostFormAsync(Page, "/Admin/OpenCartMigrationSettings/GenerateBridgeToken", Form(old, bridgeSettings));
        var page = await response.Content.ReadAsStringAsync();
        Assert.Contains("success: A new bridge token has been generated.", Notifications(page));
        // The token is read from the password field as uppercase hex and must have the configured
        // length.
        var token = Regex.Match(page, "name=\"BridgeToken\" type=\"password\" value=\"([0-9A-F]*)\"").Groups[1].Value;
        Assert.Equal(OpenCartMigrationDefaults.BridgeTokenLength, token.Length);
        Assert.Contains($"value=\"{token}\"", await client.PageAsync(Page));

        var bridge = await client.GetAsync("/Admin/OpenCartMigrationSettings/DownloadBridge");
        Assert.Equal("text/x-php", bridge.Content.Headers.ContentType?.MediaType);
        var script = await bridge.Content.ReadAsStringAsync();
        Assert.Contains($"$key = '{token}';", script);
        Assert.DoesNotContain(OpenCartMigrationDefaults.BridgeTokenPlaceholder, script);

        // Walks up from the test binaries to the folder holding stubs/opencart, where the script
        // is written so the shop's URL reaches it.
        var shop = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(shop, "stubs", "opencart")))
            shop = Path.GetDirectoryName(shop);
        // A unique name keeps scripts from different runs apart, and the finally block deletes the
        // file even when an assertion fails.
        var name = $"wa-test-{Guid.NewGuid():N}.php";
        var file = Path.Combine(shop, "stubs", "opencart", name);
        await File.WriteAllTextAsync(file, script);
        try
        {
            // BridgeToken is not changed, so the generated token saved above is posted and matches
            // the script.
            bridgeSettings = [.. MySql, ("TransportId", "10"), ("BridgeUrl", Shop.Url + name)];
            page = await PostAsync(client, "check-connection", bridgeSettings);
            Assert.Contains("success: Connected to Sample Shop (OpenCart 3.0.3.8) over Bridge.", Notifications(page));
            Assert.Matches("Products</td><td>6 ", page);

            // The posted token differs from the one written into this script, so the bridge turns
            // the request away.
            page = await PostAsync(client, "check-connection", [.. bridgeSettings, ("BridgeToken", Shop.BridgeToken)]);
            Assert.Matches("error: The connection failed: The bridge rejected", Notifications(page));
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public async Task DebugSwitchWritesTheLogWhichDownloadsAndClears()
    {
        var client = Admin.Client(host);
        async Task<HttpResponseMessage> LogAsync() => await client.GetAsync("/Admin/OpenCartMigrationSettings/GetLogFile");
        // Downloads the bridge, which may write a debug line, then reads the log; a log response
        // that is not OK counts as an empty log.
        async Task<string> BridgeLinesAsync()
        {
            await client.GetAsync("/Admin/OpenCartMigrationSettings/DownloadBridge");
            var log = await LogAsync();
            return log.StatusCode == HttpStatusCode.OK ? await log.Content.ReadAsStringAsync() : "";
        }

        // Clearing first makes the log start empty, whatever earlier facts wrote.
        await client.FollowAsync(await client.PostFormAsync(Page, "/Admin/OpenCartMigrationSettings/ClearLogFile", []));
        await PostAsync(client, "save", [.. MySql, ("BridgeToken", Shop.BridgeToken), ("showDebugInfo", "true")]);
        var written = await BridgeLinesAsync();
        Assert.Contains("Downloaded the generated bridge file", written);

        await PostAsync(client, "save", ("showDebugInfo", "false"));
        // With debugging off the download writes nothing, so the log text is unchanged.
        Assert.Equal(written, await BridgeLinesAsync());

        Assert.Contains("success: The debug log has been cleared.",
            Notifications(await client.FollowAsync(await client.PostFormAsync(Page, "/Admin/OpenCartMigrationSettings/ClearLogFile", []))));
        // After clearing, asking for the log ends on a page with the no-log warning.
        Assert.Contains("warning: There is no debug log.", Notifications(await client.FollowAsync(await LogAsync())));
    }
}
