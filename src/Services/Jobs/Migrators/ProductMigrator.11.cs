using System.Text.Json;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Nop.Core;
using Nop.Data;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators;

public partial class ProductMigrator : EntityMigratorBase
{
    public override Task PostLoadAsync(MigrationContext context) => BackfillReciprocalRelatedAsync(context);

    /// <summary>
    /// Backfill pass for related-product links. Walks this run's staged product rows and, for each
    /// product that was actually migrated, links it to its related products that also exist in nop.
    /// When variants are imported as separate products and the source schema has product masters,
    /// the variant and its master are linked to each other as well. Only products already present
    /// in nop are touched; nothing is created here.
    /// </summary>
    public async Task BackfillReciprocalRelatedAsync(MigrationContext context)
    {
        var settings = context.Settings;
        var importRelated = settings.ImportRelatedProducts;
        var linkVariantMasters = settings.VariantMode == VariantMode.SeparateProducts
            && (context.Schema?.HasProductMaster ?? false);

        if (!importRelated && !linkVariantMasters)
            return;

        var addedTotal = 0;
        var lastId = 0;

        while (true)
        {
            await CheckRequestsAsync(context);

            var rows = await _services.StagingService.GetBatchAsync(
                context.Run.Id,
                MigrationStepType.Products,
                [OpenCartEntityType.Product],
                lastId,
                500);

            if (!rows.Any())
                break;

            lastId = rows[^1].Id;
            var docs = rows.Select(row => (row, doc: OpenCartJson.Parse(row.Json))).ToList();
            var keys = docs.SelectMany(document => new[]
            {
                document.row.SourceKey,
                SourceKeys.Product(OpenCartJson.Long(document.doc, SourceJsonPaths.ProductId) ?? 0)
            }.Concat(OpenCartJson.Ids(document.doc, SourceJsonPaths.RelatedProductIds).Select(SourceKeys.Product)));
            await _services.MapService.GetManyAsync(context.StoreId, keys);

            foreach (var (row, doc) in docs)
            {
                var nopId = await _services.MapService.GetNopIdAsync(context.StoreId, row.SourceKey);
                if (nopId == 0)
                    continue;

                var targets = new List<int>();

                if (importRelated)
                {
                    foreach (var relatedId in OpenCartJson.Ids(doc, SourceJsonPaths.RelatedProductIds))
                    {
                        var relatedNop = await _services.MapService.GetNopIdAsync(context.StoreId, SourceKeys.Product(relatedId));
                        if (relatedNop > 0 && relatedNop != nopId && !targets.Contains(relatedNop))
                            targets.Add(relatedNop);
                    }
                }

                var masterId = OpenCartJson.Long(doc, SourceJsonPaths.MasterId) ?? 0;
                var masterNop = linkVariantMasters && masterId > 0
                    ? await _services.MapService.GetNopIdAsync(context.StoreId, SourceKeys.Product(masterId))
                    : 0;

                if (masterNop > 0 && masterNop != nopId && !targets.Contains(masterNop))
                    targets.Add(masterNop);

                if (targets.Any())
                    addedTotal += await AddRelatedProductsAsync(nopId, targets);

                if (masterNop > 0 && masterNop != nopId)
                    addedTotal += await AddRelatedProductsAsync(masterNop, new List<int> { nopId });
            }
        }

        if (addedTotal > 0)
            await LogAsync(context, MigrationLogLevel.Info, $"{addedTotal} related-product links backfilled onto nop products.");
    }
}
