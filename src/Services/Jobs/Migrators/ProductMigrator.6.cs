using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Media;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators
{
    /// <summary>
    /// Migrates OpenCart products (`oc_product` + `oc_product_description`) into nopCommerce.
    /// </summary>
    public partial class ProductMigrator : EntityMigratorBase
    {
        #region Utilities

        /// <summary>
        /// Saves the product's downloads as nop Downloads and ties the first one to the product
        /// </summary>
        /// <param name="context">The run context</param>
        /// <param name="product">The imported product</param>
        /// <param name="json">The payload</param>
        /// <param name="comment">The migration log comment to add to</param>
        protected async Task SaveDownloadsAsync(MigrationContext context, Product product, JsonElement json, IList<string> comment)
        {
            var settings = context.Settings;

            var downloads = OpenCartJson.Arr(json, "downloads").ToList();
            if (!downloads.Any())
                return;

            var names = downloads
                .Select(item =>
                {
                    var itemMask = Decode(OpenCartJson.Str(item, "mask"))?.Trim();

                    return string.IsNullOrEmpty(itemMask)
                        ? Decode(OpenCartJson.Str(item, "name")) ?? OpenCartJson.Str(item, "filename")
                        : itemMask;
                })
                .ToList();

            if (!settings.ImportDownloads)
            {
                comment.Add("Downloads: " + string.Join(", ", names));

                return;
            }

            var maxBytes = settings.SkipDownloadsLargerThanMb > 0 ? settings.SkipDownloadsLargerThanMb * 1024L * 1024L : 0L;

            int downloadId = 0;

            //a nop product holds a single download, so only the first one is tied to it
            foreach (var item in downloads)
            {
                var sourceId = OpenCartJson.Long(item, "download_id") ?? 0;
                var key = SourceKeys.Download(sourceId);

                var map = await _services.MapService.GetAsync(context.StoreId, key);
                var download = map?.NopEntityId > 0 ? await _downloadService.GetDownloadByIdAsync(map.NopEntityId) : null;

                if (download is null)
                {
                    var filename = OpenCartJson.Str(item, "filename")?.Trim();
                    var mask = Decode(OpenCartJson.Str(item, "mask"))?.Trim();

                    if (string.IsNullOrEmpty(mask))
                        mask = filename;

                    var (bytes, _, cantRead) = await _services.FileDownloader.DownloadAsync(context.Files, filename, SourceFileArea.Download, maxBytes, context.CancellationToken);

                    if (bytes is null)
                    {
                        if (context.Files?.GetMode(SourceFileArea.Download) == ImageSource.StoreUrl)
                            await WarnOnceAsync(context, "product-downloads", $"Unable to access store Downloads folder {cantRead} - downloadable files for these products skipped by default.");
                        else
                            await WarnAsync(context, $"No downloadable file for the product '{mask}' ({product.Name}) - {cantRead}", OpenCartEntityType.Download, key, product.Id);

                        continue;
                    }

                    download = new Download
                    {
                        DownloadGuid = Guid.NewGuid(),
                        UseDownloadUrl = false,
                        DownloadUrl = string.Empty,
                        DownloadBinary = bytes,
                        ContentType = OpenCartFileDownloader.GetMimeTypeByExtension(mask) ?? "application/octet-stream",
                        Filename = Path.GetFileNameWithoutExtension(mask),
                        Extension = Path.GetExtension(mask),
                        IsNew = true
                    };

                    await _downloadService.InsertDownloadAsync(download);

                    await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.Download, key,
                        "Download", download.Id, context.Run.Id, true);
                }

                if (downloadId == 0)
                    downloadId = download.Id;
            }

            if (downloads.Count > 1)
            {
                await WarnAsync(context,
                    $"The product '{product.Name}' had downloads {downloads.Count}, only the first - '{string.Join(", ", names)}' - could be kept.",
                    OpenCartEntityType.Product, SourceKeys.Product(OpenCartJson.Long(json, "download_id") ?? 0), product.Id);

                comment.Add("Downloads capped, only the first kept: " + string.Join(", ", names));
            }

            if (downloadId == 0)
            {
                comment.Add("Downloads: " + string.Join(", ", names));
                return;
            }

            //a file - not an external URL
            product.IsDownload = true;
            product.DownloadId = downloadId;
            product.UnlimitedDownloads = true;
            product.MaxNumberOfDownloads = 0;
            product.DownloadActivationType = DownloadActivationType.WhenOrderIsPaid;
            product.HasSampleDownload = false;
            product.HasUserAgreement = false;
        }

        /// <summary>
        /// Gets the price.
        /// </summary>
        /// <param name="context">The run's context.</param>
        /// <param name="item">The item.</param>
        /// <param name="regularPrice">The regular price.</param>
        /// <returns>A task that represents the price, either a percentage off the regular price or converted to the primary currency.</returns>
        protected async Task<decimal> GetPriceAsync(MigrationContext context, JsonElement item, decimal regularPrice)
        {
            var value = OpenCartJson.Dec(item, "price").GetValueOrDefault();
            var priority = OpenCartJson.Str(item, "priority")?.Trim();

            return string.Equals(priority, "C", StringComparison.OrdinalIgnoreCase)
                ? MoneyHelper.Round(Math.Max(decimal.Zero, regularPrice * (1.0m - value / 100m)))
                : await ToPrimaryAsync(context, value);
        }

        /// <summary>
        /// Gets the product specials and, optionally, the quantity discounts.
        /// </summary>
        /// <param name="context">The run's context.</param>
        /// <param name="json">The JSON Payload.</param>
        /// <param name="regularPrice">The product regular price.</param>
        /// <param name="discounts">if set to <c>true</c> the discounts will be included with the specials.</param>
        /// <returns>A task that represents the read result of prices to be added.</returns>
        protected async Task<IList<(string Key, OpenCartEntityType EntityType, int CustomerGroup, int MinQuantity, int Quantity, decimal Price, DateTime? StartUtc, DateTime? EndUtc)>>
            GetPriceItemsAsync(MigrationContext context, JsonElement json, decimal regularPrice, bool discounts)
        {
            var items = new List<(string Key, OpenCartEntityType EntityType, int CustomerGroup, int MinQuantity, int Quantity, decimal Price,
                DateTime? StartUtc, DateTime? EndUtc)>();

            foreach (var special in OpenCartJson.Arr(json, "product_specials"))
            {
                items.Add((SourceKeys.ProductSpecial(OpenCartJson.Long(special, "product_special_id").GetValueOrDefault()),
                    OpenCartEntityType.ProductSpecial,
                    OpenCartJson.Int(special, "customer_group_id").GetValueOrDefault(), 1,
                    OpenCartJson.Int(special, "quantity").GetValueOrDefault(),
                    await GetPriceAsync(context, special, regularPrice),
                    OpenCartJson.OcDate(special, "date_start", context.TimeZone),
                    OpenCartJson.OcDate(special, "date_end", context.TimeZone)));
            }

            if (!discounts)
                return items;

            foreach (var special in OpenCartJson.Arr(json, Fields.Discounts))
            {
                items.Add((SourceKeys.ProductDiscount(OpenCartJson.Long(special, "product_discount_id").GetValueOrDefault()),
                    OpenCartEntityType.ProductDiscount,
                    OpenCartJson.Int(special, "customer_group_id").GetValueOrDefault(),
                    Math.Max(1, OpenCartJson.Int(special, "minimum").GetValueOrDefault(1)),
                    OpenCartJson.Int(special, "quantity").GetValueOrDefault(),
                    await GetPriceAsync(context, special, regularPrice),
                    OpenCartJson.OcDate(special, "date_start", context.TimeZone),
                    OpenCartJson.OcDate(special, "date_end", context.TimeZone)));
            }

            return items;
        }

        /// <summary>
        /// Gets if the special is dated.
        /// </summary>
        /// <param name="startUtc">The start UTC.</param>
        /// <param name="endUtc">The end UTC.</param>
        /// <returns><c>true</c> if the special is dated; otherwise, <c>false</c>.</returns>
        protected static bool IsDated(DateTime? startUtc, DateTime? endUtc) => startUtc.HasValue || endUtc.HasValue;

        /// <summary>
        /// Gets if the product's own sale window is already over.
        /// </summary>
        /// <param name="map">The map to check.</param>
        /// <returns><c>true</c> if the sale's window is over otherwise, <c>false</c>.</returns>
        protected static bool HasExpiredSale(MigrationMap map)
        {
            if (string.IsNullOrEmpty(map?.ExtraJson))
                return false;

            try
            {
                var extra = OpenCartJson.Parse(map.ExtraJson);

                return extra.ValueKind == JsonValueKind.Object && OpenCartJson.TryGet(extra, "saleEnd", out var end)
                    && end.ValueKind == JsonValueKind.String
                    && DateTime.TryParse(end.GetString(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var endUtc)
                    && endUtc <= DateTime.UtcNow;
            }
            catch (JsonException)
            {
                return false;
            }
        }

        /// <summary>
        /// Applies an undated special of the default customer group as the product price.
        /// </summary>
        /// <param name="context">The run's context.</param>
        /// <param name="product">The product.</param>
        /// <param name="json">The JSON Payload.</param>
        /// <param name="regularPrice">The product's Regular price.</param>
        /// <returns>A task that represents the special applied key. The product's price is already set if special won.</returns>
        protected async Task<string> ApplySpecialPriceAsync(MigrationContext context, Product product, JsonElement json, decimal regularPrice)
        {
            if (context.Settings.SpecialsMode == SpecialsMode.TierPricesOnly)
                return null;

            var defaultGroupId = context.Source?.DefaultCustomerGroupId ?? 0;

            var (sKey, _, _, _, _, price, _, _) = (await GetPriceItemsAsync(context, json, regularPrice, false))
                .Where(item => item.CustomerGroup == defaultGroupId && !IsDated(item.StartUtc, item.EndUtc))
                .OrderBy(item => item.Quantity)
                .ThenBy(item => item.Price)
                .FirstOrDefault();

            if (string.IsNullOrEmpty(sKey))
                return null;

            product.Price = price;
            product.OldPrice = regularPrice > price ? regularPrice : decimal.Zero;

            return sKey;
        }
        #endregion
    }
}
