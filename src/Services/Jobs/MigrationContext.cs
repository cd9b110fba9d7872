/*
 * Serves as a single mutable object that every step of a migration run reads and writes. The
 * properties marked null! must be assigned before a step reads them, and the derived flags read
 * Run and Settings directly. GetOrAddAsync stores one-off setup results in Bag under a string key,
 * so later steps reuse them instead of recomputing. GetCount, GetLanguageId and
 * GetLocalizedLanguages each answer a question from lists filled in earlier (Counts,
 * SourceLanguages), with DefaultSourceLanguageId and DefaultLanguage steering the language choice.
 * ToUtc passes dates to OpenCartJson with TimeZone, which stays UTC unless replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Models;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs;

/// <summary>
/// The live state of a single migration run, shared by the steps in that run.
/// </summary>
public class MigrationContext
{
    /// <summary>
    /// The run's target store.
    /// </summary>
    public Store TargetStore { get; set; } = null!;

    /// <summary>
    /// The run.
    /// </summary>
    public MigrationRun Run { get; set; } = null!;

    /// <summary>
    /// The step currently executing.
    /// </summary>
    public MigrationStep Step { get; set; } = null!;

    /// <summary>
    /// The per-step state, keyed by type.
    /// </summary>
    public IDictionary<MigrationStepType, MigrationStep> Steps { get; set; } = new Dictionary<MigrationStepType, MigrationStep>();

    /// <summary>
    /// The plugin settings.
    /// </summary>
    public OpenCartMigrationSettings Settings { get; set; } = null!;

    /// <summary>
    /// Reads through Run, so it throws if Run has not been assigned yet.
    /// </summary>
    public int StoreId => Run.StoreId;

    /// <summary>
    /// Only Preview mode counts as a dry run; every other mode is treated as a real import.
    /// </summary>
    public bool IsDryRun => Run.Mode == MigrationRunMode.Preview;

    /// <summary>
    /// A negative SourceStoreId turns filtering off; for example -1 gives false, while 0 or higher
    /// gives true.
    /// </summary>
    public bool StoreFilter => Settings.SourceStoreId >= 0;

    /// <summary>
    /// The OpenCart source.
    /// </summary>
    public IOpenCartSource Db { get; set; } = null!;

    /// <summary>
    /// Like Source and Files, this starts as null despite its non-nullable type, so the run must
    /// set it before any step reads it.
    /// </summary>
    public SchemaInfo Schema { get; set; } = null!;

    public SourceInfo Source { get; set; } = null!;

    public FileSourceOptions Files { get; set; } = null!;

    /// <summary>
    /// The per-step import counts entered in the admin UI.
    /// </summary>
    public IList<ConnectionCountModel> Counts { get; set; } = new List<ConnectionCountModel>();

    // "Warn once per type" set so a bad row isn't reported thousands of times.

    public HashSet<string> WarnedOnce { get; } = new(StringComparer.Ordinal);

    // Carried between steps.

    public int DefaultSourceLanguageId { get; set; }

    /// <summary>
    /// The OpenCart store currency — shared by products, specials/discounts, reviews, orders and (single-currency)
    /// coupons/vouchers.
    /// </summary>
    public SourceCurrency SourceCurrency { get; set; } = null!;

    /// <summary>
    /// The nop currency matching the OpenCart store currency, or null if it couldn't be resolved.
    /// </summary>
    public Currency? SourceNopCurrency { get; set; }

    /// <summary>
    /// Defaults to CancellationToken.None until the run assigns a real token.
    /// </summary>
    public CancellationToken CancellationToken { get; set; }

    /// <summary>
    /// Throttles the cooperative-interrupt poll.
    /// </summary>
    public DateTime LastRequestCheckUtc { get; set; }

    /// <summary>
    /// The last time the heartbeat was written, so it's not written once per entity.
    /// </summary>
    public DateTime LastHeartbeatUtc { get; set; }

    /// <summary>
    /// Returns the value cached under <paramref name="key"/>, running <paramref name="factory"/> on a miss. For
    /// one-shot setup work, not per-entity state.
    /// </summary>
    public async Task<T> GetOrAddAsync<T>(string key, Func<Task<T>> factory)
    {
        if (Bag.TryGetValue(key, out var cached) && cached is T typed)
            return typed;

        // If the factory throws, nothing is stored, and the next call with the same key tries
        // again.
        var value = await factory();
        // Indexer assignment replaces any entry already under the key, so the last result written
        // wins.
        Bag[key] = value!;
        return value;
    }

    /// <summary>
    /// Cached data — a value computed once and read under its key, instead of repeating the same work on every step.
    /// </summary>
    public Dictionary<string, object> Bag { get; } = new Dictionary<string, object>(StringComparer.Ordinal);

    /// <summary>
    /// Returns the import count configured for a step type, or null if "import all".
    /// </summary>
    public (int? Count, bool AtLeast) GetCount(MigrationStepType stepType)
    {
        // Only the first entry for a step type is used, and any duplicates after it are ignored.
        var entry = Counts.FirstOrDefault(e => e.StepType == stepType);
        // With no entry, this gives (null, false), which means import everything with no minimum.
        return (entry?.Count, entry?.AtLeast ?? false);
    }

    /// <summary>
    /// The builder's language maps — maps an OpenCart language id to the nop language it was assigned to in the UI.
    /// </summary>
    public IList<SourceLanguage> SourceLanguages { get; set; } = new List<SourceLanguage>();

    /// <summary>
    /// The nop languages.
    /// </summary>
    public IList<Language> Languages { get; set; } = new List<Language>();

    /// <summary>
    /// The nop defaults the run resolves its settings against — the default language, and the primary
    /// currency.
    /// </summary>
    public Language? DefaultLanguage { get; set; }

    public Currency? PrimaryCurrency { get; set; }

    /// <summary>
    /// Resolves an OpenCart language id to its assigned nop language id. Null if it's unassigned.
    /// </summary>
    public int? GetLanguageId(int ocLanguageId) =>
        SourceLanguages.FirstOrDefault(language => language.Id == ocLanguageId)?.NopLanguage?.Id;

    /// <summary>
    /// The nop languages a localized entity is stored against, as (ocLanguageId, nopLanguageId) pairs: every assigned,
    /// non-default source language whose nop language differs from the default one (several source languages can
    /// share one nop language — then they collapse to one pair, taking the first source language).
    /// </summary>
    public IList<(int OcLanguageId, int NopLanguageId)> GetLocalizedLanguages()
    {
        // The nop language assigned to the default source language, else the default nop language.
        var defaultAssigned = SourceLanguages.FirstOrDefault(language => language.Id == DefaultSourceLanguageId)?.NopLanguage?.Id
            ?? DefaultLanguage?.Id
            ?? 0;

        // For example, take sources 1 (the default, mapped to nop 1), 2 and 3 (both mapped to nop
        // 2), and 4 (unassigned). defaultAssigned is 1, so 1 and 4 are dropped and 2 and 3 group
        // under nop 2. The result is [(2, 2)], because the first source in list order is kept.
        return SourceLanguages.Where(language =>
                language.Id != DefaultSourceLanguageId &&
                language.NopLanguage is not null &&
                language.NopLanguage.Id != defaultAssigned)
            .GroupBy(language => language.NopLanguage.Id)
            .Select(group => (group.First().Id, group.Key))
            .ToList();
    }

    /// <summary>
    /// Converts an OpenCart local date/time to UTC, using the source timezone.
    /// </summary>
    public DateTime? ToUtc(DateTime? local) => OpenCartJson.ToUtc(local, TimeZone);

    /// <summary>
    /// The timezone the source's date/time values are read in.
    /// </summary>
    public TimeZoneInfo TimeZone { get; set; } = TimeZoneInfo.Utc;
}
