/*
 * Checks what the shared run over the sample shop left in the target database after the customer,
 * coupon, voucher, order, return, review, information and SEO URL steps. Most facts count target
 * rows through the fixture's counter, and some join the source tables in the opencart schema to
 * compare against the shop's own values. MapsAsync counts the map rows the run wrote for a source
 * type in its store. LoggedAsync looks for a source key among the run's last log entries. One fact
 * builds its own host with a changed setting and runs only the source and coupon steps.
 */
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Orders;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Tests;

/// <summary>The customer, sales and content steps of the shared run over the sample shop (the shop's database is `opencart`).</summary>
[Collection(nameof(ShopRun))]
public class SalesRunTests(ShopRun run)
{
    private Task<long> Count(string sql, params (string, object)[] parameters) => run.CountAsync(sql, parameters);

    /// <summary>
    /// With nopEntityName null every map row of the type counts; otherwise only rows whose
    /// NopEntityName matches, which the order fact uses to count just the rows pointing at Order
    /// entities.
    /// </summary>
    private async Task<int> MapsAsync(OpenCartEntityType type, string nopEntityName = null) =>
        (await run.Get<MigrationMapService>().GetByTypeAsync(run.Run.StoreId, type)).Count(map => nopEntityName == null || map.NopEntityName == nopEntityName);

    /// <summary>
    /// Only the run's last 500 log entries are searched, so a key logged before those would read as
    /// absent.
    /// </summary>
    private async Task<bool> LoggedAsync(string sourceKey) =>
        (await run.Get<MigrationLogService>().GetLastAsync(run.Run.Id, 500)).Any(log => log.SourceKey == sourceKey);

    /// <summary>
    /// The counts are totals over the state the shared run left, not changes made by this fact.
    /// </summary>
    [Fact]
    public async Task CustomerStepMovesAccountsAndTurnsAwayTheInvalidEmail()
    {
        Assert.Equal(1, await Count("SELECT COUNT(*) FROM Customer WHERE Email = 'john.smith@example.com' AND FirstName = 'John' AND LastName = 'Smith' AND Phone = '+44 20 7946 0000'"));
        // The account has two address mappings, matched through its e-mail rather than an id.
        Assert.Equal(2, await Count("SELECT COUNT(*) FROM CustomerAddressMapping m JOIN Customer c ON c.Id = m.CustomerId WHERE c.Email = 'john.smith@example.com'"));
        Assert.Equal(1, await Count("SELECT COUNT(*) FROM CustomerCustomerRoleMapping m JOIN Customer c ON c.Id = m.CustomerId JOIN CustomerRole r ON r.Id = m.CustomerRoleId WHERE c.Email = 'maria@example.de' AND r.Name = 'ZENDATRA OC - Wholesale'"));
        Assert.Equal(2, await Count("SELECT COUNT(*) FROM NewsLetterSubscription WHERE Active AND Email IN ('john.smith@example.com', 'peter@example.com')"));
        // This counts the whole cart table with no filter, so it holds only while nothing else
        // adds cart items to the shared database.
        Assert.Equal(3, await Count("SELECT COUNT(*) FROM ShoppingCartItem"));
        // the OpenCart hash kept for the legacy login
        Assert.Equal(1, await Count("SELECT COUNT(*) FROM GenericAttribute WHERE `Key` = @key AND Value = '718f7590ca3e6719754182752b0ced13c40e00a1'", ("@key", OpenCartMigrationDefaults.PasswordHashAttribute)));
        // customer 3's invalid e-mail ("not-an-email") is turned away and logged: the account gets the placeholder address
        Assert.Equal(0, await Count("SELECT COUNT(*) FROM Customer WHERE Email = 'not-an-email'"));
        // The placeholder address is the OpenCart customer id, an @ and the configured placeholder
        // domain, so customer 3 gets 3@ followed by that domain.
        Assert.Equal(1, await Count("SELECT COUNT(*) FROM Customer WHERE Email = @email AND FirstName = 'Broken'", ("@email", "3@" + OpenCartMigrationDefaults.PlaceholderEmailDomain)));
        Assert.True(await LoggedAsync("customer:3"));
        // The four customer map rows include the account with the placeholder address, so a
        // turned-away e-mail still leaves the account mapped.
        Assert.Equal(4, await MapsAsync(OpenCartEntityType.Customer));
        // Addresses and wishlists are compared as one tuple, so a failure shows both numbers at
        // once.
        Assert.Equal((4, 3), (await MapsAsync(OpenCartEntityType.Address), await MapsAsync(OpenCartEntityType.Wishlist)));
    }

