using System.Linq.Expressions;
using System.Text.Json;
using System.Text.Json.Nodes;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Nop.Core;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Stores;

using static MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart.SourceKeys;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs;

/// <summary>
/// Base class for entity migrators. Provides the paged extraction loop, the load loop
/// and the many small Nop/OpenCart conversions that every step relies on.
/// </summary>
public abstract class EntityMigratorBase : IEntityMigrator
{
    protected readonly MigrationServices _services;

    protected EntityMigratorBase(MigrationServices services)
    {
        _services = services;
    }

    public abstract MigrationStepType StepType { get; }

    public virtual IEnumerable<string> RequiredTables => MigrationSteps.GetRequiredTables(StepType);

    /// <summary>The step whose staging rows feed this step's load. Defaults to this step.</summary>
    public virtual MigrationStepType SourceStepType => StepType;

    public virtual OpenCartEntityType[] RootEntityTypes => null;

    #region Run state

    protected async Task SaveStepAsync(MigrationContext context)
    {
        await _services.RunService.UpdateStepAsync(context.Step);
        await HeartbeatAsync(context);
    }

    /// <summary>Refreshes the pause/cancel requests and records that the run is still alive.</summary>
    protected async Task HeartbeatAsync(MigrationContext context)
    {
        var (cancelRequested, pauseRequested) = await _services.RunService.GetRequestsAsync(context.Run.Id);
        context.Run.CancelRequested = cancelRequested;
        context.Run.PauseRequested = pauseRequested;
        context.Run.HeartbeatUtc = DateTime.UtcNow;
        context.LastHeartbeatUtc = DateTime.UtcNow;
        if (context.Step != null)
            context.Run.CurrentStepTypeId = context.Step.StepTypeId;

        await _services.RunService.UpdateRunStateAsync(context.Run);
    }

    protected async Task KeepAliveAsync(MigrationContext context)
    {
        if (DateTime.UtcNow - context.LastHeartbeatUtc > OpenCartMigrationDefaults.HeartbeatInterval)
            await HeartbeatAsync(context);
    }

    /// <summary>
    /// Throws when the run was cancelled or paused. Unless forced, the requests are read at most every five seconds.
    /// </summary>
    protected async Task CheckRequestsAsync(MigrationContext context, bool force = false)
    {
        context.CancellationToken.ThrowIfCancellationRequested();
        if (!force && DateTime.UtcNow - context.LastRequestCheckUtc < TimeSpan.FromSeconds(5))
            return;

        context.LastRequestCheckUtc = DateTime.UtcNow;
        var (cancelRequested, pauseRequested) = await _services.RunService.GetRequestsAsync(context.Run.Id);
        if (cancelRequested)
            throw new MigrationCancelledException();

        if (pauseRequested)
            throw new MigrationPausedException();
    }

    protected Task LogAsync(MigrationContext context, MigrationLogLevel level, string message,
        string details = null, OpenCartEntityType? entityType = null, string key = null, int nopEntityId = 0)
    {
        return _services.LogService.LogAsync(context.Settings, context.Run.Id, context.Step?.StepType, level,
            message, details, entityType, key, nopEntityId);
    }

    protected Task WarnAsync(MigrationContext context, string message, OpenCartEntityType? entityType = null,
        string key = null, int nopEntityId = 0)
    {
        return LogAsync(context, MigrationLogLevel.Warning, message, null, entityType, key, nopEntityId);
    }

    /// <summary>Logs a warning only the first time the given key is seen in this run.</summary>
    protected async Task WarnOnceAsync(MigrationContext context, string key, string message)
    {
        if (context.WarnedOnce.Add(key))
            await WarnAsync(context, message);
    }

    #endregion

    #region Extraction

    public virtual Task<int?> CountAsync(MigrationContext context)
    {
        return Task.FromResult<int?>(context.GetCount(StepType).Count);
    }

