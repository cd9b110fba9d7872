using System.Text.Json;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Tax;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Tax;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators;

public class LocalizationMigrator : EntityMigratorBase
{
    protected readonly ICountryService _countryService;
    protected readonly ICurrencyService _currencyService;
    protected readonly ICustomerService _customerService;
    protected readonly IStateProvinceService _stateProvinceService;
    protected readonly ITaxCategoryService _taxCategoryService;

    public LocalizationMigrator(MigrationServices services,
        ICountryService countryService,
        ICurrencyService currencyService,
        ICustomerService customerService,
        IStateProvinceService stateProvinceService,
        ITaxCategoryService taxCategoryService) : base(services)
    {
        _countryService = countryService;
        _currencyService = currencyService;
        _customerService = customerService;
        _stateProvinceService = stateProvinceService;
        _taxCategoryService = taxCategoryService;
    }

    protected async Task<LoadResult> LoadCustomerGroupAsync(MigrationContext context, MigrationStaging row, JsonElement json)
    {
        var settings = context.Settings;
        var groupId = OpenCartJson.Int(json, "customer_group_id") ?? 0;
        var name = Decode(OpenCartJson.Str(json, "name"));

        if (string.IsNullOrWhiteSpace(name))
        {
            name = $"Group {groupId}";
        }

        // The default OpenCart customer group maps to nop's Registered role rather than a new role.
        if (settings.MapDefaultCustomerGroupToRegistered && groupId == context.Source.DefaultCustomerGroupId)
        {
            var registered = await _customerService.GetCustomerRoleBySystemNameAsync(NopCustomerDefaults.RegisteredRoleName);
            if (registered != null)
            {
                await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.CustomerGroup, row.SourceKey,
                    OpenCartMigrationDefaults.EntityCustomerRole, registered.Id, context.Run.Id, false, name, 0);
            }

            return LoadResult.Skipped("mapped-to-registered", registered?.Id ?? 0);
        }

        var map = await _services.MapService.GetAsync(context.StoreId, row.SourceKey);
        var role = map != null ? await _customerService.GetCustomerRoleByIdAsync(map.NopEntityId) : null;
        var roleName = CommonHelper.EnsureMaximumLength(settings.CustomerGroupRolePrefix + name, 255);

        if (role != null)
        {
            if (map!.CreatedByPlugin && settings.OverwriteExisting && !string.Equals(role.Name, roleName, StringComparison.Ordinal))
            {
                role.Name = roleName;
                await _customerService.UpdateCustomerRoleAsync(role);
                return LoadResult.Updated(role.Id);
            }

            return LoadResult.Skipped(null, role.Id);
        }

        var systemName = CommonHelper.EnsureMaximumLength($"{OpenCartMigrationDefaults.CustomerGroupRoleSystemNamePrefix}{groupId}_{await _services.SlugHelper.ToSlugAsync(name)}",
            255);

        var createdByPlugin = false;
        role = await _customerService.GetCustomerRoleBySystemNameAsync(systemName);
        if (role == null)
        {
            role = new CustomerRole
            {
                Name = roleName,
                SystemName = systemName,
                Active = true,
                IsSystemRole = false,
                FreeShipping = false,
                TaxExempt = false,
                EnablePasswordLifetime = false
            };
            await _customerService.InsertCustomerRoleAsync(role);
            createdByPlugin = true;
        }