    [Fact]
    public async Task CouponStepAddsDiscountsWithLimitsAndCategories()
    {
        // SAVE10 stays a fixed amount (UsePercentage off), allowed once per customer through
        // NTimesPerCustomer with LimitationTimes 1, and keeps its start and end dates.
        Assert.Equal(1, await Count("SELECT COUNT(*) FROM Discount WHERE CouponCode = 'SAVE10' AND NOT UsePercentage AND DiscountAmount = 10 AND DiscountLimitationId = @limit AND LimitationTimes = 1 AND StartDateUtc = '2023-01-01' AND EndDateUtc = '2030-12-31'",
            ("@limit", (int)DiscountLimitationType.NTimesPerCustomer)));
        // Both of the coupon's categories are linked to the one percentage discount through
        // DiscountCategoryMapping, and the join checks them by category name.
        Assert.Equal(2, await Count("SELECT COUNT(*) FROM DiscountCategoryMapping m JOIN Discount d ON d.Id = m.DiscountId JOIN Category c ON c.Id = m.EntityId WHERE d.CouponCode = 'SUMMER15' AND d.UsePercentage AND d.DiscountPercentage = 15 AND c.Name IN ('Electronics', 'Books')"));
        // SUMMER15 also grants free shipping: a second discount with the same code
        Assert.Equal(1, await Count("SELECT COUNT(*) FROM Discount WHERE CouponCode = 'SUMMER15' AND DiscountTypeId = @type AND DiscountPercentage = 100", ("@type", (int)DiscountType.AssignedToShipping)));
        // a fixed amount spread over a product list has no nopCommerce shape: applied to the subtotal, and logged
        Assert.True(await LoggedAsync("coupon:1"));
        Assert.Equal(3, await MapsAsync(OpenCartEntityType.Coupon));
    }

    /// <summary>
    /// Runs on a host of its own with FailStep set, so the changed currency and the mode apply to
    /// this run only.
    /// </summary>
    [Fact]
    public async Task UnknownShopCurrencyHoldsBackOnlyTheCouponsWithAmounts()
    {
        await using var host = new HostFactory();
        await host.UseShopAsync(change: settings => settings.UnknownCurrencyMode = UnknownCurrencyMode.FailStep);
        // Every currency row gets the same unknown code, so no currency of the shop can be
        // matched; the statement's returned value is discarded.
        await host.ScalarAsync<int>("UPDATE Currency SET CurrencyCode = 'XTS'");
        // Only the Source and Coupons steps run, so the assertions see the coupon step's result
        // alone.
        await host.StartAndWaitAsync(MigrationStepType.Source, MigrationStepType.Coupons);
        // SAVE10 is 10 USD off an order of 100 USD: the amounts can't be converted; SUMMER15 is a percentage
        Assert.Equal(0, await host.ScalarAsync<long>("SELECT COUNT(*) FROM Discount WHERE CouponCode = 'SAVE10'"));
        // The step does not stop at the held-back coupon: the percentage coupon, which needs no
        // conversion, is still written.
        Assert.Equal(1, await host.ScalarAsync<long>("SELECT COUNT(*) FROM Discount WHERE CouponCode = 'SUMMER15' AND UsePercentage AND DiscountPercentage = 15"));
    }