    /// <summary>
    /// Default extraction: marks the step as extracted without staging any rows.
    /// </summary>
    public virtual async Task ExtractAsync(MigrationContext context)
    {
        await BeginExtractAsync(context);
        await EndExtractAsync(context);
    }

    protected async Task BeginExtractAsync(MigrationContext context)
    {
        var step = context.Step;
        if (step.Status != MigrationStepStatus.Pending)
            return;

        step.Status = MigrationStepStatus.Extracting;
        step.StartedOnUtc ??= DateTime.UtcNow;
        step.Extracted = 0;
        step.ExtractCursor = null;
        step.Message = null;
        await SaveStepAsync(context);
    }

    protected async Task EndExtractAsync(MigrationContext context, int? extracted = null)
    {
        var step = context.Step;
        if (extracted != null)
            step.Extracted = extracted.Value;

        step.Status = MigrationStepStatus.Extracted;
        step.Message = null;
        await SaveStepAsync(context);
    }

    protected static MigrationStaging NewRow(MigrationContext context, OpenCartEntityType entityType,
        string key, string parentKey, int sortOrder, string json)
    {
        return new MigrationStaging
        {
            RunId = context.Run.Id,
            StepType = context.Step.StepType,
            EntityType = entityType,
            SourceKey = SourceKeys.Normalize(key),
            ParentKey = SourceKeys.Normalize(parentKey),
            SortOrder = sortOrder,
            Json = json ?? "{}",
            Status = StagingStatus.Pending,
            CreatedOnUtc = DateTime.UtcNow
        };
    }

    #endregion

    #region Paging helpers

    protected static int GetPageSize(MigrationContext context)
    {
        var (minimum, maximum) = OpenCartMigrationDefaults.PageSizeRange;
        var pageSize = Math.Clamp(context.Settings.PageSize, minimum, maximum);

        // Bridge connections return at most a fixed number of rows per request.
        if (context.Db?.Transport == SourceTransport.Bridge)
            pageSize = Math.Min(pageSize, OpenCartMigrationDefaults.BridgeMaxRowsPerRequest);

        return pageSize;
    }

    /// <summary>
    /// Cursor format: "&lt;phase&gt;:&lt;ascendingId&gt;" or "&lt;phase&gt;:done". Phases allow multi-phase
    /// extraction (for example head products first, then variant semi-products).
    /// </summary>
    protected static (string phase, long lastId, bool done) ParseCursor(string cursor)
    {
        if (string.IsNullOrEmpty(cursor))
            return (null, 0, false);

        var index = cursor.LastIndexOf(':');
        if (index < 0)
            return (cursor, 0, false);

        var phase = cursor[..index];
        var value = cursor[(index + 1)..];
        if (value == "done")
            return (phase, 0, true);

        return (phase, long.TryParse(value, out var id) ? id : 0, false);
    }

    protected static bool IsPhaseDone(MigrationContext context, string phase, IList<string> phases)
    {
        var (currentPhase, _, done) = ParseCursor(context.Step.ExtractCursor);
        if (string.IsNullOrEmpty(currentPhase))
            return false;

        var currentIndex = phases.IndexOf(phase);
        var cursorIndex = phases.IndexOf(currentPhase);

        return cursorIndex > currentIndex || (cursorIndex == currentIndex && done);
    }

    protected static Dictionary<string, object> Parameters(MigrationContext context,
        IDictionary<string, object> extra = null)
    {
        var parameters = new Dictionary<string, object>
        {
            ["store"] = context.Settings.SourceStoreId,
            ["lang"] = context.DefaultSourceLanguageId
        };
        if (extra != null)
            foreach (var (key, value) in extra)
                parameters[key] = value;

        return parameters;
    }

