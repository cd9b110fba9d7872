using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Nop.Core;
using Nop.Core.Domain.Discounts;
using Nop.Services.Catalog;
using Nop.Services.Discounts;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators;

/// <summary>
/// Migrates OpenCart store coupons (<c>oc_coupon</c>) to nopCommerce discounts, including free shipping.
/// </summary>
/// <remarks>
/// A coupon that also grants free shipping becomes two discounts: the base discount and a paired shipping discount at
/// 100 percent, tracked under its own <c>CouponShipping</c> source key. A coupon with free shipping and no amount becomes
/// only the shipping discount.
/// </remarks>
public class CouponMigrator : EntityMigratorBase
{
    #region Fields

    protected readonly ICategoryService _categoryService;
    protected readonly IDiscountService _discountService;
    protected readonly IProductService _productService;

    #endregion

    #region Ctor

    public CouponMigrator(MigrationServices services,
        ICategoryService categoryService,
        IDiscountService discountService,
        IProductService productService)
        : base(services)
    {
        _categoryService = categoryService;
        _discountService = discountService;
        _productService = productService;
    }

    #endregion

    #region Helpers

    protected static int ParseUses(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return 0;

        return decimal.TryParse(value.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out var number) && number > 0
            ? (int)Math.Min(int.MaxValue, Math.Floor(number))
            : 0;
    }

    /// <summary>
    /// Builds the admin comment carried onto the discount: what the OpenCart coupon looked like.
    /// </summary>
    protected static string Describe(JsonElement coupon, decimal minimumTotal)
    {
        var result = new StringBuilder();

        result.AppendLine($"{OpenCartJson.Long(coupon, "coupon_id")} - {Decode(OpenCartJson.Str(coupon, "name"))} - code {OpenCartJson.Str(coupon, "code")}");

        if (minimumTotal > 0)
            result.AppendLine($"Minimum order {minimumTotal.ToString("0.00", CultureInfo.InvariantCulture)}.");

        if (OpenCartJson.Bool(coupon, "logged"))
            result.AppendLine("Customers must be logged in to use this coupon.");

        var usesTotal = ParseUses(OpenCartJson.Str(coupon, "uses_total"));
        var restrictions = OpenCartJson.Int(coupon, "uses_customer") ?? 0;

        if (usesTotal > 0)
            result.AppendLine(restrictions > 0 ? $"Redeemed {usesTotal} times overall." : $"Redeemed {usesTotal} time(s) overall.");

        if (restrictions > 0)
            result.AppendLine($"Usage per customer limited to {restrictions}.");

        var hasList = OpenCartJson.Ids(coupon, "category_ids").Any() || OpenCartJson.Ids(coupon, "product_ids").Any();

        if (hasList && IsFixedRestricted(coupon))
            result.AppendLine("This coupon also applies to exact matching only using the fixed amount tier; that marker was not recreated automatically.");

        if (OpenCartJson.Bool(coupon, "shipping"))
            result.AppendLine(hasList ? "This coupon also grants free shipping when its selection condition is met." : "This coupon grants free shipping.");

        return result.ToString().TrimEnd();
    }

    /// <summary>
    /// Whether the coupon carries the fixed-amount restriction that is not recreated on the discount.
    /// </summary>
    protected static bool IsFixedRestricted(JsonElement coupon)
    {
        if (!string.Equals(OpenCartJson.Str(coupon, "type")?.Trim(), "F", StringComparison.OrdinalIgnoreCase))
            return false;

        return OpenCartJson.Dec(coupon, "discount") > 0 && (OpenCartJson.Ids(coupon, "category_ids").Any() || OpenCartJson.Ids(coupon, "product_ids").Any());
    }

    /// <summary>
    /// Copies the redemption limitation onto the discount.
    /// </summary>
    protected static void SetLimitation(Discount discount, JsonElement coupon)
    {
        var restrictions = OpenCartJson.Int(coupon, "uses_customer") ?? 0;
        var usesTotal = ParseUses(OpenCartJson.Str(coupon, "uses_total"));

        if (restrictions > 0)
        {
            discount.DiscountLimitation = DiscountLimitationType.NTimesPerCustomer;
            discount.LimitationTimes = restrictions;
        }
        else if (usesTotal > 0)
        {
            discount.DiscountLimitation = DiscountLimitationType.NTimesOnly;
            discount.LimitationTimes = usesTotal;
        }
        else
        {
            discount.DiscountLimitation = DiscountLimitationType.Unlimited;
            discount.LimitationTimes = 0;
        }
    }

