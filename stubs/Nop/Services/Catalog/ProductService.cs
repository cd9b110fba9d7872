// Stand-in for nopCommerce's product services (Nop.Services.Catalog): only what the plug-in calls.
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Discounts;
using Nop.Data;
namespace Nop.Services.Catalog;

public interface IProductService
{
    Task DeleteProductAsync(Product product);
    Task InsertProductAsync(Product product);
    Task UpdateProductAsync(Product product);
    Task<Product> GetProductByIdAsync(int productId);
    Task<Product> GetProductBySkuAsync(string sku);
    Task AdjustInventoryAsync(Product product, int quantityToChange, string attributesXml = "", string message = "");
    Task AddStockQuantityHistoryEntryAsync(Product product, int quantityAdjustment, int stockQuantity,
        int warehouseId = 0, string message = "", int? combinationId = null);
    Task DeleteProductPictureAsync(ProductPicture productPicture);
    Task InsertProductPictureAsync(ProductPicture productPicture);
    Task UpdateProductPictureAsync(ProductPicture productPicture);
    Task<IList<ProductPicture>> GetProductPicturesByProductIdAsync(int productId);
    Task InsertRelatedProductAsync(RelatedProduct relatedProduct);
    Task<IList<RelatedProduct>> GetRelatedProductsByProductId1Async(int productId1, bool showHidden = false);
    RelatedProduct FindRelatedProduct(IList<RelatedProduct> source, int productId1, int productId2);
    Task DeleteTierPriceAsync(TierPrice tierPrice);
    Task InsertTierPriceAsync(TierPrice tierPrice);
    Task UpdateTierPriceAsync(TierPrice tierPrice);
    Task<TierPrice> GetTierPriceByIdAsync(int tierPriceId);
    Task<IList<TierPrice>> GetTierPricesByProductAsync(int productId);
    Task InsertDiscountProductMappingAsync(DiscountProductMapping discountProductMapping);
    Task<DiscountProductMapping> GetDiscountAppliedToProductAsync(int productId, int discountId);
}

public interface IProductTemplateService
{
    Task<IList<ProductTemplate>> GetAllProductTemplatesAsync();
}

public interface IProductTagService
{
    Task<IList<ProductTag>> GetAllProductTagsByProductIdAsync(int productId);
    Task UpdateProductTagsAsync(Product product, string[] productTags);
}

public interface IProductReviewService
{
    Task DeleteProductReviewAsync(ProductReview productReview);
    Task<ProductReview> GetProductReviewByIdAsync(int productReviewId);
    Task UpdateProductReviewTotalsAsync(Product product);
}

