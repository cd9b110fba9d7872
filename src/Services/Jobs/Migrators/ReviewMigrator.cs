using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators;

/// <summary>
/// Migrates OpenCart product reviews. Review authors that match no OpenCart customer become
/// guest customers that are cached by normalised name, so they are shared across imports.
/// </summary>
public class ReviewMigrator : EntityMigratorBase
{
    protected readonly ICustomerService _customerService;
    protected readonly IProductReviewService _productReviewService;
    protected readonly IProductService _productService;
    protected readonly IRepository<ProductReview> _productReviewRepository;

    protected readonly HashSet<int> _touchedProducts = new();

    public ReviewMigrator(
        MigrationServices services,
        ICustomerService customerService,
        IProductReviewService productReviewService,
        IProductService productService,
        IRepository<ProductReview> productReviewRepository)
        : base(services)
    {
        _customerService = customerService;
        _productReviewService = productReviewService;
        _productService = productService;
        _productReviewRepository = productReviewRepository;
    }

    public override MigrationStepType StepType => MigrationStepType.Reviews;

    /// <summary>
    /// Re-averages the rating of every product a review was created or moved for, so the lists
    /// and the product page reflect the migrated reviews.
    /// </summary>
    protected async Task UpdateTotalsAsync(MigrationContext context)
    {
        foreach (var productId in _touchedProducts.ToList())
        {
            _touchedProducts.Remove(productId);

            var product = await _productService.GetProductByIdAsync(productId);
            if (product is null)
            {
                continue;
            }

            try
            {
                await _productReviewService.UpdateProductReviewTotalsAsync(product);
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                await WarnAsync(context, Plugin.ServiceTextApproveFailed + product.Name + Plugin.ServiceTextApproveFailed2 + exception.Message,
                    OpenCartEntityType.Product, null, product.Id);
            }
        }
    }

    public override async Task ExtractAsync(MigrationContext context)
    {
        await BeginExtractAsync(context);

        await ExtractPagedAsync(context, "review",
            OpenCartQueries.ReviewPage(!context.Settings.ImportUnapprovedReviews), "review_id", page =>
        {
            var rows = new List<MigrationStaging>();
            var order = context.Step.Extracted;

            foreach (var row in page)
            {
                var document = OpenCartJson.Put(new JsonObject(), row,
                    ("review_id", "review_id"),
                    ("product_id", "product_id"),
                    ("customer_id", "customer_id"),
                    ("author", "author"),
                    ("rating", "rating"),
                    ("text", "text"),
                    ("date_added", "date_added"),
                    ("date_modified", "date_modified"),
                    ("status", "status"));

                rows.Add(NewRow(context, OpenCartEntityType.Review, SourceKeys.Review(row.Long("review_id", 0L)),
                    null, order++, OpenCartJson.ToCompactJson(document)));
            }

            return Task.FromResult<IList<MigrationStaging>>(rows);
        });

        await EndExtractAsync(context);
    }

    public override async Task LoadAsync(MigrationContext context)
    {
        try
        {
            await LoadRootsAsync(context, new[] { OpenCartEntityType.Review }, OpenCartMigrationDefaults.LoadBatchReviews,
                async batch =>
                {
                    // Whatever the earlier batch created needs its rating re-averaged before this
                    // batch's reviews are written.
                    await UpdateTotalsAsync(context);

                    var lookups = batch.Select(row => row.SourceKey).ToList();
                    foreach (var item in batch)
                    {
                        var json = OpenCartJson.Parse(item.Json);
                        if (json.Long("product_id") > 0)
                        {
                            lookups.Add(SourceKeys.Product(json.Long("product_id")!.Value));
                        }
                        if (json.Long("customer_id") > 0)
                        {
                            lookups.Add(SourceKeys.Customer(json.Long("customer_id")!.Value));
                        }
                    }
                    await _services.MapService.GetManyAsync(context.StoreId, lookups);
                },
                (row, json) => LoadReviewAsync(context, row, json));
        }
        finally
        {
            await UpdateTotalsAsync(context);
        }
    }