    /// <summary>
    /// Sets a discount's amount fields for its shape and saves it.
    /// </summary>
    protected async Task<(Discount discount, bool created, MigrationMap? map)> SaveDiscountAsync(MigrationContext context,
        string key, JsonElement coupon, bool shipping, decimal minimumTotal)
    {
        var code = OpenCartJson.Str(coupon, "code")?.Trim() ?? string.Empty;

        // Many OpenCart coupons reuse the same description for different codes, so the code is added to the name
        // to keep the discount names distinct.
        var name = HtmlHelper.SingleLine(Decode(OpenCartJson.Str(coupon, "name")));

        name = string.IsNullOrWhiteSpace(name) || string.Equals(name, code, StringComparison.OrdinalIgnoreCase)
            ? code
            : $"{name} ({code})";

        var map = await _services.MapService.GetAsync(context.StoreId, key);
        var discount = map is null ? null : await _discountService.GetDiscountByIdAsync(map.NopEntityId);
        var isNew = discount is null;

        discount ??= new Discount();

        discount.Name = CommonHelper.EnsureMaximumLength(shipping ? name + " - Free shipping" : name, 200);

        discount.RequiresCouponCode = true;
        discount.CouponCode = CommonHelper.EnsureMaximumLength(code, 100);
        discount.AdminComment = Describe(coupon, minimumTotal);

        discount.StartDateUtc = OpenCartJson.OcDate(coupon, "date_start", context.TimeZone);
        discount.EndDateUtc = OpenCartJson.OcDate(coupon, "date_end", context.TimeZone);
        discount.IsActive = OpenCartJson.Bool(coupon, "status");
        discount.IsCumulative = false;
        discount.MaximumDiscountAmount = null;
        discount.MaximumDiscountedQuantity = null;
        discount.VendorId = null;

        SetLimitation(discount, coupon);

        if (shipping)
        {
            // The free-shipping coupon applies to shipping and always discounts it at 100 percent, regardless of
            // the base coupon's own amount.
            discount.DiscountType = DiscountType.AssignedToShipping;
            discount.UsePercentage = true;
            discount.DiscountPercentage = 100;
            discount.DiscountAmount = 0;
            discount.AppliedToSubCategories = false;
        }
        else
        {
            var category = OpenCartJson.Ids(coupon, "category_ids").Any() && !IsFixedRestricted(coupon);
            var product = OpenCartJson.Ids(coupon, "product_ids").Any() && !IsFixedRestricted(coupon);

            discount.DiscountType = category
                ? DiscountType.AssignedToCategories
                : product
                    ? DiscountType.AssignedToSkus
                    : DiscountType.AssignedToOrderSubTotal;

            discount.AppliedToSubCategories = category;

            // A percentage coupon keeps its rate; a fixed amount is converted into the primary currency.
            var amount = OpenCartJson.Dec(coupon, "discount") ?? 0;

            if (string.Equals(OpenCartJson.Str(coupon, "type")?.Trim(), "P", StringComparison.OrdinalIgnoreCase))
            {
                discount.UsePercentage = true;
                discount.DiscountPercentage = Math.Round(amount, 4);
                discount.DiscountAmount = 0;
            }
            else
            {
                discount.UsePercentage = false;
                discount.DiscountAmount = await ToPrimaryAsync(context, amount);
                discount.DiscountPercentage = 0;
            }
        }

        if (isNew)
        {
            await _discountService.InsertDiscountAsync(discount);

            await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.Coupon, key, "Discount",
                discount.Id, context.Run.Id, true, code, 0, null, string.Empty);
        }
        else
            await _discountService.UpdateDiscountAsync(discount!);

