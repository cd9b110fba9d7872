using System;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs
{
    /// <summary>
    /// Signals a pause request should be interpreted as "Paused" rather than "Cancelled".
    /// </summary>
    public class MigrationPausedException : Exception
    {
        public MigrationPausedException() : base("Migration paused by user.") { }
    }
    /// <summary>
    /// Signals the run was cancelled by the user.
    /// </summary>
    public class MigrationCancelledException : OperationCanceledException
    {
        public MigrationCancelledException() : base("Migration cancelled by user.") { }
    }
    /// <summary>
    /// Thrown by a load operation that deliberately skips a row.
    /// </summary>
    public class MigrationStepSkippedException : Exception
    {
        public MigrationStepSkippedException(string message) : base(message) { }
    }
    /// <summary>
    /// Thrown by a load operation when a problem makes the whole step pointless.
    /// </summary>
    public class MigrationStepAbortedException : Exception
    {
        public MigrationStepAbortedException(string message) : base(message) { }
    }
    /// <summary>
    /// Result of loading one source row into nopCommerce.
    /// </summary>
    /// <param name="Outcome">How the row ended up.</param>
    /// <param name="NopEntityId">The nopCommerce identifier, or 0 when there is none.</param>
    /// <param name="Message">A skip reason; empty otherwise.</param>
    public record LoadResult(LoadOutcome Outcome, int NopEntityId = 0, string Message = null)
    {
        /// <summary>
        /// Builds an <see cref="LoadOutcome.Inserted"/> result.
        /// </summary>
        public static LoadResult Inserted(int id) => new(LoadOutcome.Inserted, id);
        /// <summary>
        /// Builds an <see cref="LoadOutcome.Updated"/> result.
        /// </summary>
        public static LoadResult Updated(int id) => new(LoadOutcome.Updated, id);
        /// <summary>
        /// Builds a <see cref="LoadOutcome.Skipped"/> result with a reason.
        /// </summary>
        public static LoadResult Skipped(string message = null, int id = 0) => new(LoadOutcome.Skipped, id, message);
    }
}
