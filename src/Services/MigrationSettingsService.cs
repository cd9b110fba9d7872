using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Models;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Tax;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Stores;
using System.Text.Json;
using System.Text.Json.Nodes;
using Newtonsoft.Json;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;

/// <summary>
/// Loads and validates the migration connection: credentials, detected source information, and a read only comparison
/// with nopCommerce. Nothing here writes to the OpenCart database or the nopCommerce catalog.
/// </summary>
public class MigrationSettingsService
{
    #region Fields

    protected readonly CurrencySettings _currencySettings;
    protected readonly DimensionHelper _dimensionHelper;
    protected readonly ICountryService _countryService;
    protected readonly ICurrencyService _currencyService;
    protected readonly ILanguageService _languageService;
    protected readonly ILocalizationService _localizationService;
    protected readonly ISettingService _settingService;
    protected readonly IStaticCacheManager _staticCacheManager;
    protected readonly IStoreService _storeService;
    protected readonly MigrationOrderStatusService _orderStatusService;
    protected readonly OpenCartFileDownloader _fileDownloader;
    protected readonly OpenCartSourceFactory _sourceFactory;
    protected readonly SchemaDetector _schemaDetector;
    protected readonly TaxSettings _taxSettings;
    protected readonly WeightHelper _weightHelper;

    #endregion

    #region Ctor

    public MigrationSettingsService(CurrencySettings currencySettings,
        DimensionHelper dimensionHelper,
        ICountryService countryService,
        ICurrencyService currencyService,
        ILanguageService languageService,
        ILocalizationService localizationService,
        ISettingService settingService,
        IStaticCacheManager staticCacheManager,
        IStoreService storeService,
        MigrationOrderStatusService orderStatusService,
        OpenCartFileDownloader fileDownloader,
        OpenCartSourceFactory sourceFactory,
        SchemaDetector schemaDetector,
        TaxSettings taxSettings,
        WeightHelper weightHelper)
    {
        _currencySettings = currencySettings;
        _dimensionHelper = dimensionHelper;
        _countryService = countryService;
        _currencyService = currencyService;
        _languageService = languageService;
        _localizationService = localizationService;
        _settingService = settingService;
        _staticCacheManager = staticCacheManager;
        _storeService = storeService;
        _orderStatusService = orderStatusService;
        _fileDownloader = fileDownloader;
        _sourceFactory = sourceFactory;
        _schemaDetector = schemaDetector;
        _taxSettings = taxSettings;
        _weightHelper = weightHelper;
    }
    #endregion

    #region Utilities

    /// <summary>
    /// Reads a migration resource.
    /// </summary>
    /// <param name="name">Resource name without the prefix.</param>
    /// <returns>The localized string.</returns>
    protected async Task<string> ResourceAsync(string name)
    {
        return await _localizationService.GetResourceAsync(OpenCartMigrationDefaults.ResourcePrefix + name);
    }

    /// <summary>
    /// Builds the cache key for the last connection of a store.
    /// </summary>
    /// <param name="storeId">Store identifier.</param>
    protected CacheKey GetLastConnectionKey(int storeId)
    {
        var key = _staticCacheManager
            .PrepareKeyForDefaultCache(new CacheKey(OpenCartMigrationDefaults.LastConnectionCachePrefix + "{0}"), [storeId]);
        key.CacheTime = 10080;

        return key;
    }
    #endregion

    #region Methods

    /// <summary>
    /// Gets the settings of a nopCommerce store.
    /// </summary>
    /// <param name="storeId">Store identifier.</param>
    /// <returns>The migration settings.</returns>
    public virtual async Task<OpenCartMigrationSettings> LoadAsync(int storeId = 0)
    {
        return await _settingService.LoadSettingAsync<OpenCartMigrationSettings>(storeId);
    }

    /// <summary>
    /// Gets the target store identifier. Zero is the store shared by all stores; when no store is selected the first one is used.
    /// </summary>
    /// <param name="storeScope">Store scope selected in the admin, zero for the shared settings.</param>
    /// <returns>The store identifier to complete against.</returns>
    public virtual async Task<int> GetTargetStoreIdAsync(int storeScope)
    {
        if (storeScope > 0)
            return storeScope;

        var store = (await _storeService.GetAllStoresAsync())
            .OrderBy(store => store.DisplayOrder)
            .ThenBy(store => store.Id)
            .FirstOrDefault();

        return store?.Id ?? 0;
    }

