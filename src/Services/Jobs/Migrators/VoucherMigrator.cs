using System;
using System.Text.Json;
using System.Text.Json.Nodes;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Orders;
using Nop.Services.Orders;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators;

/// <summary>
/// Migrates OpenCart gift vouchers to nopCommerce gift cards.
/// </summary>
public class VoucherMigrator(MigrationServices services, IGiftCardService giftCardService) : EntityMigratorBase(services)
{
    protected readonly IGiftCardService _giftCardService = giftCardService;

    /// <summary>
    /// Returns whether voucher usages are replayed while importing orders.
    /// </summary>
    protected static bool IsUsageRecorded(MigrationContext context)
    {
        var settings = context.Settings;
        return settings.ImportOrders && settings.RecordVoucherUsage && settings is { OrdersFromDateUtc: null, OrdersToDateUtc: null };
    }

    /// <summary>
    /// Returns a coupon code free in nopCommerce.
    /// </summary>
    protected async Task<string> GetUniqueCodeAsync(MigrationContext context, MigrationStaging row, string code, long voucherId)
    {
        code = CommonHelper.EnsureMaximumLength(code, 100);

        if ((await _giftCardService.GetAllGiftCardsAsync(giftCardCouponCode: code, pageSize: 1)).TotalCount == 0)
            return code;

        var suffix = $"-{voucherId}";
        var unique = CommonHelper.EnsureMaximumLength(code, 100 - suffix.Length) + suffix;
        await WarnAsync(context, $"Gift card code '{code}' already exists. Voucher {voucherId} uses '{unique}'.", OpenCartEntityType.Voucher, row.SourceKey);
        return unique;
    }

    public override MigrationStepType StepType => MigrationStepType.Vouchers;

    public override async Task ExtractAsync(MigrationContext context)
    {
        await BeginExtractAsync(context);

        await ExtractPagedAsync(context, "voucher", OpenCartQueries.VoucherPage, "voucher_id", async page =>
        {
            var ids = page.Select(row => row.Long("voucher_id")).ToList();

            //the redeemed amount is the sum of the history entries
            var amounts = context.Schema.HasVoucherHistory
                ? (await ChildrenAsync(context, OpenCartQueries.VoucherUsage, ids)).GroupBy(row => row.Long("voucher_id"))
                .ToDictionary(group => group.Key, group => group.Sum(row => row.Dec("used")))
                : new Dictionary<long, decimal>();

            var rows = new List<MigrationStaging>();
            var order = context.Step.Extracted;

            foreach (var row in page)
            {
                var id = row.Long("voucher_id");

                var entity = OpenCartJson.Put(new JsonObject(), row,
                    ("id", "voucher_id"), ("order", "order_id"), ("code", "code"), ("senderName", "from_name"),
                    ("senderEmail", "from_email"), ("recipientName", "to_name"), ("recipientEmail", "to_email"),
                    ("themeId", "voucher_theme_id"), ("message", "message"), ("amount", "amount"), ("date_added", "date_added"),
                    ("statusId", "order_status_id"), ("themeName", "voucher_theme_name"));
                entity["disabled"] = row.Int("status", 1) == 0;

                entity["redeemed"] = amounts.TryGetValue(id, out var redeemed) ? redeemed : 0;

                rows.Add(NewRow(context, OpenCartEntityType.Voucher, SourceKeys.Voucher(id), null, order++, OpenCartJson.ToCompactJson(entity)));
            }

            return rows;
        });

        await EndExtractAsync(context);
    }

    public override async Task LoadAsync(MigrationContext context)
    {
        if (!IsUsageRecorded(context))
            await WarnOnceAsync(context, "oc_voucher", "Gift cards are created with their original balance and no usage is recorded. Remaining balances and redemptions reflect `oc_voucher`.");

        await LoadRootsAsync(context, [OpenCartEntityType.Voucher], OpenCartMigrationDefaults.LoadBatchDefault, async batch =>
        {
            await _services.MapService.GetManyAsync(context.StoreId, batch.Select(row => row.SourceKey));
        }, (row, json) => LoadVoucherAsync(context, row, json));
    }

