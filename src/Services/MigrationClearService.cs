using System.Text.Json.Nodes;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;

/// <summary>
/// Permanent clear: removes from the store what the plug-in's maps say it created, for every run of the store,
/// through the undo of all runs with hard delete.
/// </summary>
public class MigrationClearService
{
    #region Fields

    protected readonly MigrationUndoService _undoService;

    #endregion

    #region Ctor

    public MigrationClearService(MigrationUndoService undoService)
    {
        _undoService = undoService;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Clear the store of the run; true when nothing failed
    /// </summary>
    public virtual async Task<bool> ClearAsync(MigrationContext context)
    {
        var options = JsonNode.Parse(string.IsNullOrWhiteSpace(context.Run.OptionsJson) ? "{}" : context.Run.OptionsJson) as JsonObject
            ?? new JsonObject();
        options[MigrationUndoOptions.UndoRunIdKey] = 0;
        options[MigrationUndoOptions.HardDeleteKey] = true;
        context.Run.OptionsJson = options.ToJsonString();

        return await _undoService.UndoAsync(context);
    }

    #endregion
}
