/*
 * Checks, step by step, what a migration run of the sample shop left in the host's database. Most
 * facts count rows with SQL through the ShopRun fixture, which xUnit shares across its collection,
 * and compare how many migration maps the run's store holds for an entity type. Every fact but the
 * last only reads that shared run, so their order does not matter. The last one starts a host and
 * database of its own with different specials settings and runs just the Localization and Products
 * steps there.
 */
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;
using Nop.Core.Domain.Catalog;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Tests;

[Collection(nameof(ShopRun))]
public class CatalogRunTests(ShopRun run)
{
    /// <summary>
    /// Runs a COUNT query on the shared run's database with the given name/value parameters.
    /// </summary>
    private Task<long> Count(string sql, params (string, object)[] parameters) => run.CountAsync(sql, parameters);

    /// <summary>
    /// Counts the map rows kept for one entity type in the run's store; each test compares it with
    /// the number of source entities of that type it expects to be mapped.
    /// </summary>
    private async Task<int> MapsAsync(OpenCartEntityType type) => (await run.Get<MigrationMapService>().GetByTypeAsync(run.Run.StoreId, type)).Count;

    [Fact]
    public async Task SourceStepWritesTheSummaryAndTheRunCompletes()
    {
        // The run must have ended Completed, and the source name and the summary's sourceFamily
        // come from the Source step's reading of the shop.
        Assert.Equal(MigrationRunStatus.Completed, run.Run.Status);
        Assert.Equal("Sample Shop (127.0.0.1)", run.Run.SourceName);
        Assert.Contains("\"sourceFamily\": \"V30\"", run.Run.SummaryJson);
        // No step of the first run may report a failed item.
        Assert.All(run.RunSteps, step => Assert.Equal(0, step.Failed));
        // nothing changed at the shop: the second run updates nothing (the Localization step reports its mapped languages as updated)
        Assert.All(run.SecondRunSteps.Where(step => step.StepType is not (MigrationStepType.Source or MigrationStepType.Localization)), step => Assert.Equal((0, 0), (step.Succeeded, step.Updated)));
    }

    [Fact]
    public async Task LocalizationStepAddsStatesTaxCategoriesAndRoles()
    {
        // States are matched by abbreviation, and the number of zone maps is checked at the end of
        // this test.
        Assert.Equal(4, await Count("SELECT COUNT(*) FROM StateProvince WHERE Abbreviation IN ('BER','CA','GTL','NY')"));
        Assert.Equal(2, await Count("SELECT COUNT(*) FROM TaxCategory WHERE Name IN ('Taxable Goods','Downloadable Products')"));
        Assert.Equal(1, await Count("SELECT COUNT(*) FROM CustomerRole WHERE Name LIKE '%Wholesale'"));
        Assert.Equal(4, await MapsAsync(OpenCartEntityType.Zone));
    }

    [Fact]
    public async Task CategoryStepKeepsTheTreeSlugsTranslationsAndMenu()
    {
        Assert.Equal(6, await Count("SELECT COUNT(*) FROM Category"));
        // Joins Category to its parent and grandparent, so the test proves that the three-level
        // chain Electronics, Computers, Laptops survives, and not just the three names.
        Assert.Equal(1, await Count("SELECT COUNT(*) FROM Category c JOIN Category p ON p.Id = c.ParentCategoryId JOIN Category g ON g.Id = p.ParentCategoryId WHERE c.Name = 'Laptops' AND p.Name = 'Computers' AND g.Name = 'Electronics'"));
        // The slug is checked against the category it points to, through UrlRecord's EntityName
        // and EntityId.
        Assert.Equal(1, await Count("SELECT COUNT(*) FROM UrlRecord u JOIN Category c ON c.Id = u.EntityId WHERE u.EntityName = 'Category' AND u.Slug = 'laptops' AND c.Name = 'Laptops'"));
        // A translated name is stored as a LocalizedProperty with group Category and key Name, not
        // on the category row.
        Assert.Equal(1, await Count("SELECT COUNT(*) FROM LocalizedProperty WHERE LocaleKeyGroup = 'Category' AND LocaleKey = 'Name' AND LocaleValue = 'Notebooks'"));
        Assert.Equal(2, await Count("SELECT COUNT(*) FROM MenuItem WHERE Title IN ('Electronics','Books')"));
        Assert.Equal(6, await MapsAsync(OpenCartEntityType.Category));
    }

    [Fact]
    public async Task ManufacturerStepAddsBrandsWithSlugAndPicture()
    {
        // One query ties the brand to its slug and needs a picture id above zero, so the brand's
        // picture must have been saved and linked.
        Assert.Equal(1, await Count("SELECT COUNT(*) FROM Manufacturer m JOIN UrlRecord u ON u.EntityId = m.Id AND u.EntityName = 'Manufacturer' WHERE m.Name = 'Acme' AND u.Slug = 'acme' AND m.PictureId > 0"));
        Assert.Equal(3, await Count("SELECT COUNT(*) FROM Manufacturer"));
        Assert.Equal(3, await MapsAsync(OpenCartEntityType.Manufacturer));
    }

