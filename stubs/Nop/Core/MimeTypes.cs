// Stand-in for nopCommerce's Nop.Core.MimeTypes: MIME type constants.
namespace Nop.Core;

public static class MimeTypes
{
    public const string ApplicationJson = "application/json";
    public const string ApplicationOctetStream = "application/octet-stream";
    public const string ImageGif = "image/gif";
    public const string ImageJpeg = "image/jpeg";
    public const string ImagePng = "image/png";
    public const string ImageSvg = "image/svg+xml";
    public const string ImageWebp = "image/webp";
    public const string TextCsv = "text/csv";
    public const string TextHtml = "text/html";
    public const string TextPlain = "text/plain";
}