public class ProductService(IRepository<Product> productRepository, IRepository<ProductPicture> productPictureRepository,
    IRepository<RelatedProduct> relatedProductRepository, IRepository<TierPrice> tierPriceRepository,
    IRepository<DiscountProductMapping> discountProductMappingRepository, IRepository<StockQuantityHistory> stockQuantityHistoryRepository,
    IProductAttributeParser productAttributeParser, IProductAttributeService productAttributeService) : IProductService
{
    public Task DeleteProductAsync(Product product)
    {
        product.Deleted = true;
        return productRepository.UpdateAsync(product);
    }

    public Task InsertProductAsync(Product product) => productRepository.InsertAsync(product);

    public Task UpdateProductAsync(Product product) => productRepository.UpdateAsync(product);

    public Task<Product> GetProductByIdAsync(int productId) => productRepository.GetByIdAsync(productId);

    // Lowest Id of the not deleted products with exactly this SKU.
    public Task<Product> GetProductBySkuAsync(string sku)
    {
        if (string.IsNullOrEmpty(sku))
            return Task.FromResult<Product>(null);
        sku = sku.Trim();
        return productRepository.Table.Where(p => !p.Deleted && p.Sku == sku).OrderBy(p => p.Id).FirstOrDefaultAsync();
    }

    // The stand-in keeps one stock figure per product (no per-warehouse inventory rows).
    public async Task AdjustInventoryAsync(Product product, int quantityToChange, string attributesXml = "", string message = "")
    {
        if (quantityToChange == 0)
            return;
        // Unlike nopCommerce, which on a ManageStock change also applies the product's low-stock
        // activity (disabling the buy button or unpublishing) and can notify the store owner, this
        // stub only changes the stock figure and writes a history row. Any other inventory method
        // changes nothing.
        switch (product.ManageInventoryMethod)
        {
            case ManageInventoryMethod.ManageStock:
                product.StockQuantity += quantityToChange;
                await UpdateProductAsync(product);
                await AddStockQuantityHistoryEntryAsync(product, quantityToChange, product.StockQuantity, product.WarehouseId, message);
                break;
            case ManageInventoryMethod.ManageStockByAttributes:
                var combination = await productAttributeParser.FindProductAttributeCombinationAsync(product, attributesXml);
                if (combination == null)
                    return;
                combination.StockQuantity += quantityToChange;
                await productAttributeService.UpdateProductAttributeCombinationAsync(combination);
                await AddStockQuantityHistoryEntryAsync(product, quantityToChange, combination.StockQuantity, 0, message, combination.Id);
                break;
        }
    }

    public Task AddStockQuantityHistoryEntryAsync(Product product, int quantityAdjustment, int stockQuantity,
        int warehouseId = 0, string message = "", int? combinationId = null)
    {
        if (quantityAdjustment == 0)
            return Task.CompletedTask;
        return stockQuantityHistoryRepository.InsertAsync(new StockQuantityHistory
        {
            ProductId = product.Id,
            CombinationId = combinationId,
            WarehouseId = warehouseId > 0 ? warehouseId : null,
            QuantityAdjustment = quantityAdjustment,
            StockQuantity = stockQuantity,
            Message = message,
            CreatedOnUtc = DateTime.UtcNow
        });
    }

    public Task DeleteProductPictureAsync(ProductPicture productPicture) => productPictureRepository.DeleteAsync(productPicture);

    public Task InsertProductPictureAsync(ProductPicture productPicture) => productPictureRepository.InsertAsync(productPicture);

    public Task UpdateProductPictureAsync(ProductPicture productPicture) => productPictureRepository.UpdateAsync(productPicture);

    public async Task<IList<ProductPicture>> GetProductPicturesByProductIdAsync(int productId) =>
        await productPictureRepository.Table.Where(pp => pp.ProductId == productId).OrderBy(pp => pp.DisplayOrder).ThenBy(pp => pp.Id).ToListAsync();

    public Task InsertRelatedProductAsync(RelatedProduct relatedProduct) => relatedProductRepository.InsertAsync(relatedProduct);

    public async Task<IList<RelatedProduct>> GetRelatedProductsByProductId1Async(int productId1, bool showHidden = false) =>
        await (from rp in relatedProductRepository.Table
               join p in productRepository.Table on rp.ProductId2 equals p.Id
               where rp.ProductId1 == productId1 && !p.Deleted && (showHidden || p.Published)
               orderby rp.DisplayOrder, rp.Id
               select rp).ToListAsync();

    public RelatedProduct FindRelatedProduct(IList<RelatedProduct> source, int productId1, int productId2) =>
        source.FirstOrDefault(rp => rp.ProductId1 == productId1 && rp.ProductId2 == productId2);

    public Task DeleteTierPriceAsync(TierPrice tierPrice) => tierPriceRepository.DeleteAsync(tierPrice);

    public Task InsertTierPriceAsync(TierPrice tierPrice) => tierPriceRepository.InsertAsync(tierPrice);

    public Task UpdateTierPriceAsync(TierPrice tierPrice) => tierPriceRepository.UpdateAsync(tierPrice);

    public Task<TierPrice> GetTierPriceByIdAsync(int tierPriceId) => tierPriceRepository.GetByIdAsync(tierPriceId);

    public async Task<IList<TierPrice>> GetTierPricesByProductAsync(int productId) =>
        await tierPriceRepository.Table.Where(tp => tp.ProductId == productId).OrderBy(tp => tp.Quantity).ThenBy(tp => tp.Id).ToListAsync();

    public Task InsertDiscountProductMappingAsync(DiscountProductMapping discountProductMapping) =>
        discountProductMappingRepository.InsertAsync(discountProductMapping);

    public Task<DiscountProductMapping> GetDiscountAppliedToProductAsync(int productId, int discountId) =>
        discountProductMappingRepository.Table.FirstOrDefaultAsync(m => m.EntityId == productId && m.DiscountId == discountId);
}

