using System.Net;
using System.Text.RegularExpressions;
using Nop.Core;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;

/// <summary>
/// HTML helpers - sanitization, URL absolutization, text extraction, decoding
/// </summary>
public static class HtmlHelper
{
    #region Fields

    private static readonly Regex _stylesRegex = new Regex(
        @"<head[^>]*>.*?<style[^>]*>.*?</style>.*?</head>",
        RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

    private static readonly Regex _commentsRegex = new Regex(
        @"<!--.*?-->",
        RegexOptions.Compiled);

    private static readonly Regex _brTagsRegex = new Regex(
        @"<br[ ]*/?>",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    private static readonly Regex _tagsRegex = new Regex(
        @"<.*?>",
        RegexOptions.Compiled);

    private static readonly Regex _whiteSpaceRegex = new Regex(
        @"\s+",
        RegexOptions.Compiled);

    private static readonly Regex _urlAttributeRegex = new Regex(
        @"(?<prefix>\s(?:href|src|action|data|poster|formaction|cite|background|usemap|longdesc)\s*=\s*)(?<quote>"")(?!//|[a-z][a-z0-9+.\-]*:|#|mailto:|tel:|javascript:)(?<value>[^""]*)(?="")",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    private static readonly Regex _srcsetRegex = new Regex(
        @"(?<prefix>\ssrcset\s*=\s*""|(?<=\ssrcset\s*=\s*""[^""]*),)(?<space>\s*)/(?!/)",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    #endregion

    #region Methods

    /// <summary>
    /// Sanitize HTML (remove dangerous tags, attributes and style patterns)
    /// </summary>
    /// <param name="html">HTML to sanitize</param>
    /// <param name="sanitize">Sanitize flag</param>
    /// <returns>Sanitized HTML</returns>
    public static string Sanitize(string html, bool sanitize)
    {
        if (string.IsNullOrEmpty(html) || !sanitize)
            return html ?? string.Empty;

        return HtmlSanitizer.Sanitize(html).Trim();
    }

    /// <summary>
    /// Absolutize relative URLs in HTML (href, src, srcset etc.)
    /// </summary>
    /// <param name="html">HTML with relative paths</param>
    /// <param name="storeUrl">Source store URL (base)</param>
    /// <returns>HTML with absolute URLs (unchanged when URL missing/invalid)</returns>
    public static string AbsolutizeUrls(string html, string storeUrl)
    {
        if (string.IsNullOrEmpty(html)
            || string.IsNullOrWhiteSpace(storeUrl)
            || !Uri.TryCreate(storeUrl.Trim(), UriKind.Absolute, out var baseUri)
            || (baseUri.Scheme != Uri.UriSchemeHttp && baseUri.Scheme != Uri.UriSchemeHttps))
        {
            return html ?? string.Empty;
        }

        var root = baseUri.GetLeftPart(UriPartial.Path).TrimEnd('/');
        var origin = baseUri.GetLeftPart(UriPartial.Authority);

        html = _urlAttributeRegex.Replace(html, match =>
        {
            var value = match.Groups["value"].Value;
            var absolute = (value.StartsWith('/') ? origin + value : root + "/" + value);
            return match.Groups["prefix"].Value + match.Groups["quote"].Value + absolute;
        });

        return _srcsetRegex.Replace(html, match =>
        {
            return match.Groups["prefix"].Value + match.Groups["space"].Value + origin + "/";
        });
    }

    /// <summary>
    /// Extract plain text from HTML (tags stripped, entities decoded, whitespace collapsed)
    /// </summary>
    /// <param name="html">HTML</param>
    /// <returns>Plain text</returns>
    public static string TextFromHtml(string html)
    {
        if (string.IsNullOrEmpty(html))
            return string.Empty;

        var text = _stylesRegex.Replace(html, string.Empty);
        text = _brTagsRegex.Replace(text, string.Empty);
        text = _commentsRegex.Replace(text, string.Empty);
        text = WebUtility.HtmlDecode(text);
        text = _whiteSpaceRegex.Replace(text, " ");
        text = _tagsRegex.Replace(text, string.Empty);

        return text.Trim();
    }

    /// <summary>
    /// Plain text from HTML, truncated at word boundary and HTML-encoded
    /// </summary>
    /// <param name="html">HTML</param>
    /// <param name="maxLength">Maximum length</param>
    /// <returns>Short plain text</returns>
    public static string ShortText(string html, int maxLength)
    {
        return WebUtility.HtmlEncode(Truncate(TextFromHtml(html), maxLength));
    }

    /// <summary>
    /// Truncate text (cut at word boundary, adds ellipsis)
    /// </summary>
    /// <param name="text">Text</param>
    /// <param name="maxLength">Maximum length</param>
    /// <returns>Truncated string</returns>
    public static string Truncate(string text, int maxLength)
    {
        if (string.IsNullOrEmpty(text) || text.Length <= maxLength)
            return text ?? string.Empty;

        var result = text.Substring(0, maxLength);
        var wordEnd = result.LastIndexOf(' ');
        if (wordEnd > maxLength / 2)
            result = result.Substring(0, wordEnd);

        return result.TrimEnd(' ', ',', '.', ';', ':') + "…";
    }

    /// <summary>
    /// Collapse whitespace/newlines into a single line (e.g. meta title)
    /// </summary>
    /// <param name="text">Text</param>
    /// <returns>Single-line text</returns>
    public static string SingleLine(string text)
    {
        if (string.IsNullOrEmpty(text))
            return text;

        return _whiteSpaceRegex.Replace(text.Replace('\r', ' ').Replace('\n', ' '), " ").Trim();
    }

    /// <summary>
    /// Clean a code (SKU/GTIN/UPC): remove spaces, hyphens and non-breaking spaces
    /// </summary>
    /// <param name="code">Code</param>
    /// <returns>Cleaned code</returns>
    public static string Code(string code)
    {
        if (string.IsNullOrEmpty(code))
            return code;

        return code
            .Replace(" ", string.Empty)
            .Replace("\u00A0", string.Empty)
            .Replace("-", string.Empty)
            .Trim();
    }

    /// <summary>
    /// Decode HTML entities
    /// </summary>
    /// <param name="text">Text</param>
    /// <returns>Decoded text</returns>
    public static string Decode(string text)
    {
        if (string.IsNullOrEmpty(text) || !text.Contains('&'))
            return text;

        return WebUtility.HtmlDecode(text);
    }

    /// <summary>
    /// Encode HTML entities
    /// </summary>
    /// <param name="text">Text</param>
    /// <returns>Encoded text</returns>
    public static string Encode(string text)
    {
        return WebUtility.HtmlEncode(text ?? string.Empty);
    }

    #endregion
}
