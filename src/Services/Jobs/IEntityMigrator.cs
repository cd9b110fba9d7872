using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs;

/// <summary>
/// A migrator that owns a slice of the dependency graph: it pulls source rows
/// into its own staging table (Extract) and writes its OpenCart-keyed ledger
/// map + Migrated_* row (Load).
/// </summary>
public interface IEntityMigrator
{
    /// <summary>The step type this migrator owns. One migrator per step type.</summary>
    MigrationStepType StepType { get; }

    /// <summary>
    /// OpenCart tables this slice reads. Used for the extract-step preflight
    /// ("required source tables are reachable") so a missing table fails fast
    /// rather than mid-extract.
    /// </summary>
    IEnumerable<string> RequiredTables { get; }

    /// <summary>
    /// The step whose staging table holds this step's unit of work,
    /// e.g. Products -> Product, Reviews -> Review, SeoUrls -> SeoUrl.
    /// </summary>
    MigrationStepType SourceStepType { get; }

    /// <summary>
    /// The root OpenCart entity types this step streams source rows for.
    /// Empty for the step's no-root operations (localization, clear, undo).
    /// </summary>
    OpenCartEntityType[] RootEntityTypes { get; }

    /// <summary>
    /// Count of source rows this slice will Extract. Returns <c>null</c> when
    /// the slice cannot be counted.
    /// </summary>
    Task<int?> CountAsync(MigrationContext context);

    /// <summary>
    /// Pull this slice's source rows into its own per-entity staging table.
    /// </summary>
    Task ExtractAsync(MigrationContext context);

    /// <summary>
    /// Write this slice's ledger map + Migrated_* row, transforming from
    /// staging to NOP commerce tables.
    /// </summary>
    Task LoadAsync(MigrationContext context);

    /// <summary>
    /// Hook for a separate pass after the load; implementations may leave the
    /// body empty.
    /// </summary>
    Task PostLoadAsync(MigrationContext context);
}