    [Fact]
    public async Task VoucherStepAddsGiftCardsActivatedAsTheirStatus()
    {
        // A gift card's activation follows its voucher's status, so one card comes in active and
        // the other inactive.
        Assert.Equal(1, await Count("SELECT COUNT(*) FROM GiftCard WHERE GiftCardCouponCode = 'GIFT-ABC' AND Amount = 50 AND IsGiftCardActivated"));
        Assert.Equal(1, await Count("SELECT COUNT(*) FROM GiftCard WHERE GiftCardCouponCode = 'GIFT-XYZ' AND Amount = 25 AND NOT IsGiftCardActivated"));
        Assert.Equal(2, await MapsAsync(OpenCartEntityType.Voucher));
    }

    [Fact]
    public async Task OrderStepMovesOrdersWithTheirPartsAndTheShopsTotals()
    {
        // every order but the "missing" one (status 0), numbered by its OpenCart id, with the shop's totals
        Assert.Equal(4, await Count("SELECT COUNT(*) FROM `Order` o JOIN opencart.oc_order s ON s.order_id = o.CustomOrderNumber WHERE s.total = o.OrderTotal"));
        // Order 2's figures add up: 699 subtotal plus 5 shipping plus 140.8 tax gives the 824.8
        // total.
        Assert.Equal(1, await Count("SELECT COUNT(*) FROM `Order` WHERE CustomOrderNumber = '2' AND OrderSubtotalExclTax = 699 AND OrderShippingExclTax = 5 AND OrderTax = 140.8 AND OrderTotal = 824.8"));
        Assert.Equal(1, await Count("SELECT COUNT(*) FROM `Order` WHERE CustomOrderNumber = '1' AND OrderSubTotalDiscountExclTax = 10"));
        // The Order filter counts only map rows that point at Order entities, which must agree
        // with the four orders above.
        Assert.Equal(4, await MapsAsync(OpenCartEntityType.Order, "Order"));
        // customers (registered and guest) and addresses; the guest's order is picked up in the store
        Assert.Equal(1, await Count("SELECT COUNT(*) FROM `Order` o JOIN Customer c ON c.Id = o.CustomerId JOIN Address b ON b.Id = o.BillingAddressId JOIN Address s ON s.Id = o.ShippingAddressId JOIN Country n ON n.Id = s.CountryId WHERE o.CustomOrderNumber = '1' AND c.Email = 'john.smith@example.com' AND b.Company = 'Smith Ltd' AND s.City = 'London' AND n.TwoLetterIsoCode = 'GB'"));
        Assert.Equal(1, await Count("SELECT COUNT(*) FROM `Order` o JOIN Customer c ON c.Id = o.CustomerId WHERE o.CustomOrderNumber = '3' AND c.FirstName = 'Gina' AND o.PickupInStore"));
        // Over the whole table exactly one order is picked up in the store, so no other order
        // carries the flag.
        Assert.Equal(1, await Count("SELECT COUNT(*) FROM `Order` WHERE PickupInStore"));
        // items with their options as attributes, and the placeholder of the deleted product
        Assert.Equal(1, await Count("SELECT COUNT(*) FROM OrderItem i JOIN `Order` o ON o.Id = i.OrderId WHERE o.CustomOrderNumber = '1' AND i.AttributeDescription = 'Color: Red<br />Extras: Gift Wrap' AND i.AttributesXml LIKE '%<ProductAttribute%'"));
        // Order 5's item points at an unpublished product named after the deleted one, so the item
        // keeps a product link.
        Assert.Equal(1, await Count("SELECT COUNT(*) FROM OrderItem i JOIN `Order` o ON o.Id = i.OrderId JOIN Product p ON p.Id = i.ProductId WHERE o.CustomOrderNumber = '5' AND p.Name = 'Discontinued Widget' AND NOT p.Published"));
        Assert.Equal((7, 1), (await MapsAsync(OpenCartEntityType.OrderProduct), await MapsAsync(OpenCartEntityType.DeletedProduct)));
        // statuses through the order-status map, shipments where it asks for them
        Assert.Equal(4, await Count("SELECT COUNT(*) FROM `Order` o JOIN opencart.oc_order s ON s.order_id = o.CustomOrderNumber JOIN solvitra_ocmt_migration_order_status m ON m.OpenCartStatusId = s.order_status_id WHERE m.OrderStatusId = o.OrderStatusId AND m.PaymentStatusId = o.PaymentStatusId"));
        // Neither side is a fixed number: orders whose mapped status has CreateShipment set must
        // equal the distinct orders that have a shipment.
        Assert.Equal(await Count("SELECT COUNT(*) FROM `Order` o JOIN opencart.oc_order s ON s.order_id = o.CustomOrderNumber JOIN solvitra_ocmt_migration_order_status m ON m.OpenCartStatusId = s.order_status_id WHERE m.CreateShipment"),
            await Count("SELECT COUNT(DISTINCT OrderId) FROM Shipment"));
        Assert.Equal(1, await Count("SELECT COUNT(*) FROM Shipment s JOIN `Order` o ON o.Id = s.OrderId WHERE o.CustomOrderNumber = '1'"));
        // the history as notes
        Assert.Equal(1, await Count("SELECT COUNT(*) FROM OrderNote n JOIN `Order` o ON o.Id = n.OrderId WHERE o.CustomOrderNumber = '1' AND n.Note = 'Complete -- Delivered.' AND n.DisplayToCustomer"));
        Assert.Equal(8, await MapsAsync(OpenCartEntityType.OrderHistory));
        // coupon and voucher usage history
        Assert.Equal(2, await Count("SELECT COUNT(*) FROM DiscountUsageHistory h JOIN Discount d ON d.Id = h.DiscountId JOIN `Order` o ON o.Id = h.OrderId WHERE (d.CouponCode, o.CustomOrderNumber) IN (('SAVE10', '1'), ('SUMMER15', '3'))"));
        // UsedValue 20 is what order 2 took from the card, which the voucher fact shows holds 50.
        Assert.Equal(1, await Count("SELECT COUNT(*) FROM GiftCardUsageHistory h JOIN GiftCard g ON g.Id = h.GiftCardId JOIN `Order` o ON o.Id = h.UsedWithOrderId WHERE g.GiftCardCouponCode = 'GIFT-ABC' AND o.CustomOrderNumber = '2' AND h.UsedValue = 20"));
        Assert.Equal((2, 1), (await MapsAsync(OpenCartEntityType.CouponHistory), await MapsAsync(OpenCartEntityType.VoucherHistory)));
    }