    /// <summary>
    /// Generic paged extraction. The page query must accept &lt;last&gt; and &lt;n&gt; parameters and
    /// return following ascending ids; <paramref name="buildRows"/> turns each page into staging rows.
    /// Progress within a step is stored in <see cref="MigrationStep.ExtractCursor"/> so a resumed run
    /// continues after the last confirmed page.
    /// </summary>
    protected async Task<int> ExtractPagedAsync(MigrationContext context, string phase, string pageSql,
        string idColumn, Func<IList<OpenCartRow>, Task<IList<MigrationStaging>>> buildRows,
        IDictionary<string, object> extraParameters = null)
    {
        var step = context.Step;
        var (cursorPhase, lastId, done) = ParseCursor(step.ExtractCursor);
        if (cursorPhase == phase && done)
            return 0;

        if (cursorPhase != phase)
            lastId = 0;

        // When resuming, the last staged page is re-fetched and replaced, because the crash may have
        // happened before the page could be committed.
        var replaceFirstPage = lastId > 0;

        var pageSize = GetPageSize(context);
        var roots = 0;

        while (true)
        {
            await CheckRequestsAsync(context);

            var parameters = Parameters(context, extraParameters);
            parameters["last"] = lastId;
            parameters["n"] = pageSize;

            var page = await context.Db.QueryAsync(pageSql, parameters, context.CancellationToken);
            if (!page.Any())
                break;

            await KeepAliveAsync(context);

            var rows = await buildRows(page);
            var pageRoots = rows.Count(row => string.IsNullOrEmpty(row.ParentKey));

            if (replaceFirstPage)
            {
                replaceFirstPage = false;
                var keys = rows.Where(row => string.IsNullOrEmpty(row.ParentKey)).Select(row => row.SourceKey).ToList();
                var removed = await _services.StagingService.DeleteByKeysAsync(context.Run.Id, step.StepType, keys);
                if (removed > 0)
                {
                    step.Extracted = Math.Max(0, step.Extracted - removed);
                    await LogAsync(context, MigrationLogLevel.Info,
                        $"{removed} previously staged rows were replaced on resume.");
                }
            }

            // One batch insert per page.
            await _services.StagingService.InsertBatchAsync(rows);
            roots += pageRoots;
            step.Extracted += pageRoots;

            lastId = page[^1].Long(idColumn, 0);
            step.ExtractCursor = $"{phase}:{lastId}";
            step.Message = $"Extracted {step.Extracted:N0} rows";
            await SaveStepAsync(context);

            if (page.Count < pageSize)
                break;
        }

        step.ExtractCursor = phase + ":done";
        step.Message = null;
        await SaveStepAsync(context);

        return roots;
    }

    /// <summary>
    /// Fetches child/option rows for a set of parent ids in one query, passed as the "ids" parameter.
    /// </summary>
    protected async Task<IList<OpenCartRow>> ChildrenAsync(MigrationContext context, string sql,
        IEnumerable<long> ids, IDictionary<string, object> extraParameters = null)
    {
        var distinct = ids.Where(id => id != 0).Distinct().ToList();
        if (!distinct.Any())
            return new List<OpenCartRow>();

        var parameters = Parameters(context, extraParameters);
        parameters["ids"] = distinct;

        var rows = await context.Db.QueryAsync(sql, parameters, context.CancellationToken);
        await KeepAliveAsync(context);
        return rows;
    }

