using System.Text.Json.Nodes;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Nop.Core;
using Nop.Core.Domain.Directory;
using Nop.Services.Directory;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators;

/// <summary>
/// Extracts the source document with the store, language and currency metadata and the
/// source row counts, and stages it as a single row.
/// </summary>
public class SourceMigrator : EntityMigratorBase
{
    protected readonly ICurrencyService _currencyService;

    public SourceMigrator(MigrationServices services, ICurrencyService currencyService)
        : base(services)
    {
        _currencyService = currencyService;
    }

    /// <summary>
    /// The display name recorded for the source: the host of the store's file-access URL when
    /// one is configured, otherwise of the source's own base URL, combined with the store name
    /// when known.
    /// </summary>
    protected static string GetSourceName(SourceInfo source, FileSourceOptions files)
    {
        var url = files?.StoreUrl ?? source.Url ?? string.Empty;
        string host = Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.Host : null;

        string name = string.IsNullOrWhiteSpace(source.Name) ? host
            : string.IsNullOrEmpty(host) ? source.Name : $"{source.Name} ({host})";

        return CommonHelper.EnsureMaximumLength(name ?? "OpenCart", 255);
    }

    /// <summary>
    /// The exchange rate of <paramref name="code"/> against the store's primary currency,
    /// derived from the first other source currency this store knows with a usable rate, or
    /// <see langword="null"/> when there is none.
    /// </summary>
    protected async Task<decimal?> GetRateFromSourceAsync(MigrationContext context, string code)
    {
        string primaryCode = context.PrimaryCurrency?.CurrencyCode;

        var candidates = context.Source.Currencies
            .Where(currency => currency.Value > 0m && !string.Equals(currency.Code, code, StringComparison.OrdinalIgnoreCase))
            .OrderBy(currency => string.Equals(currency.Code, primaryCode, StringComparison.OrdinalIgnoreCase) ? 0 : 1);

        foreach (var rate in candidates)
        {
            var primary = string.IsNullOrEmpty(rate.Code) ? null : await _currencyService.GetCurrencyByCodeAsync(rate.Code);

            if (primary is { Rate: > 0m })
                return Math.Round(primary.Rate / rate.Value, 8);
        }

        return null;
    }

    /// <summary>
    /// Resolves the source's default currency, which transaction amounts are recorded in, to a
    /// currency in this store, inserting one a user opted to create and warning when it is
    /// missing.
    /// </summary>
    protected async Task CheckCurrencyAsync(MigrationContext context)
    {
        var settings = context.Settings;
        var source = context.Source;
        var code = source.DefaultCurrencyCode;

        context.SourceCurrency = source.Currencies.FirstOrDefault(currency =>
            string.Equals(currency.Code, code, StringComparison.OrdinalIgnoreCase));
        context.SourceNopCurrency = string.IsNullOrEmpty(code) ? null : await _currencyService.GetCurrencyByCodeAsync(code);

        bool transactionsPresent = new[]
        {
            MigrationStepType.Products, MigrationStepType.Orders, MigrationStepType.Coupons, MigrationStepType.Vouchers
        }.Any(step => MigrationRunService.HasStep(context.Run, step));

        // The source's default currency is not configured in this store while transaction steps are to run.
        if (context.SourceNopCurrency is null && transactionsPresent && !string.IsNullOrEmpty(code) &&
            !string.Equals(code, context.PrimaryCurrency?.CurrencyCode, StringComparison.OrdinalIgnoreCase))
        {
            switch (settings.UnknownCurrencyMode)
            {
                case UnknownCurrencyMode.CreateCurrency when !context.IsDryRun:
                {
                    var rate = await GetRateFromSourceAsync(context, code);

                    var currency = new Currency
                    {
                        Name = CommonHelper.EnsureMaximumLength(context.SourceCurrency?.Title ?? code, 50),
                        CurrencyCode = code,
                        Rate = rate ?? 1,
                        DisplayLocale = string.Empty,
                        CustomFormatting = string.Empty,
                        Published = false,
                        DisplayOrder = 99,
                        CreatedOnUtc = DateTime.UtcNow,
                        UpdatedOnUtc = DateTime.UtcNow,
                        RoundingType = RoundingType.Rounding001
                    };

                    await _currencyService.InsertCurrencyAsync(currency);

                    context.SourceNopCurrency = currency;

                    if (context.SourceCurrency != null)
                        await _services.MapService.SaveAsync(context.StoreId, OpenCartEntityType.Currency,
                            SourceKeys.Currency(context.SourceCurrency.Id), "Currency", currency.Id,
                            context.Run.Id, true, code);

                    await WarnAsync(context, $"The source's default currency '{code}' was created in this store " +
                        (rate.HasValue ? $"with a rate of {rate.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)} against the primary currency."
                            : "but its exchange rate against the primary currency could not be determined (set it in Currencies)."));
                    break;
                }
                case UnknownCurrencyMode.FailStep:
                    await WarnAsync(context, $"The source's default currency '{code}' is not configured in this store and it was set to fail the currency step. Transactions and prices were not migrated.");
                    break;
                default:
                    await WarnAsync(context, $"The source's default currency '{code}' is not configured in this store. Transaction amounts are stored without conversion in {context.PrimaryCurrency?.CurrencyCode}");
                    break;
            }
        }
        // The source's default currency is known here but is not the store's primary currency.
        else if (context.SourceNopCurrency is not null && context.PrimaryCurrency is not null &&
                 context.SourceNopCurrency.Id != context.PrimaryCurrency.Id)
        {
            await LogAsync(context, MigrationLogLevel.Info,
                $"The source's default currency '{code}' is not the store's primary currency '{context.PrimaryCurrency.CurrencyCode}'. Transaction amounts are converted with the store's recorded rate of {context.SourceNopCurrency.Rate}");
        }
    }