    [Fact]
    public async Task ReturnStepAddsRequestsWithReasonActionAndStatus()
    {
        // Reason and action are kept as text on the request, and the status becomes a
        // ReturnRequestStatus value: Received here, Pending in the next check.
        Assert.Equal(1, await Count("SELECT COUNT(*) FROM ReturnRequest r JOIN OrderItem i ON i.Id = r.OrderItemId JOIN Product p ON p.Id = i.ProductId WHERE p.Name = 'Paper Novel' AND r.ReasonForReturn = 'Faulty, please supply details' AND r.RequestedAction = 'Refunded' AND r.ReturnRequestStatusId = @status",
            ("@status", (int)ReturnRequestStatus.Received)));
        Assert.Equal(1, await Count("SELECT COUNT(*) FROM ReturnRequest WHERE ReasonForReturn = 'Dead On Arrival' AND ReturnRequestStatusId = @status", ("@status", (int)ReturnRequestStatus.Pending)));
        // Reasons and actions get map rows of their own beside the two returns.
        Assert.Equal((2, 2, 2), (await MapsAsync(OpenCartEntityType.Return), await MapsAsync(OpenCartEntityType.ReturnReason), await MapsAsync(OpenCartEntityType.ReturnAction)));
    }

    [Fact]
    public async Task ReviewStepAddsApprovedAndUnapprovedReviews()
    {
        // The approved review keeps its rating of 5 and its link to the registered customer, found
        // by e-mail.
        Assert.Equal(1, await Count("SELECT COUNT(*) FROM ProductReview r JOIN Product p ON p.Id = r.ProductId JOIN Customer c ON c.Id = r.CustomerId WHERE p.Name = 'Laptop Pro 15' AND c.Email = 'john.smith@example.com' AND r.IsApproved AND r.Rating = 5"));
        // ImportUnapprovedReviews is on by default
        Assert.Equal(1, await Count("SELECT COUNT(*) FROM ProductReview WHERE NOT IsApproved AND ReviewText LIKE 'Waiting for approval%'"));
        // an author without an account becomes a guest
        Assert.Equal(1, await Count("SELECT COUNT(*) FROM ProductReview r JOIN Customer c ON c.Id = r.CustomerId WHERE c.FirstName = 'Anna' AND c.Email IS NULL"));
        // the code has no check that turns away a review without text: it is titled after its author
        Assert.Equal(1, await Count("SELECT COUNT(*) FROM ProductReview WHERE COALESCE(ReviewText, '') = '' AND Title = 'Review by Maria Muster'"));
        // The one ReviewAuthor map row agrees with the single guest account made for the author
        // without an account.
        Assert.Equal((4, 1), (await MapsAsync(OpenCartEntityType.Review), await MapsAsync(OpenCartEntityType.ReviewAuthor)));
    }

