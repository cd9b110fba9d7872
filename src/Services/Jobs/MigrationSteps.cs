using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs;

public static class MigrationSteps
{
    public static IList<MigrationStepType> GetSelectableSteps() => Enum.GetValues<MigrationStepType>()
        .Where(type => type is not MigrationStepType.Source and not MigrationStepType.Undo and not MigrationStepType.Clear)
        .OrderBy(type => (int)type)
        .ToList();

    public static IEnumerable<string> GetRequiredTables(MigrationStepType stepType)
        => RequiredTables.TryGetValue(stepType, out var tables) ? tables : Array.Empty<string>();

    public static bool IsSelectedBySettings(OpenCartMigrationSettings settings, MigrationStepType stepType)
        => stepType switch
        {
            MigrationStepType.Localization => settings.ImportCustomers || settings.ImportProducts,
            MigrationStepType.Categories => settings.ImportCategories,
            MigrationStepType.Manufacturers => settings.ImportManufacturers,
            MigrationStepType.Options => settings.ImportOptions && settings.ImportProducts,
            MigrationStepType.Attributes => settings.ImportAttributes || settings.ImportFilters,
            MigrationStepType.Products => settings.ImportProducts,
            MigrationStepType.Customers => settings.ImportCustomers,
            MigrationStepType.Coupons => settings.ImportCoupons,
            MigrationStepType.Vouchers => settings.ImportVouchers,
            MigrationStepType.Orders => settings.ImportOrders,
            MigrationStepType.Returns => settings.ImportReturns,
            MigrationStepType.Reviews => settings.ImportReviews,
            MigrationStepType.Information => settings.ImportInformation,
            MigrationStepType.SeoUrls => settings.ImportSeoUrls,
            _ => false,
        };

    private static readonly Dictionary<MigrationStepType, string[]> RequiredTables = new()
    {
        [MigrationStepType.Source] = Array.Empty<string>(),
        [MigrationStepType.Localization] = new[]
        {
            MigrationTables.Language,
            MigrationTables.Currency,
            MigrationTables.CustomerGroup,
            MigrationTables.TaxClass,
            MigrationTables.TaxRate,
        },
        [MigrationStepType.Categories] = new[] { MigrationTables.Category, MigrationTables.Filter },
        [MigrationStepType.Manufacturers] = new[] { MigrationTables.Manufacturer },
        [MigrationStepType.Options] = new[] { MigrationTables.OptionName, MigrationTables.OptionValue, MigrationTables.OptionDescription, MigrationTables.ProductOption },
        [MigrationStepType.Attributes] = new[] { MigrationTables.AttributeGroup, MigrationTables.Attribute, MigrationTables.Manufacturer, MigrationTables.ProductAttribute },
        [MigrationStepType.Products] = new[] { MigrationTables.Product, MigrationTables.ProductDescription, MigrationTables.ProductImage },
        [MigrationStepType.Customers] = new[] { MigrationTables.Customer, MigrationTables.Address },
        [MigrationStepType.Coupons] = new[] { MigrationTables.Coupon },
        [MigrationStepType.Vouchers] = new[] { MigrationTables.Voucher },
        [MigrationStepType.Orders] = new[] { MigrationTables.Order, MigrationTables.OrderProduct, MigrationTables.OrderOption, MigrationTables.OrderHistory },
        [MigrationStepType.Returns] = new[] { MigrationTables.Returns, MigrationTables.ReturnHistory },
        [MigrationStepType.Reviews] = new[] { MigrationTables.Review },
        [MigrationStepType.Information] = new[] { MigrationTables.Information, MigrationTables.InformationDescription },
        [MigrationStepType.SeoUrls] = Array.Empty<string>(),
        [MigrationStepType.Undo] = Array.Empty<string>(),
        [MigrationStepType.Clear] = Array.Empty<string>(),
    };
}