    /// <summary>
    /// Maps each source language onto a store language, warning about enabled or default
    /// languages with no match and about languages whose store language is already taken.
    /// </summary>
    protected async Task MatchLanguagesAsync(MigrationContext context)
    {
        var source = context.Source;

        context.DefaultSourceLanguageId = source.DefaultLanguageId;
        context.SourceLanguages = source.Languages;

        var matched = new HashSet<int>();

        foreach (var language in source.Languages)
        {
            language.NopLanguage = SourceLanguage.Match(language.Code, context.Languages);

            if (language.NopLanguage == null)
            {
                if (language.Status || language.IsDefault)
                {
                    await WarnAsync(context, $"The source language '{language.Name}' ({language.Code}) has no match in this store's enabled languages, skipping its {(language.IsDefault ? "default content" : "localized content")}");
                }
            }
            else if (!matched.Add(language.NopLanguage.Id) && !language.IsDefault)
            {
                await WarnAsync(context, $"The source language '{language.Name}' ({language.Code}) maps to store language '{language.NopLanguage.Name}', which another source language already uses. Its content is migrated once, from the first one found.");

                language.NopLanguage = null;
            }
        }

        var defaultLanguage = source.GetLanguage(source.DefaultLanguageId);

        if (defaultLanguage?.NopLanguage != null && context.DefaultLanguage != null &&
            defaultLanguage.NopLanguage.Id != context.DefaultLanguage.Id)
        {
            await LogAsync(context, MigrationLogLevel.Info,
                $"The source's own default language is '{defaultLanguage.Code}', but source content without a language of its own is recorded in the store's default language {context.DefaultLanguage.LanguageCulture}");
        }
    }

    public override MigrationStepType StepType => MigrationStepType.Source;

    /// <inheritdoc/>
    public override Task<int?> CountAsync(MigrationContext context)
    {
        return Task.FromResult<int?>(1);
    }

    public override async Task ExtractAsync(MigrationContext context)
    {
        await BeginExtractAsync(context);

        var settings = context.Settings;

        var document = await SourceInfo.ReadDocumentAsync(context.Db, context.Schema, settings, context.CancellationToken);

        var source = SourceInfo.Parse(OpenCartJson.Parse(document.ToJsonString()));
        source.Schema = context.Schema;

        context.Source = source;
        (context.TimeZone, string timeZoneId, bool timeZoneFound) = MigrationSettingsService.GetTimeZone(settings, source);

        if (!timeZoneFound)
        {
            await WarnAsync(context,
                $"The source time zone '{timeZoneId}' is not a recognized time zone on this server. Timestamps are recorded without conversion.");
        }

        await MatchLanguagesAsync(context);

        await CheckCurrencyAsync(context);

        context.Files = FileSourceOptions.Create(settings, context.Db, source);

        if (settings.DownloadImages && context.Files.GetMode(SourceFileArea.Image) == ImageSource.StoreUrl &&
            OpenCartFileDownloader.BuildImageUrl(context.Files.StoreUrl, "placeholder.png") == null)
        {
            await WarnAsync(context, "No source file access is configured, so product images will be located on the source shop's own public address. Relocated or private images may not download, provide the source folder, URL or FTP access to resolve them.");
        }

        // The run is labelled with the source's name.
        string sourceName = GetSourceName(source, context.Files);

        if (!string.Equals(context.Run.SourceName, sourceName, StringComparison.Ordinal))
        {
            context.Run.SourceName = sourceName;
        }

        // Counts are best effort: a failure to read them is reported as a warning.
        try
        {
            context.Counts = await SourceInfo.ReadCountsAsync(context.Db, context.Schema, settings, context.TimeZone, context.CancellationToken);

            var counts = new JsonObject();

            foreach (var count in context.Counts)
                counts[count.StepType.ToString()] = count.Count;

            document["counts"] = counts;
        }
        catch (OpenCartSourceException ex)
        {
            await WarnAsync(context, $"The source row counts could not be read: {ex.Message}");
        }

        if (!context.IsDryRun)
        {
            // The source's order status names and ids are seeded as matching keys.
            int statuses = await _services.OrderStatusService.SeedAsync(context.StoreId, source.OrderStatuses.Select(status => (status.Id, status.Name)), source.CompleteStatusIds);

            if (statuses > 0)
            {
                await LogAsync(context, MigrationLogLevel.Info, $"{statuses} source order status name(s) captured as matching keys.");
            }
        }

        if (settings.SourceStoreId > 0 && source.GetStore(settings.SourceStoreId) == null)
        {
            await WarnAsync(context, $"The configured source store {settings.SourceStoreId} was not found on the source, the primary storefront is used.");
        }

        if (!source.SeoUrlEnabled)
        {
            await LogAsync(context, MigrationLogLevel.Info, "SEO friendly URLs are not enabled on the source, so no friendly URL records will be generated.");
        }

        // The source document is staged whole as a single row.
        await _services.StagingService.DeleteStepAsync(context.Run.Id, StepType);

        await _services.StagingService.InsertBatchAsync(new List<MigrationStaging>
        {
            NewRow(context, OpenCartEntityType.Source, SourceKeys.Source(), null, 0, OpenCartJson.ToCompactJson(document))
        });

        context.Step.Succeeded = 1;
        context.Step.Processed = 1;

        await EndExtractAsync(context, 1);

        context.Step.Message = $"{source.Name}, {context.Schema.Family}, {source.DefaultCurrencyCode}, {source.DefaultLanguageCode}, {timeZoneId}";

        await SaveStepAsync(context);
    }
}
