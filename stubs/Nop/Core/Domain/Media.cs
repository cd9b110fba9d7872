// Stand-in for nopCommerce's Nop.Core.Domain.Media types used by the plug-in.
using Nop.Core.Configuration;
namespace Nop.Core.Domain.Media;

public class Download : BaseEntity
{
    public Guid DownloadGuid { get; set; }
    public bool IsNew { get; set; }
    public bool UseDownloadUrl { get; set; }
    public byte[] DownloadBinary { get; set; }
    public string ContentType { get; set; }
    public string DownloadUrl { get; set; }
    public string Extension { get; set; }
    public string Filename { get; set; }
}

public class MediaSettings : ISettings
{
    public bool AllowSvgUploads { get; set; }
}

public class Picture : BaseEntity
{
    public string MimeType { get; set; }
    public string SeoFilename { get; set; }
    public string AltAttribute { get; set; }
    public string TitleAttribute { get; set; }
    public bool IsNew { get; set; }
}

public class PictureBinary : BaseEntity
{
    public int PictureId { get; set; }
    public byte[] BinaryData { get; set; }
}
