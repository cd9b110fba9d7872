using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;

/// <summary>
/// Where the store's images and downloads are read from: the storefront URL, local folders or the bridge.
/// </summary>
public class FileSourceOptions
{
    /// <summary>The configured file source.</summary>
    public ImageSource Mode { get; set; }

    /// <summary>Store root URL the image URLs are built on: the configured store URL, else the shop's own.</summary>
    public string StoreUrl { get; set; }

    /// <summary>URL whose host downloads may reach even when it is a local address.</summary>
    public string TrustedUrl { get; set; }

    /// <summary>The store's image/ folder.</summary>
    public string ImagesLocalPath { get; set; }

    /// <summary>The store's system/storage/download/ folder.</summary>
    public string DownloadsLocalPath { get; set; }

    /// <summary>The source, for files read through the bridge.</summary>
    public IOpenCartSource Source { get; set; }

    public static FileSourceOptions Create(OpenCartMigrationSettings settings, IOpenCartSource source, SourceInfo info)
    {
        var storeUrl = !string.IsNullOrWhiteSpace(settings.StoreUrl) ? settings.StoreUrl.Trim()
            : !string.IsNullOrWhiteSpace(info?.Url) ? info.Url.Trim() : source?.StoreRootUrl;

        return new FileSourceOptions
        {
            Mode = settings.ImageSource,
            StoreUrl = storeUrl,
            TrustedUrl = storeUrl,
            ImagesLocalPath = settings.ImagesLocalPath,
            DownloadsLocalPath = settings.DownloadsLocalPath,
            Source = source
        };
    }

    public ImageSource GetMode(SourceFileArea area) => Mode;
}