    /// <summary>
    /// Inserts or updates a gift card.
    /// </summary>
    protected async Task<LoadResult> LoadVoucherAsync(MigrationContext context, MigrationStaging row, JsonElement json)
    {
        if (IsCurrencyBlocked(context))
            return LoadResult.Skipped("Blocked by a currency conversion failure.");

        var sourceId = OpenCartJson.Long(json, "id") ?? SourceKeys.Parse(row.SourceKey).Id;
        var code = OpenCartJson.Str(json, "code")?.Trim();

        if (string.IsNullOrEmpty(code))
            return LoadResult.Skipped("Voucher has no code.");

        var hash = TextHelper.GetHash(row.Json);
        var map = await _services.MapService.GetAsync(context.StoreId, row.SourceKey);
        var giftCard = map is null ? null : await _giftCardService.GetGiftCardByIdAsync(map.NopEntityId);

        if (giftCard is not null && !ShouldUpdate(context, map!, null, hash))
            return LoadResult.Skipped(null, giftCard.Id);

        var amount = OpenCartJson.Dec(json, "amount") ?? 0;
        var redeemed = OpenCartJson.Dec(json, "redeemed") ?? 0;
        var orderId = OpenCartJson.Long(json, "order") ?? 0;
        var balanceApplied = giftCard is null ? !IsUsageRecorded(context) : ReadExtraBool(map!, "usageRecorded");

        //a voucher without an order is valid, otherwise once its order reached a complete status
        var statusId = OpenCartJson.Int(json, "statusId") ?? 0;

        var activated = orderId == 0 || statusId > 0 && context.Source?.CompleteStatusIds.Contains(statusId) == true;

        if (!activated && OpenCartJson.Bool(json, "disabled"))
            await WarnAsync(context, $"Gift card '{code}' (order {orderId}) is disabled in OpenCart but nopCommerce has no such flag. It is still usable until it runs out, so it is imported as inactive.", OpenCartEntityType.Voucher, row.SourceKey);

        var lines = string.Join(Environment.NewLine,
            new[] { EntityMigratorBase.Decode(OpenCartJson.Str(json, "message"))?.Trim(),
                $"OpenCart voucher {sourceId}, order {orderId}, theme {OpenCartJson.Int(json, "themeId") ?? 0}, amount {MoneyHelper.Format(amount, context.Source?.DefaultCurrencyCode)}"
                + (redeemed != 0 ? $", redeemed {MoneyHelper.Format(Math.Abs(redeemed), context.Source?.DefaultCurrencyCode)}" : string.Empty) }
                .Where(text => !string.IsNullOrWhiteSpace(text)));

        var isNew = giftCard is null;

        //when usages are replayed, the original amount is loaded and the import subtracts each of them
        if (giftCard is null)
        {
            giftCard = new GiftCard
            {
                GiftCardCouponCode = await GetUniqueCodeAsync(context, row, code, sourceId),
                CreatedOnUtc = OpenCartJson.OcDate(json, "date_added", context.TimeZone) ?? DateTime.UtcNow,
                PurchasedWithOrderItemId = null,
                IsRecipientNotified = false
            };
        }

        giftCard.GiftCardType = GiftCardType.Virtual;
        giftCard.Amount = await ToPrimaryAsync(context, balanceApplied ? Math.Max(0, amount + redeemed) : amount);
        giftCard.IsGiftCardActivated = !OpenCartJson.Bool(json, "disabled") && amount + redeemed > 0 && activated;
        giftCard.RecipientName = CommonHelper.EnsureMaximumLength(HtmlHelper.SingleLine(EntityMigratorBase.Decode(OpenCartJson.Str(json, "recipientName"))), 1000);
        giftCard.RecipientEmail = CommonHelper.EnsureMaximumLength(OpenCartJson.Str(json, "recipientEmail")?.Trim(), 1000);
        giftCard.SenderName = CommonHelper.EnsureMaximumLength(HtmlHelper.SingleLine(EntityMigratorBase.Decode(OpenCartJson.Str(json, "senderName"))), 1000);
        giftCard.SenderEmail = CommonHelper.EnsureMaximumLength(OpenCartJson.Str(json, "senderEmail")?.Trim(), 1000);
        giftCard.Message = lines;

        if (isNew)
        {
            await _giftCardService.InsertGiftCardAsync(giftCard);
            await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.Voucher, row.SourceKey, "GiftCard", giftCard.Id, context.Run.Id, true, giftCard.GiftCardCouponCode, contentHash: string.Empty);
        }
        else
        {
            await _giftCardService.UpdateGiftCardAsync(giftCard);
        }

        var extra = new JsonObject { ["code"] = code, ["amount"] = amount, ["redeemed"] = redeemed, ["order"] = orderId, ["currencyCode"] = context.Source?.DefaultCurrencyCode, ["usageRecorded"] = balanceApplied };
        await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.Voucher, row.SourceKey, "GiftCard", giftCard.Id, context.Run.Id, map?.CreatedByPlugin ?? true, giftCard.GiftCardCouponCode, contentHash: hash, extraJson: extra.ToJsonString());

        return isNew ? LoadResult.Inserted(giftCard.Id) : LoadResult.Updated(giftCard.Id);
    }
}