    [Fact]
    public async Task InformationStepAddsTopicsWithMetaSlugAndTranslations()
    {
        // The slug is found through UrlRecord by EntityName 'Topic' and the topic's id, so the
        // match ties the slug to this topic.
        Assert.Equal(1, await Count("SELECT COUNT(*) FROM Topic t JOIN UrlRecord u ON u.EntityId = t.Id AND u.EntityName = 'Topic' WHERE t.Title = 'About Us' AND t.Body = '<p>We sell sample goods.</p>' AND t.MetaTitle = 'About Sample Shop' AND t.MetaDescription = 'About the shop' AND u.Slug = 'about-us'"));
        // The translated title lives in LocalizedProperty under the Topic key group, not on the
        // topic row.
        Assert.Equal(1, await Count("SELECT COUNT(*) FROM LocalizedProperty WHERE LocaleKeyGroup = 'Topic' AND LocaleKey = 'Title' AND LocaleValue = 'Über uns'"));
        // LimitToTargetStore is off by default: the topics show in every store
        Assert.Equal(0, await Count("SELECT COUNT(*) FROM Topic WHERE LimitedToStores"));
        Assert.Equal(3, await MapsAsync(OpenCartEntityType.Information));
    }

    [Fact]
    public async Task SeoUrlStepKeepsSlugsAndWritesRedirectRows()
    {
        // A LanguageId above 0 marks a language-specific slug, so the translated product keyword
        // becomes a UrlRecord of its own.
        Assert.Equal(1, await Count("SELECT COUNT(*) FROM UrlRecord WHERE EntityName = 'Product' AND Slug = 'laptop-pro-15-de' AND LanguageId > 0"));
        // A topic whose path does not change still gets a redirect row, with target equal to
        // source.
        Assert.Equal(1, await Count("SELECT COUNT(*) FROM solvitra_ocmt_migration_redirect WHERE SourcePath = '/about-us' AND TargetUrl = '/about-us' AND NopEntityName = 'Topic'"));
        // the outlet store's own keyword leads to the product's page
        Assert.Equal(1, await Count("SELECT COUNT(*) FROM solvitra_ocmt_migration_redirect WHERE SourcePath = '/outlet-laptop' AND TargetUrl = '/laptop-pro-15'"));
        Assert.Equal(19, await MapsAsync(OpenCartEntityType.SeoUrl));
    }
}