    /// <summary>
    /// Returns whether enough is configured to connect.
    /// </summary>
    /// <param name="settings">Migration settings.</param>
    public static bool HasCredentials(OpenCartMigrationSettings settings)
    {
        return OpenCartSourceFactory.HasCredentials(settings);
    }

    /// <summary>
    /// Gets the message shown when the connection is not yet configured.
    /// </summary>
    /// <param name="settings">Migration settings.</param>
    public virtual async Task<string> GetNotConfiguredMessageAsync(OpenCartMigrationSettings settings)
    {
        var missing = await ResourceAsync("Admin.Configuration.NotConfigured.Missing");
        var connector = await ResourceAsync("Admin.Configuration.NotConfigured.Bridge");

        return (missing + " " + connector).Trim();
    }

    /// <summary>
    /// Opens the ready-made connection for the currently configured transport.
    /// </summary>
    /// <param name="settings">Migration settings.</param>
    /// <returns>A connection, which the caller must dispose.</returns>
    /// <exception cref="OpenCartSourceException">Thrown when the connection is not complete yet.</exception>
    public virtual Task<IOpenCartSource> CreateSourceAsync(OpenCartMigrationSettings settings)
    {
        return _sourceFactory.CreateAsync(settings);
    }

    /// <summary>
    /// Resolves the time zone the database timestamps are interpreted in.
    /// </summary>
    /// <remarks>
    /// The configured choice wins over the time zone stored in the store settings.
    /// </remarks>
    /// <param name="settings">Migration settings.</param>
    /// <param name="source">Detected source, may be null.</param>
    /// <returns>The zone, its identifier and whether it was resolved.</returns>
    public static (TimeZoneInfo Zone, string Id, bool Resolved) GetTimeZone(OpenCartMigrationSettings settings, SourceInfo? source)
    {
        var id = string.IsNullOrWhiteSpace(settings.SourceTimeZoneId) ? source?.TimeZone : settings.SourceTimeZoneId.Trim();
        var resolved = SourceInfo.TryResolveTimeZone(id, out var zone);

        return (zone, string.IsNullOrWhiteSpace(id) ? "-" : id!, resolved);
    }

    /// <summary>
    /// Renders the mapping settings as formatted JSON for the admin's export dialog.
    /// </summary>
    /// <remarks>
    /// The database password and the bridge token are cleared, and a fixed password is only shown as a mask.
    /// </remarks>
    /// <param name="settings">Migration settings.</param>
    public static string ToOptionsJson(OpenCartMigrationSettings settings)
    {
        var export = JsonConvert.DeserializeObject<OpenCartMigrationSettings>(JsonConvert.SerializeObject(settings))!;
        export.DbPassword = string.Empty;
        export.BridgeToken = string.Empty;
        export.FixedPassword = string.IsNullOrEmpty(settings.FixedPassword) ? string.Empty : "********";

        return JsonConvert.SerializeObject(export, Newtonsoft.Json.Formatting.Indented);
    }

    /// <summary>
    /// Reads mapping settings from a JSON file and keeps the current connection credentials.
    /// </summary>
    /// <param name="optionsJson">JSON text.</param>
    /// <param name="currentSettings">The settings already saved.</param>
    public static OpenCartMigrationSettings FromOptionsJson(string optionsJson, OpenCartMigrationSettings currentSettings)
    {
        OpenCartMigrationSettings? imported = null;
        if (!string.IsNullOrWhiteSpace(optionsJson))
        {
            try
            {
                imported = JsonConvert.DeserializeObject<OpenCartMigrationSettings>(optionsJson);
            }
            catch (Newtonsoft.Json.JsonException)
            {
            }
        }

        if (imported is null)
            return currentSettings;

        // Connection settings stay with the store, they are not part of an export.
        imported.Transport = currentSettings.Transport;
        imported.DbHost = currentSettings.DbHost;
        imported.DbPort = currentSettings.DbPort;
        imported.DbName = currentSettings.DbName;
        imported.DbUser = currentSettings.DbUser;
        imported.DbPassword = currentSettings.DbPassword;
        imported.DbSslMode = currentSettings.DbSslMode;
        imported.DbCharset = currentSettings.DbCharset;
        imported.DbConnectionTimeoutSeconds = currentSettings.DbConnectionTimeoutSeconds;
        imported.DbCommandTimeoutSeconds = currentSettings.DbCommandTimeoutSeconds;
        imported.TablePrefix = currentSettings.TablePrefix;
        imported.BridgeUrl = currentSettings.BridgeUrl;
        imported.BridgeToken = currentSettings.BridgeToken;
        imported.StoreUrl = currentSettings.StoreUrl;
        imported.ImageSource = currentSettings.ImageSource;
        imported.ImagesLocalPath = currentSettings.ImagesLocalPath;
        imported.DownloadsLocalPath = currentSettings.DownloadsLocalPath;
        imported.FixedPassword = currentSettings.FixedPassword;
        imported.showDebugInfo = currentSettings.showDebugInfo;

        return imported;
    }