    /// <summary>
    /// Reads SEO keywords / URL aliases for the given entity ids, keyed by language id. The preferred
    /// store wins when an entity has several aliases.
    /// </summary>
    protected async Task<IDictionary<long, IDictionary<int, string>>> ReadKeywordsAsync(MigrationContext context,
        string key, IEnumerable<long> ids)
    {
        var result = new Dictionary<long, IDictionary<int, string>>();
        var distinct = ids.Where(id => id != 0).Distinct().ToList();
        if (!distinct.Any() || (!context.Schema.HasSeoUrl && !context.Schema.HasUrlAlias))
            return result;

        var preferredStore = Math.Max(0, context.Settings.SourceStoreId);
        var sql = OpenCartQueries.Keywords(context.Schema, key);
        var rows = await context.Db.QueryAsync(sql,
            OpenCartQueries.KeywordParameters(context.Schema, key, distinct, context.DefaultSourceLanguageId),
            context.CancellationToken);
        await KeepAliveAsync(context);

        // Take the first usable alias per (entity, language), preferring the alias defined for the
        // configured source store, then the default store.
        foreach (var row in rows.OrderBy(row => row.Int("store_id", 0) == preferredStore ? 0
            : row.Int("store_id", 0) == 0 ? 1 : 2))
        {
            var keyword = row.Str("keyword")?.Trim();
            if (string.IsNullOrEmpty(keyword) || !long.TryParse(row.Str("entity_id"), out var entityId))
                continue;

            if (!result.TryGetValue(entityId, out var forEntity))
            {
                forEntity = new Dictionary<int, string>();
                result[entityId] = forEntity;
            }

            var ocLanguageId = row.Int("language_id", context.DefaultSourceLanguageId);
            forEntity.TryAdd(ocLanguageId, keyword);
        }

        return result;
    }

    protected static JsonObject KeywordsNode(IDictionary<long, IDictionary<int, string>> keywords, long id)
    {
        var node = new JsonObject();
        if (keywords.TryGetValue(id, out var byLanguage))
            foreach (var (ocLanguageId, keyword) in byLanguage)
                node[ocLanguageId.ToString()] = keyword;

        return node;
    }

    #endregion

    #region Load

    public virtual Task LoadAsync(MigrationContext context)
    {
        return Task.CompletedTask;
    }

    public virtual Task PostLoadAsync(MigrationContext context)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Generic load loop: takes pending staging rows in batches, lets <paramref name="loadOne"/> transform
    /// and insert each one, records the outcome on the staging row and advances the step progress.
    /// </summary>
    protected async Task LoadRootsAsync(MigrationContext context, OpenCartEntityType[] rootTypes, int batchSize,
        Func<IList<MigrationStaging>, Task> prepareBatch,
        Func<MigrationStaging, JsonElement, Task<LoadResult>> loadOne,
        MigrationStepType? sourceStep = null)
    {
        var step = context.Step;
        if (step.Status != MigrationStepStatus.Loading)
        {
            step.Status = MigrationStepStatus.Loading;
            step.Message = null;
            await SaveStepAsync(context);
        }

        while (true)
        {
            // A run can be cancelled or paused while a step is mid-way through a batch, so the
            // requests are checked on every batch, not only at the start.
            await CheckRequestsAsync(context, force: true);

            var batch = await _services.StagingService.GetPendingBatchAsync(context.Run.Id,
                sourceStep ?? step.StepType, rootTypes, step.LastStagingId, batchSize);
            if (!batch.Any())
                break;

            if (prepareBatch != null)
                await prepareBatch(batch);

            var processed = new List<MigrationStaging>();

            try
            {
                foreach (var row in batch)
                {
                    context.CancellationToken.ThrowIfCancellationRequested();
                    try
                    {
                        var data = OpenCartJson.Parse(row.Json);
                        var result = await loadOne(row, data);

                        row.NopEntityId = result.NopEntityId;
                        row.Error = result.Message;
                        switch (result.Outcome)
                        {
                            case LoadOutcome.Inserted:
                                row.Status = StagingStatus.Loaded;
                                step.Succeeded++;
                                break;
                            case LoadOutcome.Updated:
                                row.Status = StagingStatus.Loaded;
                                step.Updated++;
                                break;
                            default:
                                row.Status = StagingStatus.Skipped;
                                step.Skipped++;
                                break;
                        }
                    }
                    catch (OperationCanceledException) when (context.CancellationToken.IsCancellationRequested)
                    {
                        throw;
                    }
                    catch (MigrationStepSkippedException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        row.Status = StagingStatus.Failed;
                        row.Error = ex.Message;
                        step.Failed++;

                        // Failures are logged with the offending SQL (when it was a query) and the
                        // masked row data, through the shared log service.
                        var sqlContext = (ex as OpenCartSourceException)?.Sql is { } sql && sql.Length > 0
                            ? Environment.NewLine + Environment.NewLine + "SQL> " + TextHelper.Truncate(sql, 4000)
                            : string.Empty;
                        await LogAsync(context, MigrationLogLevel.Error,
                            $"{row.EntityType} {row.SourceKey} failed to load: {ex.Message}",
                            ex + sqlContext + Environment.NewLine + Environment.NewLine +
                            TextHelper.Truncate(TextHelper.MaskJsonSecrets(row.Json), 20000),
                            row.EntityType, row.SourceKey);
                    }

                    step.Processed++;
                    step.LastStagingId = row.Id;
                    processed.Add(row);
                    await KeepAliveAsync(context);
                }
            }
            finally
            {
                await _services.StagingService.UpdateAsync(processed);
                await SaveStepAsync(context);
            }

            CheckErrorThreshold(context);
        }
    }

