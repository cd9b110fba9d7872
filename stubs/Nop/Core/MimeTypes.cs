// Stand-in for nopCommerce's Nop.Core.MimeTypes: MIME type constants.
namespace Nop.Core;

public static class MimeTypes
{
    public const string ImageSvg = "image/svg+xml";
    public const string TextPlain = "text/plain";
}
