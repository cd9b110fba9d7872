// Stand-in for nopCommerce's IPictureService and IDownloadService (Nop.Services.Media): only what the plug-in calls.
// Pictures are kept in the database (PictureBinary), as they are stored; no thumbs, no resizing.
using Nop.Core;
using Nop.Core.Domain.Media;
using Nop.Data;
using Nop.Services.Seo;
namespace Nop.Services.Media;

public interface IPictureService
{
    Task DeletePictureAsync(Picture picture);
    Task<Picture> GetPictureByIdAsync(int pictureId);
    Task<string> GetPictureSeNameAsync(string name);
    Task<Picture> InsertPictureAsync(byte[] pictureBinary, string mimeType, string seoFilename,
        string altAttribute = null, string titleAttribute = null, bool isNew = true, bool validateBinary = true);
    Task<Picture> UpdatePictureAsync(int pictureId, byte[] pictureBinary, string mimeType, string seoFilename,
        string altAttribute = null, string titleAttribute = null, bool isNew = true, bool validateBinary = true);
}

public interface IDownloadService
{
    Task DeleteDownloadAsync(Download download);
    Task InsertDownloadAsync(Download download);
    Task<Download> GetDownloadByIdAsync(int downloadId);
}

public class PictureService(IRepository<Picture> pictureRepository, IRepository<PictureBinary> pictureBinaryRepository,
    IUrlRecordService urlRecordService) : IPictureService
{
    /// <summary>
    /// Only the Picture row and its PictureBinary rows are removed, because this stub keeps no
    /// thumbs or picture files, which nopCommerce also deletes.
    /// </summary>
    public async Task DeletePictureAsync(Picture picture)
    {
        await pictureBinaryRepository.DeleteAsync(b => b.PictureId == picture.Id);
        await pictureRepository.DeleteAsync(picture);
    }

    public Task<Picture> GetPictureByIdAsync(int pictureId) => pictureRepository.GetByIdAsync(pictureId);

    public Task<string> GetPictureSeNameAsync(string name) => urlRecordService.GetSeNameAsync(name, true, false);

    /// <summary>
    /// validateBinary is ignored and the bytes are stored exactly as given, whereas nopCommerce
    /// validates them and may resize them to its maximum image size first.
    /// </summary>
    public async Task<Picture> InsertPictureAsync(byte[] pictureBinary, string mimeType, string seoFilename,
        string altAttribute = null, string titleAttribute = null, bool isNew = true, bool validateBinary = true)
    {
        var picture = Fill(new Picture(), mimeType, seoFilename, altAttribute, titleAttribute, isNew);
        await pictureRepository.InsertAsync(picture);
        await pictureBinaryRepository.InsertAsync(new PictureBinary { PictureId = picture.Id, BinaryData = pictureBinary });
        return picture;
    }

    /// <summary>
    /// Here too validateBinary is ignored, and no thumbs are cleared when the picture changes,
    /// unlike nopCommerce.
    /// </summary>
    public async Task<Picture> UpdatePictureAsync(int pictureId, byte[] pictureBinary, string mimeType, string seoFilename,
        string altAttribute = null, string titleAttribute = null, bool isNew = true, bool validateBinary = true)
    {
        var picture = await GetPictureByIdAsync(pictureId);
        if (picture == null)
            return null;
        await pictureRepository.UpdateAsync(Fill(picture, mimeType, seoFilename, altAttribute, titleAttribute, isNew));
        var binary = await pictureBinaryRepository.Table.FirstOrDefaultAsync(b => b.PictureId == picture.Id);
        if (binary == null)
            await pictureBinaryRepository.InsertAsync(new PictureBinary { PictureId = picture.Id, BinaryData = pictureBinary });
        else
        {
            binary.BinaryData = pictureBinary;
            await pictureBinaryRepository.UpdateAsync(binary);
        }
        return picture;
    }

    protected static Picture Fill(Picture picture, string mimeType, string seoFilename, string altAttribute, string titleAttribute, bool isNew)
    {
        picture.MimeType = CommonHelper.EnsureMaximumLength(mimeType ?? string.Empty, 100);
        picture.SeoFilename = CommonHelper.EnsureMaximumLength(seoFilename, 100);
        picture.AltAttribute = altAttribute;
        picture.TitleAttribute = titleAttribute;
        picture.IsNew = isNew;
        return picture;
    }
}

public class DownloadService(IRepository<Download> downloadRepository) : IDownloadService
{
    public Task DeleteDownloadAsync(Download download) => downloadRepository.DeleteAsync(download);

    public Task InsertDownloadAsync(Download download) => downloadRepository.InsertAsync(download);

    public Task<Download> GetDownloadByIdAsync(int downloadId) => downloadRepository.GetByIdAsync(downloadId);
}