public class ProductTemplateService(IRepository<ProductTemplate> productTemplateRepository) : IProductTemplateService
{
    public async Task<IList<ProductTemplate>> GetAllProductTemplatesAsync() =>
        await productTemplateRepository.Table.OrderBy(t => t.DisplayOrder).ThenBy(t => t.Id).ToListAsync();
}

public class ProductTagService(IRepository<ProductTag> productTagRepository,
    IRepository<ProductProductTagMapping> productTagMappingRepository) : IProductTagService
{
    public async Task<IList<ProductTag>> GetAllProductTagsByProductIdAsync(int productId) =>
        await (from pt in productTagRepository.Table
               join m in productTagMappingRepository.Table on pt.Id equals m.ProductTagId
               where m.ProductId == productId
               orderby pt.Name
               select pt).ToListAsync();

    // Makes the product's tags exactly the given names: drops the others, creates missing tags.
    public async Task UpdateProductTagsAsync(Product product, string[] productTags)
    {
        var names = productTags.Select(t => t?.Trim()).Where(t => !string.IsNullOrEmpty(t)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        var existing = await GetAllProductTagsByProductIdAsync(product.Id);
        foreach (var tag in existing.Where(t => !names.Contains(t.Name, StringComparer.OrdinalIgnoreCase)))
            await productTagMappingRepository.DeleteAsync(m => m.ProductId == product.Id && m.ProductTagId == tag.Id);
        foreach (var name in names.Where(n => !existing.Any(t => string.Equals(t.Name, n, StringComparison.OrdinalIgnoreCase))))
        {
            var tag = await productTagRepository.Table.FirstOrDefaultAsync(t => t.Name == name);
            // nopCommerce also gives each tag it creates a search-engine-friendly URL slug. This
            // stub inserts the bare tag and nothing else.
            if (tag == null)
                await productTagRepository.InsertAsync(tag = new ProductTag { Name = name });
            await productTagMappingRepository.InsertAsync(new ProductProductTagMapping { ProductId = product.Id, ProductTagId = tag.Id });
        }
    }
}

public class ProductReviewService(IRepository<ProductReview> productReviewRepository, IRepository<Product> productRepository) : IProductReviewService
{
    public Task DeleteProductReviewAsync(ProductReview productReview) => productReviewRepository.DeleteAsync(productReview);

    public Task<ProductReview> GetProductReviewByIdAsync(int productReviewId) => productReviewRepository.GetByIdAsync(productReviewId);

    // Recounts the product's approved / not approved reviews and rating sums.
    public async Task UpdateProductReviewTotalsAsync(Product product)
    {
        var reviews = await productReviewRepository.Table.Where(r => r.ProductId == product.Id).ToListAsync();
        product.ApprovedRatingSum = reviews.Where(r => r.IsApproved).Sum(r => r.Rating);
        product.NotApprovedRatingSum = reviews.Where(r => !r.IsApproved).Sum(r => r.Rating);
        product.ApprovedTotalReviews = reviews.Count(r => r.IsApproved);
        product.NotApprovedTotalReviews = reviews.Count(r => !r.IsApproved);
        await productRepository.UpdateAsync(product);
    }
}