        await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.CustomerGroup, row.SourceKey,
            OpenCartMigrationDefaults.EntityCustomerRole, role.Id, context.Run.Id, createdByPlugin, name, 0);

        return createdByPlugin ? LoadResult.Inserted(role.Id) : LoadResult.Updated(role.Id);
    }

    protected async Task<LoadResult> LoadTaxClassAsync(MigrationContext context, MigrationStaging row, JsonElement json)
    {
        if (!context.Settings.CreateTaxCategories)
        {
            return LoadResult.Skipped("disabled");
        }

        var name = CommonHelper.EnsureMaximumLength(Decode(OpenCartJson.Str(json, "name")), 400);
        if (string.IsNullOrWhiteSpace(name))
        {
            return LoadResult.Skipped("empty");
        }

        var map = await _services.MapService.GetAsync(context.StoreId, row.SourceKey);
        var category = map != null ? await _taxCategoryService.GetTaxCategoryByIdAsync(map.NopEntityId) : null;
        if (category != null)
        {
            return LoadResult.Skipped(null, category.Id);
        }

        var createdByPlugin = false;
        var categories = await _taxCategoryService.GetAllTaxCategoriesAsync();
        category = categories.FirstOrDefault(item => string.Equals(item.Name?.Trim(), name.Trim(), StringComparison.OrdinalIgnoreCase));

        if (category == null)
        {
            category = new TaxCategory { Name = name, DisplayOrder = OpenCartJson.Int(json, "date_modified") ?? 0 };
            await _taxCategoryService.InsertTaxCategoryAsync(category);
            createdByPlugin = true;
        }

        await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.TaxClass, row.SourceKey,
            OpenCartMigrationDefaults.EntityTaxCategory, category.Id, context.Run.Id, createdByPlugin, name, 0);

        await WarnOnceAsync(context, "tax-rules",
            "OpenCart assigns tax rules to a tax class rather than a product, so create nop tax rules and category mappings for the items described in the proof pack.");

        return createdByPlugin ? LoadResult.Inserted(category.Id) : LoadResult.Updated(category.Id);
    }

    protected async Task<LoadResult> LoadCurrencyAsync(MigrationContext context, MigrationStaging row, JsonElement json)
    {
        var code = OpenCartJson.Str(json, "code")?.Trim();
        if (string.IsNullOrEmpty(code))
        {
            return LoadResult.Skipped("empty");
        }

        var existing = await _currencyService.GetCurrencyByCodeAsync(code);
        if (existing != null)
        {
            await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.Currency, row.SourceKey,
                OpenCartMigrationDefaults.EntityCurrency, existing.Id, context.Run.Id, false, code, 0);

            return LoadResult.Skipped(null, existing.Id);
        }

        if (!context.Settings.CreateOtherCurrencies || !OpenCartJson.Bool(json, "status"))
        {
            return LoadResult.Skipped("disabled");
        }

        var sourceValue = OpenCartJson.Dec(json, "value") ?? 1m;
        var sourceDefaultValue = context.SourceCurrency?.Value is > 0m ? context.SourceCurrency.Value : 1m;
        var defaultRate = context.SourceNopCurrency?.Rate is > 0m ? context.SourceNopCurrency.Rate : 1m;

        var currency = new Currency
        {
            Name = CommonHelper.EnsureMaximumLength(Decode(OpenCartJson.Str(json, "title")) ?? code, 50),
            CurrencyCode = code,
            Rate = Math.Round(sourceValue / sourceDefaultValue * defaultRate, 8),
            DisplayLocale = string.Empty,
            CustomFormatting = string.Empty,
            Published = false,
            DisplayOrder = 99,
            CreatedOnUtc = DateTime.UtcNow,
            UpdatedOnUtc = DateTime.UtcNow,
            RoundingType = RoundingType.Rounding001
        };

        await _currencyService.InsertCurrencyAsync(currency);
        await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.Currency, row.SourceKey,
            OpenCartMigrationDefaults.EntityCurrency, currency.Id, context.Run.Id, true, code, 0);

        return LoadResult.Inserted(currency.Id);
    }

    protected async Task<LoadResult> LoadLanguageAsync(MigrationContext context, MigrationStaging row, JsonElement json)
    {
        var oc = OpenCartJson.Int(json, "language_id") ?? 0;
        var code = OpenCartJson.Str(json, "code");
        var nopLanguageId = context.GetLanguageId(oc) ?? 0;

        await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.Language, row.SourceKey,
            OpenCartMigrationDefaults.EntityLanguage, nopLanguageId, context.Run.Id, false, code, 0, null, null, null, nopLanguageId);

        return nopLanguageId > 0 ? LoadResult.Updated(nopLanguageId) : LoadResult.Skipped("no-language-map");
    }

    protected async Task<LoadResult> LoadCountryAsync(MigrationContext context, MigrationStaging row, JsonElement json)
    {
        var isoCode = OpenCartJson.Str(json, "iso_code_2")?.Trim().ToUpperInvariant();
        if (string.IsNullOrEmpty(isoCode))
        {
            return LoadResult.Skipped("empty");
        }

        var country = await _services.AddressHelper.GetCountryAsync(isoCode);
        if (country != null)
        {
            return LoadResult.Skipped(null, country.Id);
        }

        if (!context.Settings.CreateMissingCountries)
        {
            await WarnAsync(context, $"Country {Decode(OpenCartJson.Str(json, "name"))} ({isoCode}) does not exist in nopCommerce; it was skipped because missing country creation is disabled.",
                OpenCartEntityType.Country, row.SourceKey);

            return LoadResult.Skipped("missing-country");
        }

        country = new Country
        {
            Name = CommonHelper.EnsureMaximumLength(Decode(OpenCartJson.Str(json, "name")) ?? isoCode, 100),
            TwoLetterIsoCode = isoCode,
            ThreeLetterIsoCode = CommonHelper.EnsureMaximumLength(OpenCartJson.Str(json, "iso_code_3")?.Trim().ToUpperInvariant() ?? string.Empty, 3),
            NumericIsoCode = 0,
            Published = OpenCartJson.Bool(json, "status"),
            AllowsBilling = true,
            AllowsShipping = true,
            SubjectToVat = false,
            DisplayOrder = 100,
            LimitedToStores = false
        };

        await _countryService.InsertCountryAsync(country);
        _services.AddressHelper.ClearCache();
        await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.Country, row.SourceKey,
            OpenCartMigrationDefaults.EntityCountry, country.Id, context.Run.Id, true, isoCode, 0);

        return LoadResult.Inserted(country.Id);
    }

    protected async Task<LoadResult> LoadZoneAsync(MigrationContext context, MigrationStaging row, JsonElement json)
    {
        var countryIso = context.Source.GetCountry(OpenCartJson.Int(json, "country_id") ?? 0)?.IsoCode2;
        var country = await _services.AddressHelper.GetCountryAsync(countryIso);
        if (country == null)
        {
            return LoadResult.Skipped("no-country");
        }

        var name = Decode(OpenCartJson.Str(json, "name"))?.Trim();
        var code = OpenCartJson.Str(json, "code")?.Trim();

        var state = await _services.AddressHelper.GetStateAsync(country.Id, code, name);
        if (state != null)
        {
            return LoadResult.Skipped(null, state.Id);
        }

        if (!context.Settings.CreateMissingStates || string.IsNullOrEmpty(name))
        {
            return LoadResult.Skipped("missing-state");
        }

        state = new StateProvince
        {
            CountryId = country.Id,
            Name = CommonHelper.EnsureMaximumLength(name, 100),
            Abbreviation = CommonHelper.EnsureMaximumLength(code ?? string.Empty, 100),
            Published = true,
            DisplayOrder = 1
        };

        await _stateProvinceService.InsertStateProvinceAsync(state);
        _services.AddressHelper.ClearCache();
        await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.Zone, row.SourceKey,
            OpenCartMigrationDefaults.EntityStateProvince, state.Id, context.Run.Id, true, code, 0);

        return LoadResult.Inserted(state.Id);
    }

    /// <summary>Warns when weight or length classes cannot be converted to nop's base units.</summary>
    protected async Task CheckMeasuresAsync(MigrationContext context)
    {
        foreach (var measure in context.Source.WeightClasses.Where(item => WeightHelper.GetKilogramsPerUnit(context.Source, item.Id) == null))
        {
            await WarnOnceAsync(context, $"Weight class {measure.Id}", $"Weight class {measure.DisplayName} has no conversion rate, so product weights from it cannot be converted to nop's base weight.");
        }

        foreach (var measure in context.Source.LengthClasses.Where(item => DimensionHelper.GetMetersPerUnit(context.Source, item.Id) == null))
        {
            await WarnOnceAsync(context, $"Length class {measure.Id}", $"Length class {measure.DisplayName} has no conversion rate, so product dimensions from it cannot be converted to nop's base dimension.");
        }
    }

    public override MigrationStepType StepType => MigrationStepType.Localization;

    #region Extract

    public override async Task ExtractAsync(MigrationContext context)
    {
        await BeginExtractAsync(context);

        await _services.StagingService.DeleteStepAsync(context.Run.Id, StepType);

        var source = context.Source;
        var rows = new List<MigrationStaging>();
        var position = 0;

        foreach (var group in source.CustomerGroups)
        {
            rows.Add(NewRow(context, OpenCartEntityType.CustomerGroup, SourceKeys.CustomerGroup(group.Id), null, position++,
                json: new System.Text.Json.Nodes.JsonObject { ["customer_group_id"] = group.Id, ["name"] = group.Name, ["sort_order"] = group.SortOrder }.ToCompactJson()));
        }

        foreach (var taxClass in source.TaxClasses)
        {
            rows.Add(NewRow(context, OpenCartEntityType.TaxClass, SourceKeys.TaxClass(taxClass.Id), null, position++,
                json: new System.Text.Json.Nodes.JsonObject { ["tax_class_id"] = taxClass.Id, ["name"] = taxClass.Name }.ToCompactJson()));
        }

        foreach (var currency in source.Currencies.Where(currency => !string.Equals(currency.Code, source.DefaultCurrencyCode, StringComparison.OrdinalIgnoreCase)))
        {
            rows.Add(NewRow(context, OpenCartEntityType.Currency, SourceKeys.Currency(currency.Id), null, position++,
                json: new System.Text.Json.Nodes.JsonObject { ["currency_id"] = currency.Id, ["code"] = currency.Code, ["title"] = currency.Title, ["value"] = currency.Value, ["status"] = currency.Status }.ToCompactJson()));
        }

        foreach (var language in source.Languages)
        {
            rows.Add(NewRow(context, OpenCartEntityType.Language, SourceKeys.Language(language.Id), null, position++,
                json: new System.Text.Json.Nodes.JsonObject { ["language_id"] = language.Id, ["code"] = language.Code, ["name"] = language.Name }.ToCompactJson()));
        }

        // Only countries and zones that are actually used are staged.
        foreach (var row in await context.Db.QueryAsync(OpenCartQueries.UsedCountries(context.Schema), Parameters(context), context.CancellationToken))
        {
            var iso2 = row.Str("iso_code_2")?.Trim();
            if (!string.IsNullOrEmpty(iso2))
            {
                rows.Add(NewRow(context, OpenCartEntityType.Country, SourceKeys.Country(iso2), null, position++,
                    json: OpenCartJson.Put(new System.Text.Json.Nodes.JsonObject(), row, ("country_id", "country_id"), ("iso_code_2", "iso_code_2"), ("iso_code_3", "iso_code_3"), ("name", "name"), ("status", "status"))
                        .ToCompactJson()));
            }
        }

        foreach (var row in await context.Db.QueryAsync(OpenCartQueries.UsedZones(context.Schema), Parameters(context), context.CancellationToken))
        {
            rows.Add(NewRow(context, OpenCartEntityType.Zone, SourceKeys.Zone(row.Long("zone_id")), null, position++,
                json: OpenCartJson.Put(new System.Text.Json.Nodes.JsonObject(), row, ("zone_id", "zone_id"), ("country_id", "country_id"), ("name", "name"), ("code", "code"))
                    .ToCompactJson()));
        }

        foreach (var chunk in rows.Chunk(OpenCartMigrationDefaults.StagingInsertBatch))
        {
            await _services.StagingService.InsertBatchAsync(chunk.ToList());
        }

        await EndExtractAsync(context, rows.Count);
    }

    #endregion

    #region Load

    public override async Task LoadAsync(MigrationContext context)
    {
        await CheckMeasuresAsync(context);

        await LoadRootsAsync(context, null, OpenCartMigrationDefaults.LoadBatchDefault, null, (row, json) =>
            row.EntityType switch
            {
                OpenCartEntityType.CustomerGroup => LoadCustomerGroupAsync(context, row, json),
                OpenCartEntityType.TaxClass => LoadTaxClassAsync(context, row, json),
                OpenCartEntityType.Currency => LoadCurrencyAsync(context, row, json),
                OpenCartEntityType.Language => LoadLanguageAsync(context, row, json),
                OpenCartEntityType.Country => LoadCountryAsync(context, row, json),
                OpenCartEntityType.Zone => LoadZoneAsync(context, row, json),
                _ => Task.FromResult(LoadResult.Skipped(null))
            });
    }

    #endregion
}