        return (discount, isNew, map);
    }

    /// <summary>
    /// Writes the category or product selections OpenCart stored as related rows onto a discount the nopCommerce object model holds as a collection.
    /// </summary>
    protected async Task<int> SaveAppliedToAsync(MigrationContext context, Discount discount, JsonElement coupon)
    {
        var missing = 0;

        if (discount.DiscountType == DiscountType.AssignedToCategories)
            foreach (var id in OpenCartJson.Ids(coupon, "category_ids").Distinct())
            {
                var nopId = await _services.MapService.GetNopIdAsync(context.StoreId, SourceKeys.Category(id));

                // An unmapped selection counts as missing.
                if (nopId == 0)
                    missing++;
                else if (await _categoryService.GetDiscountAppliedToCategoryAsync(nopId, discount.Id) is null)
                    await _categoryService.InsertDiscountCategoryMappingAsync(new DiscountCategoryMapping
                    {
                        DiscountId = discount.Id,
                        EntityId = nopId
                    });
            }
        else if (discount.DiscountType == DiscountType.AssignedToSkus)
            foreach (var id in OpenCartJson.Ids(coupon, "product_ids").Distinct())
            {
                var nopId = await _services.MapService.GetNopIdAsync(context.StoreId, SourceKeys.Product(id));

                if (nopId == 0)
                    missing++;
                else if (await _productService.GetDiscountAppliedToProductAsync(nopId, discount.Id) is null)
                    await _productService.InsertDiscountProductMappingAsync(new DiscountProductMapping
                    {
                        DiscountId = discount.Id,
                        EntityId = nopId
                    });
            }

        return missing;
    }

    /// <summary>
    /// Loads one staged coupon into a nopCommerce discount, with its paired free-shipping discount where needed.
    /// </summary>
    protected async Task<LoadResult> LoadCouponAsync(MigrationContext context, MigrationStaging row, JsonElement json)
    {
        var couponId = OpenCartJson.Long(json, "coupon_id") is { } id ? id : SourceKeys.Parse(row.SourceKey).Id;

        var code = OpenCartJson.Str(json, "code")?.Trim();

        if (string.IsNullOrEmpty(code))
            return LoadResult.Skipped("NoCode");

        var fixedAmount = string.Equals(OpenCartJson.Str(json, "type")?.Trim(), "F", StringComparison.OrdinalIgnoreCase);
        var value = OpenCartJson.Dec(json, "discount") ?? 0;
        var freeShipping = OpenCartJson.Bool(json, "shipping");

        var altersAmount = (fixedAmount && value > 0)
            || (OpenCartJson.Dec(json, "total") ?? 0) > 0;

        if (altersAmount && IsCurrencyBlocked(context))
            return LoadResult.Skipped("CurrencyMissing");

        var hash = TextHelper.GetHash(row.Json);
        var existing = await _services.MapService.GetAsync(context.StoreId, row.SourceKey);

        if (existing is not null && await _discountService.GetDiscountByIdAsync(existing.NopEntityId) is not null
            && !ShouldUpdate(context, existing, null, hash))
            return LoadResult.Skipped(null, existing.NopEntityId);

        // A longer code is truncated to fit the column, so it is reported.
        if (code.Length > 100)
            await WarnAsync(context, $"Coupon code '{code}' exceeds 100 characters and was truncated.", OpenCartEntityType.Coupon, row.SourceKey);

        if (IsFixedRestricted(json))
            await WarnAsync(context, $"Coupon '{code}' also applies to exact matching only - OpenCart's fixed-amount tier, which nopCommerce cannot replicate; recreate the behaviour with a coupon rule or an assigned category if it is needed.", OpenCartEntityType.Coupon, row.SourceKey);
        else if (OpenCartJson.Ids(json, "category_ids").Any() && OpenCartJson.Ids(json, "product_ids").Any())
            await WarnAsync(context, $"Coupon '{code}' has specified categories and specified products; OpenCart matches either list, while nopCommerce has no admin discount shape that can hold both.", OpenCartEntityType.Coupon, row.SourceKey);

        var minimumTotal = await ToPrimaryAsync(context, OpenCartJson.Dec(json, "total") ?? 0);
        var shippingOnly = freeShipping && value <= 0;

        var (discount, created, _) = await SaveDiscountAsync(context, row.SourceKey, json, shippingOnly, minimumTotal);

        var missing = shippingOnly
            ? 0
            : await SaveAppliedToAsync(context, discount, json);

        if (missing > 0)
            await WarnAsync(context, $"Coupon '{code}' references {missing} category/product(s) that were not migrated; the restriction may not match as intended.", OpenCartEntityType.Coupon, row.SourceKey, discount.Id);

        // -- Free shipping, as a second nopCommerce coupon with the same code.
        if (freeShipping && !shippingOnly)
        {
            var shippingKey = SourceKeys.CouponShipping(couponId);

            var (shippingDiscount, _, shippingMap) = await SaveDiscountAsync(context, shippingKey, json, true, minimumTotal);

            await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.Coupon, shippingKey, "Discount",
                shippingDiscount.Id, context.Run.Id, shippingMap?.CreatedByPlugin ?? true, code, 0, null, hash);
        }
        else
        {
            var shippingMap = await _services.MapService.GetAsync(context.StoreId, SourceKeys.CouponShipping(couponId));
            var shippingDiscount = shippingMap is null ? null : await _discountService.GetDiscountByIdAsync(shippingMap.NopEntityId);

            if (shippingDiscount?.IsActive == true)
            {
                shippingDiscount.IsActive = false;
                await _discountService.UpdateDiscountAsync(shippingDiscount);
            }
        }

        var migrationDetail = new JsonObject
        {
            ["type"] = OpenCartJson.Str(json, "type"),
            ["discount"] = value,
            ["shipping"] = freeShipping,
        };

        migrationDetail["total"] = OpenCartJson.Dec(json, "total") ?? 0;

        await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.Coupon, row.SourceKey,
            "Discount", discount.Id, context.Run.Id, existing?.CreatedByPlugin ?? true,
            code, 0, null, hash, migrationDetail.ToJsonString());

        return created ? LoadResult.Inserted(discount.Id) : LoadResult.Updated(discount.Id);
    }

    #endregion

    #region Overrides

    public override MigrationStepType StepType => MigrationStepType.Coupons;

    public override async Task ExtractAsync(MigrationContext context)
    {
        await BeginExtractAsync(context);

        var schema = context.Schema;

        await ExtractPagedAsync(context, "coupon", OpenCartQueries.CouponPage, "coupon_id", async page =>
        {
            var ids = page.Select(row => row.Long("coupon_id")).ToList();

            var products = schema.HasTable("coupon_product")
                ? (await ChildrenAsync(context, OpenCartQueries.CouponProducts, ids)).ToLookup(row => row.Long("coupon_id"))
                : Array.Empty<OpenCartRow>().ToLookup(row => row.Long("product_id"));

            var categories = schema.HasTable("coupon_category")
                ? (await ChildrenAsync(context, OpenCartQueries.CouponCategories, ids)).ToLookup(row => row.Long("coupon_id"))
                : Array.Empty<OpenCartRow>().ToLookup(row => row.Long("category_id"));

            var rows = new List<MigrationStaging>();
            var position = context.Step.Extracted;

            foreach (var row in page)
            {
                var couponId = row.Long("coupon_id");

                var detail = OpenCartJson.Put(new JsonObject(), row,
                    ("coupon_id", "coupon_id"), ("code", "code"), ("name", "name"), ("type", "type"),
                    ("discount", "discount"), ("total", "total"), ("logged", "logged"), ("shipping", "shipping"),
                    ("date_start", "date_start"), ("date_end", "date_end"),
                    ("uses_total", "uses_total"), ("uses_customer", "uses_customer"),
                    ("status", "status"), ("date_added", "date_added"));

                var couponProducts = new JsonArray();

                foreach (var related in products[couponId])
                    couponProducts.Add(related.Long("product_id"));

                detail["product_ids"] = couponProducts;

                var couponCategories = new JsonArray();

                foreach (var related in categories[couponId])
                    couponCategories.Add(related.Long("category_id"));

                detail["category_ids"] = couponCategories;

                rows.Add(NewRow(context, OpenCartEntityType.Coupon, SourceKeys.Coupon(couponId), null, position++,
                    OpenCartJson.ToCompactJson(detail)));
            }

            return rows;
        });

        await EndExtractAsync(context);
    }

    public override async Task LoadAsync(MigrationContext context)
    {
        await WarnOnceAsync(context, "Restriction", "Each over-redeemed code kept its full remaining balance, which nopCommerce calls unlimited; see the Restriction marker coupons instead.");

        await LoadRootsAsync(context, new[] { OpenCartEntityType.Coupon }, OpenCartMigrationDefaults.LoadBatchDefault, async batch =>
        {
            await _services.MapService.GetManyAsync(context.StoreId, batch.Select(row => row.SourceKey)
                .Concat(batch.Select(row => SourceKeys.CouponShipping(SourceKeys.Parse(row.SourceKey).Id))));
        }, (row, json) => LoadCouponAsync(context, row, json));
    }

    #endregion
}
