// Stand-in for nopCommerce's service registration: the catalog, customer, order, directory, discount, shipping, tax and media services.
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Discounts;
using Nop.Services.Media;
using Nop.Services.Orders;
using Nop.Services.Shipping;
using Nop.Services.Tax;
namespace Nop.Services;

public static class NopServicesPart1ServiceCollectionExtensions
{
    public static IServiceCollection AddNopServicesPart1(this IServiceCollection services) => services
        .AddScoped<ICategoryService, CategoryService>()
        .AddScoped<ICategoryTemplateService, CategoryTemplateService>()
        .AddScoped<IManufacturerService, ManufacturerService>()
        .AddScoped<IManufacturerTemplateService, ManufacturerTemplateService>()
        .AddScoped<IProductService, ProductService>()
        .AddScoped<IProductTemplateService, ProductTemplateService>()
        .AddScoped<IProductTagService, ProductTagService>()
        .AddScoped<IProductReviewService, ProductReviewService>()
        .AddScoped<IProductAttributeService, ProductAttributeService>()
        .AddScoped<IProductAttributeParser, ProductAttributeParser>()
        .AddScoped<IProductAttributeFormatter, ProductAttributeFormatter>()
        .AddScoped<ISpecificationAttributeService, SpecificationAttributeService>()
        .AddScoped<ICustomerService, CustomerService>()
        .AddScoped<ICustomerRegistrationService, CustomerRegistrationService>()
        .AddScoped<IOrderService, OrderService>()
        .AddScoped<ICustomNumberFormatter, CustomNumberFormatter>()
        .AddScoped<IGiftCardService, GiftCardService>()
        .AddScoped<IReturnRequestService, ReturnRequestService>()
        .AddScoped<IRewardPointService, RewardPointService>()
        .AddScoped<IShoppingCartService, ShoppingCartService>()
        .AddScoped<ICountryService, CountryService>()
        .AddScoped<IStateProvinceService, StateProvinceService>()
        .AddScoped<ICurrencyService, CurrencyService>()
        .AddScoped<IMeasureService, MeasureService>()
        .AddScoped<IDiscountService, DiscountService>()
        .AddScoped<IShipmentService, ShipmentService>()
        .AddScoped<ITaxCategoryService, TaxCategoryService>()
        .AddScoped<IPictureService, PictureService>()
        .AddScoped<IDownloadService, DownloadService>();
}