    /// <summary>
    /// Gets the number of migratable rows per step.
    /// </summary>
    /// <param name="settings">Migration settings.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The counts per step.</returns>
    public virtual async Task<IList<ConnectionCountModel>> GetCountsAsync(OpenCartMigrationSettings settings, CancellationToken cancellationToken)
    {
        var source = await _sourceFactory.CreateAsync(settings);
        try
        {
            var schema = await _schemaDetector.DetectAsync(source, settings.SchemaFamilyOverride, cancellationToken);
            if (!schema.IsSupported)
                throw new OpenCartSourceException(schema.Error);

            var infoDocument = await SourceInfo.ReadDocumentAsync(source, schema, settings, cancellationToken);
            var info = SourceInfo.Parse(OpenCartJson.Parse(infoDocument.ToJsonString()));
            var timeZone = GetTimeZone(settings, info).Zone;
            var counts = await SourceInfo.ReadCountsAsync(source, schema, settings, timeZone, cancellationToken);

            foreach (var count in counts)
                count.Name = await _localizationService.GetLocalizedEnumAsync(count.StepType);

            return counts;
        }
        finally
        {
            if (source is not null)
                await source.DisposeAsync();
        }
    }

    /// <summary>
    /// Checks the connection and collects everything worth reviewing before migrating.
    /// </summary>
    /// <param name="settings">Migration settings.</param>
    /// <param name="storeId">The nopCommerce store being completed.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The connection check.</returns>
    public virtual async Task<ConnectionInfoModel> CheckConnectionAsync(OpenCartMigrationSettings settings, int storeId, CancellationToken cancellationToken)
    {
        var result = new ConnectionInfoModel
        {
            CheckedOnUtc = DateTime.UtcNow,
            Transport = settings.Transport,
            TransportName = await _localizationService.GetLocalizedEnumAsync(settings.Transport),
            Prefix = settings.TablePrefix
        };

        if (!HasCredentials(settings))
        {
            result.Error = await GetNotConfiguredMessageAsync(settings);
            return result;
        }

        IOpenCartSource source;
        try
        {
            source = await _sourceFactory.CreateAsync(settings);
        }
        catch (OpenCartSourceException exception)
        {
            result.Error = exception.Message;
            return result;
        }

        try
        {
            try
            {
                var ping = await source.PingAsync(cancellationToken);
                result.ServerVersion = ping.ServerVersion;
                result.IsMariaDb = ping.IsMariaDb;
                result.PhpVersion = ping.PhpVersion;
                result.OpenCartVersion = ping.OpenCartVersion;
                result.Database = ping.Database;

                if (source.Transport == SourceTransport.Bridge)
                {
                    result.BridgeHttps = ping.Https;
                    if (ping.Https == false)
                    {
                        result.BridgeWarning = await ResourceAsync("Admin.Configuration.Bridge.NotHttps");
                        result.Warnings.Add(result.BridgeWarning);
                    }

                    if (!string.IsNullOrEmpty(ping.Prefix) && !string.Equals(ping.Prefix, source.Prefix, StringComparison.Ordinal))
                    {
                        result.PrefixSuggestion = ping.Prefix;
                        result.Warnings.Add(string.Format(await ResourceAsync("Admin.Configuration.Connection.Warning.Prefix"), ping.Prefix));
                    }
                }
            }
            catch (OpenCartSourceException exception)
            {
                result.Error = exception.Message;
                return result;
            }

            SchemaInfo schema;
            try
            {
                schema = await _schemaDetector.DetectAsync(source, settings.SchemaFamilyOverride, cancellationToken);
            }
            catch (OpenCartSourceException exception)
            {
                result.Error = exception.Message;
                return result;
            }

            result.ServerVersion = string.IsNullOrEmpty(result.ServerVersion) ? schema.ServerVersion : result.ServerVersion;
            result.IsMariaDb |= schema.IsMariaDb;
            result.SchemaFamily = schema.Family;
            result.SchemaFamilyName = await _localizationService.GetLocalizedEnumAsync(schema.Family);
            result.SchemaFlags = schema.GetFlags();
            result.Tables = schema.Tables.OrderBy(table => table).ToList();

            if (!string.IsNullOrEmpty(schema.PrefixSuggestion))
                result.PrefixSuggestion = schema.PrefixSuggestion;

            if (!schema.IsSupported)
            {
                result.Error = string.Format(await ResourceAsync("Admin.Configuration.Connection.Incomplete"), source.Prefix,
                    string.Join(", ", schema.Tables.Take(10).Select(table => source.Prefix + table)));
                if (!string.IsNullOrEmpty(schema.PrefixSuggestion))
                    result.Error += " " + string.Format(await ResourceAsync("Admin.Configuration.Connection.Warning.Prefix"), schema.PrefixSuggestion);

                return result;
            }

            SourceInfo info;
            try
            {
                var document = await SourceInfo.ReadDocumentAsync(source, schema, settings, cancellationToken);
                info = SourceInfo.Parse(OpenCartJson.Parse(document.ToJsonString()));
            }
            catch (OpenCartSourceException exception)
            {
                result.Error = exception.Message;
                return result;
            }

            result.Success = true;
            result.StoreName = info.Name;
            result.StoreUrl = info.Url;
            result.StoreSslUrl = info.SslUrl;
            result.Stores = info.Stores.Select(store => new ConnectionStoreModel { StoreId = store.Id, Name = store.Name, Url = store.Url }).ToList();
            result.TaxEnabled = info.TaxEnabled;
            result.CustomerGroups = info.CustomerGroups.Select(group => group.Id + ": " + group.Name + (group.Id == info.DefaultCustomerGroupId ? " *" : string.Empty)).ToList();

            var nopLanguages = await _languageService.GetAllLanguagesAsync(true, storeId);
            foreach (var sourceLanguage in info.Languages)
            {
                var nopLanguage = SourceLanguage.Match(sourceLanguage.Code, nopLanguages);
                result.Languages.Add(new ConnectionLanguageModel
                {
                    LanguageId = sourceLanguage.Id,
                    Code = sourceLanguage.Code,
                    Name = sourceLanguage.Name,
                    Status = sourceLanguage.Status,
                    IsDefault = sourceLanguage.Id == info.DefaultLanguageId,
                    NopLanguage = nopLanguage?.Name
                });
            }

            var defaultLanguage = info.GetLanguage(info.DefaultLanguageId);
            result.DefaultLanguage = defaultLanguage is null ? info.DefaultLanguageCode : defaultLanguage.Name + " (" + defaultLanguage.Code + ")";
            result.DefaultLanguageNopName = result.Languages.FirstOrDefault(language => language.IsDefault)?.NopLanguage;
            if (string.IsNullOrEmpty(result.DefaultLanguageNopName))
                result.Warnings.Add(result.DefaultLanguage + ": " + await ResourceAsync("Admin.Configuration.Connection.Warning.DefaultNop"));

            var primaryCurrency = await _currencyService.GetCurrencyByIdAsync(_currencySettings.PrimaryStoreCurrencyId);
            result.NopPrimaryCurrencyCode = primaryCurrency?.CurrencyCode;
            result.DefaultCurrency = info.DefaultCurrencyCode;
            result.CurrencyExistsInNop = !string.IsNullOrEmpty(info.DefaultCurrencyCode) && await _currencyService.GetCurrencyByCodeAsync(info.DefaultCurrencyCode) is not null;
            foreach (var currency in info.Currencies)
            {
                result.Currencies.Add(new ConnectionCurrencyModel
                {
                    Code = currency.Code,
                    Title = currency.Title,
                    Value = currency.Value,
                    Status = currency.Status,
                    ExistsInNop = !string.IsNullOrEmpty(currency.Code) && await _currencyService.GetCurrencyByCodeAsync(currency.Code) is not null
                });
            }

            if (!string.IsNullOrEmpty(info.DefaultCurrencyCode) && !string.Equals(info.DefaultCurrencyCode, result.NopPrimaryCurrencyCode, StringComparison.OrdinalIgnoreCase))
                result.Warnings.Add(string.Format(await ResourceAsync("Admin.Configuration.Connection.Warning.DefaultCurrency"), info.DefaultCurrencyCode, result.NopPrimaryCurrencyCode));

            var unknownUnit = await ResourceAsync("Admin.Configuration.Connection.UnitUnknown");
            var weightClass = info.WeightClasses.FirstOrDefault(item => item.Id == info.WeightClassId);
            var weightFactor = await _weightHelper.GetFactorAsync(info.WeightClassId, info);
            result.WeightClass = (weightClass?.DisplayName ?? "#" + info.WeightClassId) + ": " + (weightFactor.HasValue ? "1 " + weightFactor.Value.ToInvariant() : unknownUnit);

            var lengthClass = info.LengthClasses.FirstOrDefault(item => item.Id == info.LengthClassId);
            var lengthFactor = await _dimensionHelper.GetFactorAsync(info.LengthClassId, info);
            result.LengthClass = (lengthClass?.DisplayName ?? "#" + info.LengthClassId) + ": " + (lengthFactor.HasValue ? "1 " + lengthFactor.Value.ToInvariant() : unknownUnit);

            if (!weightFactor.HasValue || !lengthFactor.HasValue)
                result.Warnings.Add((weightFactor.HasValue ? result.LengthClass : result.WeightClass) ?? string.Empty);

            var (timeZone, timeZoneId, timeZoneResolved) = GetTimeZone(settings, info);
            result.TimeZone = timeZoneResolved ? timeZoneId + " (" + timeZone.DisplayName + ")" : timeZoneId + ": " + await ResourceAsync("Admin.Configuration.Connection.UnknownTimeZone");
            if (!timeZoneResolved)
                result.Warnings.Add(result.TimeZone);

            foreach (var status in info.OrderStatuses)
            {
                var (mapping, _) = await _orderStatusService.MapAsync(storeId, status.Id, status.Name, info.CompleteStatusIds);
                result.OrderStatuses.Add(new ConnectionStatusModel
                {
                    StatusId = status.Id,
                    Name = status.Name,
                    Mapped = await _localizationService.GetLocalizedEnumAsync(mapping.OrderStatus) + " / " +
                        await _localizationService.GetLocalizedEnumAsync(mapping.PaymentStatus) + " / " +
                        await _localizationService.GetLocalizedEnumAsync(mapping.ShippingStatus)
                });
            }

            result.Counts = await SourceInfo.ReadCountsAsync(source, schema, settings, timeZone, cancellationToken);
            foreach (var count in result.Counts)
                count.Name = await _localizationService.GetLocalizedEnumAsync(count.StepType);
            result.RecurringProducts = await CountAsync(OpenCartQueries.CountRecurringProducts(schema));
            result.VariantProducts = schema.HasProductMaster ? await CountAsync(OpenCartQueries.CountVariants) : 0;
            result.MissingOrders = await CountAsync(OpenCartQueries.CountMissingOrders);

            if (result.RecurringProducts > 0)
                result.Warnings.Add(string.Format(await ResourceAsync("Admin.Configuration.Connection.Warning.Subscriptions"), result.RecurringProducts));

            if (result.VariantProducts > 0)
                result.Warnings.Add(string.Format(await ResourceAsync("Admin.Configuration.Connection.Warning.Variants"), result.VariantProducts));

            if (result.MissingOrders > 0)
                result.Warnings.Add(string.Format(await ResourceAsync("Admin.Configuration.Connection.Warning.MissingOrders"), result.MissingOrders));

            try
            {
                var used = await source.QueryAsync(OpenCartQueries.UsedCountries(schema), new Dictionary<string, object?> { ["lang"] = info.DefaultLanguageId }, cancellationToken);
                foreach (var row in used)
                {
                    var iso = row.Str("iso_code_2")?.Trim();
                    if (!string.IsNullOrEmpty(iso) && await _countryService.GetCountryByTwoLetterIsoCodeAsync(iso) is null)
                        result.MissingCountries.Add(iso.ToUpperInvariant());
                }

                if (result.MissingCountries.Any())
                    result.Warnings.Add(string.Format(await ResourceAsync("Admin.Configuration.Connection.Warning.MissingCountries"), string.Join(", ", result.MissingCountries)));
            }
            catch (OpenCartSourceException exception)
            {
                result.Warnings.Add(exception.Message);
            }

            var files = FileSourceOptions.Create(settings, source, info);
            try
            {
                var probe = await source.ScalarAsync<string>("SELECT `image` FROM `{p}product` WHERE `image` IS NOT NULL AND `image` <> '' ORDER BY `product_id` LIMIT 1", null, cancellationToken);
                if (!string.IsNullOrWhiteSpace(probe) && !OpenCartFileDownloader.IsNoImage(probe))
                {
                    var (_, fileOk, fileError) = await _fileDownloader.ProbeAsync(files, probe, SourceFileArea.Image, cancellationToken);
                    result.ImageUrlChecked = probe;
                    result.ImageUrlOk = fileOk;
                    result.ImageUrlError = fileError;
                    if (!fileOk)
                        result.Warnings.Add(string.Format(await ResourceAsync("Admin.Configuration.Connection.Warning.Images"), probe, fileError));
                }
            }
            catch (OpenCartSourceException exception)
            {
                result.Warnings.Add(exception.Message);
            }

            result.DownloadsAvailable = files.GetMode(SourceFileArea.Download) != ImageSource.StoreUrl;

            if (!info.SeoUrlEnabled)
                result.Warnings.Add(await ResourceAsync("Admin.Configuration.Connection.Warning.SeoUrl"));

            if (_taxSettings.PricesIncludeTax)
                result.Warnings.Add(await ResourceAsync("Admin.Configuration.Connection.Warning.PricesIncludeTax"));

            if (schema.IsMariaDb)
            {
                var digits = new string((schema.ServerVersion ?? string.Empty).TakeWhile(c => char.IsDigit(c) || c == '.').ToArray());
                if (Version.TryParse(digits, out var version) && version < new Version(10, 2))
                    result.Warnings.Add("MariaDB " + schema.ServerVersion + " is older than 10.2, in-session transitive joins and GET_LOCK are not reliable on it.");
            }
        }
        finally
        {
            if (source is not null)
                await source.DisposeAsync();
        }

        if (result.Success)
            await _staticCacheManager.SetAsync(GetLastConnectionKey(storeId), result);

        return result;

        // Runs a count query, treating a failing query as zero so the panel still renders on an older source schema.
        async Task<int> CountAsync(string sql)
        {
            if (string.IsNullOrEmpty(sql))
                return 0;

            try
            {
                var value = await source.ScalarAsync<long>(sql, null, cancellationToken);
                return (int)Math.Min(int.MaxValue, value);
            }
            catch (OpenCartSourceException)
            {
                return 0;
            }
        }
    }

