using System.Net;
using System.Text.RegularExpressions;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Tests;

/// <summary>Drives the admin pages as a browser does: anti-forgery token from the page, then a form post.</summary>
public static class Admin
{
    public static HttpClient Client(HostFactory host) =>
        host.CreateClient(new Microsoft.AspNetCore.Mvc.Testing.WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

    /// <summary>GETs a page and fails on anything but 200.</summary>
    public static async Task<string> PageAsync(this HttpClient client, string url)
    {
        var response = await client.GetAsync(url);
        var body = await response.Content.ReadAsStringAsync();
        Assert.True(response.StatusCode == HttpStatusCode.OK, $"GET {url}: {(int)response.StatusCode} {body}");
        return body;
    }

    /// <summary>Posts the form fields to <paramref name="url"/> with the anti-forgery token of the page at <paramref name="pageUrl"/>.</summary>
    public static async Task<HttpResponseMessage> PostFormAsync(this HttpClient client, string pageUrl, string url, IEnumerable<KeyValuePair<string, string>> fields)
    {
        var page = await client.PageAsync(pageUrl);
        var token = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        return await client.PostAsync(url, new FormUrlEncodedContent(fields.Append(new("__RequestVerificationToken", token))));
    }

    /// <summary>Follows a redirect (PRG) and returns the page it leads to.</summary>
    public static async Task<string> FollowAsync(this HttpClient client, HttpResponseMessage response)
    {
        Assert.True(response.StatusCode is HttpStatusCode.Redirect or HttpStatusCode.Found, $"expected a redirect, got {(int)response.StatusCode}");
        return await client.PageAsync(response.Headers.Location!.OriginalString);
    }
}