    protected async Task<LoadResult> LoadReviewAsync(MigrationContext context, MigrationStaging row, JsonElement json)
    {
        var sourceProductId = json.Long("product_id") ?? 0L;
        var productId = sourceProductId > 0
            ? await _services.MapService.GetNopIdAsync(context.StoreId, SourceKeys.Product(sourceProductId))
            : 0;
        if (productId == 0)
        {
            return LoadResult.Skipped(Plugin.ServiceTextSkippedUnmappedProduct);
        }

        var by = OpenCartJson.OcDate(json, "date_modified", context.TimeZone);
        var sourceHash = TextHelper.GetHash(row.Json);

        var map = await _services.MapService.GetAsync(context.StoreId, row.SourceKey);
        var exists = map is not null ? await _productReviewService.GetProductReviewByIdAsync(map.NopEntityId) : null;
        if (exists is not null && !ShouldUpdate(context, map, by, sourceHash))
        {
            return LoadResult.Skipped(null, exists.Id);
        }

        var author = HtmlHelper.SingleLine(Decode(OpenCartJson.Str(json, "author")))?.Trim() ?? string.Empty;
        var text = Decode(OpenCartJson.Str(json, "text"))?.Trim() ?? string.Empty;

        var customer = await GetAuthorAsync(context, json, author);

        var isNew = exists is null;
        exists ??= new ProductReview
        {
            HelpfulYesTotal = 0,
            HelpfulNoTotal = 0,
            ReplyText = null,
            CustomerNotifiedOfReply = false
        };

        if (!isNew && exists.ProductId != productId)
        {
            _touchedProducts.Add(exists.ProductId);
        }

        exists.CustomerId = customer.Id;
        exists.ProductId = productId;
        exists.StoreId = context.StoreId;
        exists.IsApproved = OpenCartJson.Bool(json, "status");
        exists.Title = GetTitle(text, author);
        exists.ReviewText = text;
        exists.Rating = Math.Clamp(OpenCartJson.Int(json, "rating") ?? 5, 1, 5);
        exists.CreatedOnUtc = OpenCartJson.OcDate(json, "date_added", context.TimeZone) ?? DateTime.UtcNow;

        if (isNew)
        {
            await _productReviewRepository.InsertAsync(exists);
            await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.Review, row.SourceKey,
                MigrationMapKinds.Review, exists.Id, context.Run.Id, true,
                parentNopEntityId: productId, contentHash: string.Empty);
        }
        else
        {
            await _productReviewRepository.UpdateAsync(exists);
        }

        _touchedProducts.Add(productId);

        var map_ = new JsonObject
        {
            ["author"] = author,
            ["status"] = OpenCartJson.Bool(json, "status")
        };
        await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.Review, row.SourceKey,
            MigrationMapKinds.Review, exists.Id, context.Run.Id, map?.CreatedByPlugin ?? true, parentNopEntityId: productId,
            sourceModifiedUtc: by, contentHash: sourceHash, extraJson: map_.ToJsonString());

        return isNew ? LoadResult.Inserted(exists.Id) : LoadResult.Updated(exists.Id);
    }

    /// <summary>
    /// Finds the customer a review belongs to. A known OpenCart customer is simply relinked; a
    /// reviewer with no account becomes a guest customer, remembered by its normalised name.
    /// </summary>
    protected async Task<Customer> GetAuthorAsync(MigrationContext context, JsonElement json, string author)
    {
        var customerId = json.Long("customer_id") ?? 0L;
        if (customerId > 0)
        {
            var mappedCustomerId = await _services.MapService.GetNopIdAsync(context.StoreId, SourceKeys.Customer(customerId));
            var linked = mappedCustomerId > 0 ? await _customerService.GetCustomerByIdAsync(mappedCustomerId) : null;
            if (linked is { Deleted: false })
            {
                return linked;
            }
        }

        var key = SourceKeys.ReviewAuthor(author);

        var map = await _services.MapService.GetAsync(context.StoreId, key);
        var cached = map is not null ? await _customerService.GetCustomerByIdAsync(map.NopEntityId) : null;
        if (cached is { Deleted: false })
        {
            return cached;
        }

        var (firstName, lastName) = NameHelper.Split(author);

        var customer = await _customerService.InsertGuestCustomerAsync();
        customer.FirstName = CommonHelper.EnsureMaximumLength(firstName, 1000);
        customer.LastName = CommonHelper.EnsureMaximumLength(lastName, 1000);
        customer.RegisteredInStoreId = context.StoreId;
        customer.CreatedOnUtc = OpenCartJson.OcDate(json, "date_added", context.TimeZone) ?? DateTime.UtcNow;
        customer.LastActivityDateUtc = customer.CreatedOnUtc;

        customer.AdminComment = Plugin.ServiceTextCreatedFromOpenCart + (string.IsNullOrEmpty(author) ? string.Empty : Plugin.ServiceTextReviewAuthor + author);

        await _customerService.UpdateCustomerAsync(customer);

        await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.ReviewAuthor, key, MigrationMapKinds.ReviewCustomer,
            customer.Id, context.Run.Id, true, keyword: CommonHelper.EnsureMaximumLength(author ?? string.Empty, 400));

        return customer;
    }

    /// <summary>
    /// A nop review has no separate title, so one is derived from the start of the text. Only a
    /// review with no text at all falls back to the reviewer's name.
    /// </summary>
    protected static string GetTitle(string text, string author)
    {
        var first = HtmlHelper.SingleLine(text);
        if (string.IsNullOrWhiteSpace(first))
        {
            return CommonHelper.EnsureMaximumLength(Plugin.ServiceText34 + (string.IsNullOrWhiteSpace(author) ? Plugin.ServiceText38 : author),
                OpenCartMigrationDefaults.ReviewTitleLength);
        }

        return first.Length > OpenCartMigrationDefaults.ReviewTitleLength
            ? HtmlHelper.Truncate(first, OpenCartMigrationDefaults.ReviewTitleLength - 3)
            : first;
    }
}