    protected static void CheckErrorThreshold(MigrationContext context)
    {
        var step = context.Step;
        var threshold = context.Settings.FailOnErrorThresholdPercent;
        if (threshold >= 100 || step.Processed < OpenCartMigrationDefaults.ErrorThresholdMinimumProcessed)
            return;

        if ((decimal)step.Failed * 100 / step.Processed > threshold)
        {
            throw new MigrationStepAbortedException(
                $"{step.Failed}/{step.Processed} failed, which exceeds the configured "
                + $"threshold of {threshold}%. Inspect the log entries for the cause, then resume.");
        }
    }

    /// <summary>
    /// Whether the target record should be written again. An entity with no map yet is always written.
    /// </summary>
    protected static bool ShouldUpdate(MigrationContext context, MigrationMap map, DateTime? modifiedUtc,
        string contentHash)
    {
        if (map == null || string.IsNullOrEmpty(map.ContentHash))
            return true;

        if (!context.Settings.OverwriteExisting)
            return false;

        if (context.Settings.UpdateOnlyChanged && string.Equals(map.ContentHash, contentHash,
                StringComparison.OrdinalIgnoreCase))
        {
            // Identical content; still update when the source was modified after the last import.
            if (modifiedUtc == null || map.SourceModifiedUtc == null || modifiedUtc.Value <= map.SourceModifiedUtc.Value)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Whether an image still has to be downloaded: downloads are enabled, the path is a real image
    /// and no map exists for it yet.
    /// </summary>
    protected async Task<bool> IsImageMissingAsync(MigrationContext context, string imageKey, string path)
    {
        return context.Settings.DownloadImages
            && !OpenCartFileDownloader.IsNoImage(path)
            && await _services.MapService.GetAsync(context.StoreId, imageKey) == null;
    }

    /// <summary>Reads one boolean out of a map's free-format metadata document.</summary>
    protected static bool ReadExtraBool(MigrationMap map, string name)
    {
        if (string.IsNullOrEmpty(map?.ExtraJson))
            return false;

        try
        {
            var data = OpenCartJson.Parse(map.ExtraJson);
            return data.ValueKind == JsonValueKind.Object && OpenCartJson.Bool(data, name);
        }
        catch (JsonException)
        {
            return false;
        }
    }

    #endregion

    #region Shared conversions

    protected async Task SaveStoreMappingAsync<TEntity>(MigrationContext context, TEntity entity)
        where TEntity : BaseEntity, IStoreMappingSupported
    {
        if (!context.Settings.LimitToTargetStore || !entity.LimitedToStores)
            return;

        var storeIds = await _services.StoreMappingService.GetStoresIdsWithAccessAsync(entity);
        if (!storeIds.Contains(context.StoreId))
            await _services.StoreMappingService.InsertStoreMappingAsync(entity, context.StoreId);
    }

    protected static string Decode(string text)
    {
        return HtmlHelper.Decode(text);
    }

    /// <summary>Sanitises (if configured) and absolutises URLs inside free-text/HTML content.</summary>
    protected static string Body(MigrationContext context, string html)
    {
        return HtmlHelper.AbsolutizeUrls(HtmlHelper.Sanitize(html, context.Settings.SanitizeHtml),
            context.Files?.StoreUrl);
    }

    protected static DateTime? ToUtc(MigrationContext context, DateTime? local)
    {
        return context.ToUtc(local);
    }

    protected static int? LanguageId(MigrationContext context, int ocLanguageId)
    {
        return context.GetLanguageId(ocLanguageId);
    }

    /// <summary>Picks the default-language value of a staged multi-language text map.</summary>
    protected static string DefaultText(MigrationContext context, JsonElement? byLanguage, string field = null)
    {
        string read(JsonElement value)
        {
            return field == null ? OpenCartJson.Str(value) : OpenCartJson.Str(value, field);
        }

        if (byLanguage == null || byLanguage.Value.ValueKind != JsonValueKind.Object)
            return null;

        if (OpenCartJson.TryGet(byLanguage.Value, context.DefaultSourceLanguageId.ToString(), out var node))
        {
            var value = read(node);
            if (!string.IsNullOrWhiteSpace(value))
                return Decode(value);
        }

        foreach (var pair in byLanguage.Value.EnumerateObject())
        {
            var value = read(pair.Value);
            if (!string.IsNullOrWhiteSpace(value))
                return Decode(value);
        }

        return null;
    }

    /// <summary>Saves localised names for every active target language mapped from the given OpenCart language.</summary>
    protected async Task SaveLocalizedAsync<T>(MigrationContext context, T entity,
        Expression<Func<T, string>> selector, JsonElement? byLanguage, string field,
        Func<string, string> transform = null)
        where T : BaseEntity, ILocalizedEntity
    {
        if (byLanguage == null || byLanguage.Value.ValueKind != JsonValueKind.Object)
            return;

        foreach (var (ocLanguageId, nopLanguageId) in context.GetLocalizedLanguages())
        {
            if (!OpenCartJson.TryGet(byLanguage.Value, ocLanguageId.ToString(), out var node))
                continue;

            var value = Decode(field == null ? OpenCartJson.Str(node) : OpenCartJson.Str(node, field));
            if (string.IsNullOrWhiteSpace(value))
                continue;

            await _services.LocalizedEntityService.SaveLocalizedValueAsync(entity, selector,
                transform == null ? value : transform(value), nopLanguageId);
        }
    }

    protected async Task<int> GetTaxCategoryIdAsync(MigrationContext context, int ocTaxClassId)
    {
        if (ocTaxClassId <= 0)
            return 0;

        var mapped = await _services.MapService.GetNopIdAsync(context.StoreId, TaxClass(ocTaxClassId));
        return mapped > 0 ? mapped : context.Settings.DefaultTaxCategoryId;
    }

    /// <summary>Maps an OpenCart customer group to a Nop customer role; null when there is no mapped role.</summary>
    protected async Task<int?> GetRoleIdAsync(MigrationContext context, int ocCustomerGroupId)
    {
        if (ocCustomerGroupId <= 0)
            return null;

        if (context.Settings.MapDefaultCustomerGroupToRegistered
            && ocCustomerGroupId == context.Source?.DefaultCustomerGroupId)
        {
            return null;
        }

        var mapped = await _services.MapService.GetNopIdAsync(context.StoreId, CustomerGroup(ocCustomerGroupId));
        return mapped > 0 ? mapped : null;
    }

    protected async Task<decimal> ToPrimaryAsync(MigrationContext context, decimal amount)
    {
        var rate = await GetSourceToPrimaryRateAsync(context);
        return MoneyHelper.Round(amount * rate);
    }

    /// <summary>
    /// The rate that converts an amount in the source currency to the primary store currency. Cached per run.
    /// </summary>
    protected async Task<decimal> GetSourceToPrimaryRateAsync(MigrationContext context)
    {
        return await context.GetOrAddAsync("SourceToPrimaryRate", async () =>
        {
            if (context.SourceNopCurrency == null || context.PrimaryCurrency == null
                || context.SourceNopCurrency.Id == context.PrimaryCurrency.Id)
            {
                return decimal.One;
            }

            var rate = await _services.CurrencyService.ConvertToPrimaryStoreCurrencyAsync(decimal.One,
                context.SourceNopCurrency);
            return rate;
        });
    }

    protected static bool IsCurrencyBlocked(MigrationContext context)
    {
        return context.SourceNopCurrency == null && context.Settings.UnknownCurrencyMode == UnknownCurrencyMode.FailStep
            && !string.IsNullOrEmpty(context.Source?.DefaultCurrencyCode)
            && !string.Equals(context.Source.DefaultCurrencyCode, context.PrimaryCurrency?.CurrencyCode,
                StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Downloads (up to a small number at a time) the non-placeholder images referenced by a set of
    /// source paths. Returns the bytes and MIME type keyed by source path, skipping oversized files.
    /// </summary>
    protected async Task<IDictionary<string, (byte[] bytes, string mimeType, string skipReason)>>
        DownloadImagesAsync(MigrationContext context, IEnumerable<string> paths)
    {
        var settings = context.Settings;
        var maxBytes = settings.SkipImagesLargerThanMb > 0
            ? settings.SkipImagesLargerThanMb * 1024L * 1024L
            : 0;

        using var gate = new SemaphoreSlim(Math.Clamp(settings.ImageDownloadParallelism, 1, 16));
        var downloads = paths
            .Where(path => !OpenCartFileDownloader.IsNoImage(path))
            .Distinct(StringComparer.Ordinal)
            .Select(async path =>
            {
                await gate.WaitAsync(context.CancellationToken);
                try
                {
                    return (path, result: await _services.FileDownloader.DownloadAsync(context.Files, path,
                        SourceFileArea.Image, maxBytes, context.CancellationToken));
                }
                finally
                {
                    gate.Release();
                }
            })
            .ToList();

        var results = await Task.WhenAll(downloads);

        var allowSvg = _services.MediaSettings.AllowSvgUploads;
        return results.ToDictionary(item => item.path, item => allowSvg || item.result.mimeType != MimeTypes.ImageSvg
            ? item.result
            : (bytes: null, mimeType: null, skipReason: "not a supported image"), StringComparer.Ordinal);
    }

    protected async Task<Picture> InsertPictureAsync(byte[] bytes, string mimeType, string name, string alt)
    {
        var seoName = await _services.PictureService.GetPictureSeNameAsync(
            CommonHelper.EnsureMaximumLength(name ?? string.Empty, 100));

        alt = CommonHelper.EnsureMaximumLength(HtmlHelper.SingleLine(alt), 500);

        return await _services.PictureService.InsertPictureAsync(bytes, mimeType, seoName, alt, alt, true,
            mimeType != MimeTypes.ImageSvg);
    }

    protected async Task<Picture> UpdatePictureAsync(int pictureId, byte[] bytes, string mimeType, string name,
        string alt)
    {
        var seoName = await _services.PictureService.GetPictureSeNameAsync(
            CommonHelper.EnsureMaximumLength(name ?? string.Empty, 100));

        alt = CommonHelper.EnsureMaximumLength(HtmlHelper.SingleLine(alt), 500);

        return await _services.PictureService.UpdatePictureAsync(pictureId, bytes, mimeType, seoName, alt, alt,
            true, mimeType != MimeTypes.ImageSvg);
    }

    #endregion
}
