/*
 * Five independent mutable records inherit BaseNopModel and share no state; each is a flat bag of
 * settable properties filled elsewhere, and only the count record computes anything, by casting
 * its step id.
 */
using Nop.Web.Framework.Models;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Models;

public record ConnectionStoreModel : BaseNopModel
{
    public int    StoreId { get; set; }
    public string Name    { get; set; }
    public string Url     { get; set; }
}

public record ConnectionLanguageModel : BaseNopModel
{
    public int    LanguageId { get; set; }
    public string Code       { get; set; }
    public string Name       { get; set; }
    public bool   Status     { get; set; }
    public bool   IsDefault  { get; set; }
    public string NopLanguage { get; set; }
}

public record ConnectionCurrencyModel : BaseNopModel
{
    public string  Code       { get; set; }
    public string  Title      { get; set; }
    public decimal Value      { get; set; }
    public bool    Status     { get; set; }
    public bool    ExistsInNop { get; set; }
}

public record ConnectionStatusModel : BaseNopModel
{
    public int    StatusId { get; set; }
    public string Name     { get; set; }
    public string Mapped   { get; set; }
}

public record ConnectionCountModel : BaseNopModel
{
    public int      StepTypeId { get; set; }
    public string   Name       { get; set; }
    /// <summary>
    /// Nullable, so a count can be left unset rather than reported as zero.
    /// </summary>
    public int?     Count      { get; set; }
    public bool     AtLeast    { get; set; }
    public string   Error      { get; set; }
    /// <summary>
    /// Recomputed on every read from StepTypeId with a plain cast, so an id outside the enum's
    /// named values still yields a value rather than throwing.
    /// </summary>
    public MigrationStepType StepType => (MigrationStepType)StepTypeId;
}
