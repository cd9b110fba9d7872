namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs;

/// <summary>
/// What a load pass did with one source row.
/// </summary>
public enum LoadOutcome
{
    /// <summary>A new NOP entity was created from the source row.</summary>
    Inserted,

    /// <summary>An existing mapped (or SKU/slug-matched) entity was updated.</summary>
    Updated,

    /// <summary>Writes disabled, dry run, missing linked entity, or other skip.</summary>
    Skipped
}
