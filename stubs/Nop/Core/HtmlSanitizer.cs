// Stand-in for nopCommerce's Nop.Core.HtmlSanitizer: strips scripts and dangerous attributes (HtmlSanitizer package).
namespace Nop.Core;

public static class HtmlSanitizer
{
    private static readonly Ganss.Xss.HtmlSanitizer _sanitizer = new();

    public static string Sanitize(string html)
    {
        return string.IsNullOrEmpty(html) ? html ?? string.Empty : _sanitizer.Sanitize(html);
    }
}
