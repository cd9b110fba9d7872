using System.Text.Json;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Media;
using Nop.Services.Catalog;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators;

public partial class ProductMigrator : EntityMigratorBase
{
    #region Methods

    protected async Task SavePicturesAsync(MigrationContext context, Product product, long productId, JsonElement json)
    {
        var settings = context.Settings;

        if (!settings.DownloadImages)
            return;

        var images = GetImages(productId, json);
        var currentKeys = images
            .Select(p => p.SourceKey)
            .ToHashSet(StringComparer.Ordinal);
        var existingPictures = (await _productService.GetProductPicturesByProductIdAsync(product.Id)).ToList();
        var pictures = new Dictionary<string, int>(StringComparer.Ordinal);
        var maps = new Dictionary<string, MigrationMap>(StringComparer.Ordinal);
        var toDownload = new List<string>();

        foreach (var (key, path, _) in images)
        {
            var map = await _services.MapService.GetAsync(context.StoreId, key);
            maps[key] = map;
            var picture = map is null ? null : await _services.PictureService.GetPictureByIdAsync(map.NopEntityId);

            if (picture is not null && string.Equals(map!.ExtraJson, path, StringComparison.Ordinal))
                pictures[key] = picture.Id;
            else
                toDownload.Add(path);
        }

        var downloads = toDownload.Any()
            ? await DownloadImagesAsync(context, toDownload)
            : new Dictionary<string, (byte[], string, string)>();

        foreach (var (key, path, displayOrder) in images)
        {
            if (!pictures.TryGetValue(key, out var pictureId))
            {
                var download = downloads.TryGetValue(path, out var item) ? item : (null, null, Locales.ProductImageNotDownloaded);

                if (download.Item1 is null)
                {
                    await WarnAsync(context, $"Product picture {path} for product {product.Name} was not migrated: {download.Item3}", OpenCartEntityType.ProductImage, key, product.Id);

                    continue;
                }

                Picture picture;

                try
                {
                    var map = maps[key];
                    var currentPicture = map is null ? null : await _services.PictureService.GetPictureByIdAsync(map.NopEntityId);
                    var altAttribute = HtmlHelper.SingleLine(product.Name);
                    picture = currentPicture is null
                        ? await InsertPictureAsync(download.Item1, download.Item2, product.Name, product.Name)
                        : await UpdatePictureAsync(currentPicture.Id, download.Item1, download.Item2, product.Name, altAttribute);
                }
                catch (Exception exception) when (exception is not OperationCanceledException)
                {
                    await WarnAsync(context, $"Product picture {path} for product {product.Name} was not migrated: {exception.Message}", OpenCartEntityType.ProductImage, key, product.Id);

                    continue;
                }

                pictureId = picture.Id;
                pictures[key] = pictureId;

                await _services.MapService.SaveAsync(
                    context.StoreId,
                    OpenCartEntityType.ProductImage,
                    key,
                    nameof(Picture),
                    pictureId,
                    context.Run.Id,
                    true,
                    null,
                    product.Id,
                    null,
                    null,
                    path);
            }

            var productPicture = existingPictures.FirstOrDefault(item => item.PictureId == pictureId);

            if (productPicture is null)
            {
                productPicture = new ProductPicture
                {
                    ProductId = product.Id,
                    PictureId = pictureId,
                    DisplayOrder = displayOrder
                };

                await _productService.InsertProductPictureAsync(productPicture);

                existingPictures.Add(productPicture);
            }
            else if (productPicture.DisplayOrder != displayOrder)
            {
                productPicture.DisplayOrder = displayOrder;
                await _productService.UpdateProductPictureAsync(productPicture);
            }
        }

        if (!settings.RemoveMissingPictures)
            return;

        var current = pictures.Values.ToHashSet();

        foreach (var productPicture in existingPictures.Where(item => !current.Contains(item.PictureId)).ToList())
        {
            var map = await _services.MapService.GetByNopIdAsync(
                context.StoreId,
                OpenCartEntityType.ProductImage,
                productPicture.PictureId,
                nameof(Picture));

            if (map is not null && map.ParentNopEntityId == product.Id && !currentKeys.Contains(map.SourceKey))
            {
                await _productService.DeleteProductPictureAsync(productPicture);
                var picture = await _services.PictureService.GetPictureByIdAsync(productPicture.PictureId);

                if (picture is not null)
                    await _services.PictureService.DeletePictureAsync(picture);

                await _services.MapService.DeleteAsync(map);
            }
        }
    }