    /// <summary>
    /// Returns the cached connection status, refreshed at most every minute.
    /// </summary>
    /// <param name="settings">Migration settings.</param>
    /// <param name="storeId">Store identifier.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The cached connection check.</returns>
    public virtual async Task<ConnectionInfoModel> GetCachedConnectionAsync(OpenCartMigrationSettings settings, int storeId, CancellationToken cancellationToken)
    {
        var key = _staticCacheManager.PrepareKeyForDefaultCache(OpenCartMigrationDefaults.ConnectionCacheKey, [storeId]);
        key.CacheTime = 1;

        return await _staticCacheManager.GetAsync(key, async () => await CheckConnectionAsync(settings, storeId, cancellationToken));
    }

    /// <summary>
    /// Gets the connection last checked successfully, without connecting to the source.
    /// </summary>
    /// <param name="storeId">Store identifier.</param>
    /// <returns>The last connection, or null.</returns>
    public virtual async Task<ConnectionInfoModel?> GetLastConnectionAsync(int storeId)
    {
        return await _staticCacheManager.GetAsync<ConnectionInfoModel?>(GetLastConnectionKey(storeId), (ConnectionInfoModel?)null);
    }

    /// <summary>
    /// Clears the cached connection status, necessary after the connection settings change.
    /// </summary>
    /// <param name="lastConnection">True to clear the last known connection as well, when the source changed.</param>
    public virtual async Task ClearConnectionCacheAsync(bool lastConnection = false)
    {
        await _staticCacheManager.RemoveByPrefixAsync(OpenCartMigrationDefaults.ConnectionCachePrefix);
        if (lastConnection)
            await _staticCacheManager.RemoveByPrefixAsync(OpenCartMigrationDefaults.LastConnectionCachePrefix);
    }
    #endregion
}