    [Fact]
    public async Task OptionStepAddsProductAttributesWithPredefinedValues()
    {
        Assert.Equal(4, await Count("SELECT COUNT(*) FROM ProductAttribute"));
        // Three predefined values sit under Size, while the OptionValue maps count the values of
        // every option, seven in all.
        Assert.Equal(3, await Count("SELECT COUNT(*) FROM PredefinedProductAttributeValue v JOIN ProductAttribute a ON a.Id = v.ProductAttributeId WHERE a.Name = 'Size'"));
        Assert.Equal(7, await MapsAsync(OpenCartEntityType.OptionValue));
    }

    [Fact]
    public async Task AttributeStepAddsSpecificationGroupsAttributesAndFilterOptions()
    {
        Assert.Equal(1, await Count("SELECT COUNT(*) FROM SpecificationAttribute a JOIN SpecificationAttributeGroup g ON g.Id = a.SpecificationAttributeGroupId WHERE a.Name = 'Memory' AND g.Name = 'Technical'"));
        // The Colour attribute gets two options, and the four Filter maps cover the filters of
        // every group.
        Assert.Equal(2, await Count("SELECT COUNT(*) FROM SpecificationAttributeOption o JOIN SpecificationAttribute a ON a.Id = o.SpecificationAttributeId WHERE a.Name = 'Colour'"));
        Assert.Equal(4, await MapsAsync(OpenCartEntityType.Filter));
    }

    [Fact]
    public async Task ProductStepMovesEveryProductWithItsParts()
    {
        // the shop's six (the order step adds a placeholder for a deleted product, see SalesRunTests)
        Assert.Equal(6, await Count("SELECT COUNT(*) FROM Product WHERE Sku NOT LIKE 'OC-MISSING%'"));
        Assert.Equal(6, await MapsAsync(OpenCartEntityType.Product));
        // SKU, price and the undated special, weight and size in the store's units (kg, inches)
        Assert.Equal(1, await Count("SELECT COUNT(*) FROM Product WHERE Sku = 'SPX' AND Price = 699 AND Weight = 0.18 AND Length = 5.9055 AND CreatedOnUtc = '2023-01-06 10:00:00'"));
        Assert.Equal(1, await Count("SELECT COUNT(*) FROM Product WHERE Sku = 'TS01' AND Price = 17.99 AND OldPrice = 19.99"));
        Assert.Equal(5, await Count("SELECT COUNT(*) FROM TierPrice"));
        Assert.Equal(6, await Count("SELECT COUNT(*) FROM ProductPicture"));
        Assert.Equal(3, await Count("SELECT COUNT(*) FROM RelatedProduct"));
        Assert.Equal(7, await Count("SELECT COUNT(*) FROM ProductCategory"));
        Assert.Equal(3, await Count("SELECT COUNT(*) FROM ProductManufacturer"));
        Assert.Equal(2, await Count("SELECT COUNT(*) FROM ProductProductTagMapping m JOIN Product p ON p.Id = m.ProductId WHERE p.Sku = 'LP15SKU'"));
        Assert.Equal(5, await Count("SELECT COUNT(*) FROM ProductAttributeMapping"));
        Assert.Equal(2, await Count("SELECT COUNT(*) FROM ProductAttributeCombination c JOIN Product p ON p.Id = c.ProductId WHERE p.Sku = 'SPX'"));
        Assert.Equal(9, await Count("SELECT COUNT(*) FROM ProductSpecificationAttribute"));
        // the shop checks stock at checkout: no product or combination allows backorders
        Assert.Equal(0, await Count("SELECT COUNT(*) FROM Product WHERE BackorderModeId = @mode", ("mode", (int)BackorderMode.AllowQtyBelow0)));
        Assert.Equal(0, await Count("SELECT COUNT(*) FROM ProductAttributeCombination WHERE AllowOutOfStockOrders"));
        // the product whose image is missing is loaded and the miss logged
        Assert.Equal(1, await Count("SELECT COUNT(*) FROM Product WHERE Sku = 'BKNOV'"));
        // Only the run's last 500 log entries are searched for the entry with source key
        // product_main_image:3.
        Assert.Contains(await run.Get<MigrationLogService>().GetLastAsync(run.Run.Id, 500), log => log.SourceKey == "product_main_image:3");
    }

    [Fact]
    public async Task PriceOnlySpecialsKeepOtherGroupsAsTierPrices()
    {
        // The host is separate, and await using disposes it at the end, which drops its database,
        // so the shared run stays untouched.
        await using var host = new HostFactory();
        // The shop settings are the same, but specials run in PriceOnly mode.
        await host.UseShopAsync(change: settings => settings.SpecialsMode = SpecialsMode.PriceOnly);
        // Localization runs first because the tier price below joins the wholesale customer role,
        // which that step creates, as the Localization test checks.
        await host.StartAndWaitAsync(MigrationStepType.Localization, MigrationStepType.Products);
        // the wholesale group's undated special on SPX, beside the dated default-group one
        Assert.Equal(1, await host.ScalarAsync<long>("SELECT COUNT(*) FROM TierPrice t JOIN Product p ON p.Id = t.ProductId JOIN CustomerRole r ON r.Id = t.CustomerRoleId WHERE p.Sku = 'SPX' AND t.Price = 649 AND r.Name LIKE '%Wholesale'"));
        // LP15SKU also keeps a tier price of 1199 in this mode.
        Assert.Equal(1, await host.ScalarAsync<long>("SELECT COUNT(*) FROM TierPrice t JOIN Product p ON p.Id = t.ProductId WHERE p.Sku = 'LP15SKU' AND t.Price = 1199"));
    }
}