    protected static AttributeControlType GetControlType(string? type, bool hasValues, bool imageSquares)
    {
        return type switch
        {
            "checkbox" => AttributeControlType.Checkboxes,
            "radio" => AttributeControlType.RadioList,
            "select" => AttributeControlType.DropdownList,
            "image" => imageSquares ? AttributeControlType.ImageSquares : AttributeControlType.RadioList,
            "text" => AttributeControlType.TextBox,
            "textarea" => AttributeControlType.MultilineTextbox,
            "date" => AttributeControlType.Datepicker,
            "time" or "datetime" => AttributeControlType.TextBox,
            "file" => AttributeControlType.FileUpload,
            _ => hasValues ? AttributeControlType.DropdownList : AttributeControlType.TextBox
        };
    }

    protected static string GetTextPrompt(string? type, string name)
    {
        return type switch
        {
            "date" => name + Locales.ProductAttributeTextPromptDate,
            "time" => name + Locales.ProductAttributeTextPromptTimezone,
            _ => name
        };
    }

    protected async Task<int> GetOptionValuePictureIdAsync(MigrationContext context, long optionValueId, string? path, string? title)
    {
        path = path?.Trim();

        if (!context.Settings.DownloadImages || optionValueId <= 0 || string.IsNullOrEmpty(path) || OpenCartFileDownloader.IsNoImage(path))
            return 0;

        var cache = await context.GetOrAddAsync(
            "opencart-option-value-pictures",
            () => Task.FromResult(new Dictionary<long, int>()));

        if (cache.TryGetValue(optionValueId, out var cachedPictureId))
            return cachedPictureId;

        var key = SourceKeys.OptionValueImage(optionValueId);
        var map = await _services.MapService.GetAsync(context.StoreId, key);
        var picture = map is null ? null : await _services.PictureService.GetPictureByIdAsync(map.NopEntityId);

        if (picture is null || !string.Equals(map!.ExtraJson, path, StringComparison.Ordinal))
        {
            var downloads = await DownloadImagesAsync(context, new[] { path });
            var download = downloads.TryGetValue(path, out var item) ? item : (null, null, Locales.ProductImageNotDownloaded);

            if (download.Item1 is null)
            {
                await WarnAsync(context, $"Option value picture {path} for product option {title} was not migrated: {download.Item3}", OpenCartEntityType.OptionValueImage, key);
                cache[optionValueId] = picture?.Id ?? 0;

                return cache[optionValueId];
            }

            try
            {
                picture = picture is null
                    ? await InsertPictureAsync(download.Item1, download.Item2, title, title)
                    : await UpdatePictureAsync(picture.Id, download.Item1, download.Item2, title, title);
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                await WarnAsync(context, $"Option value picture {path} for product option {title} was not migrated: {exception.Message}", OpenCartEntityType.OptionValueImage, key);
                cache[optionValueId] = picture?.Id ?? 0;

                return cache[optionValueId];
            }

            await _services.MapService.SaveAsync(
                context.StoreId,
                OpenCartEntityType.OptionValueImage,
                key,
                nameof(Picture),
                picture.Id,
                context.Run.Id,
                true,
                null,
                0,
                null,
                null,
                path);
        }

        cache[optionValueId] = picture.Id;

        return picture.Id;
    }

    protected async Task<string?> GetCombinationKeyAsync(string? attributesXml)
    {
        var values = await _productAttributeParser.ParseProductAttributeValuesAsync(attributesXml);

        return string.Join(".", values.Select(value => value.Id).OrderBy(id => id));
    }

    #endregion
}
