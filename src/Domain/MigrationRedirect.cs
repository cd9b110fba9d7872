using Nop.Core;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;

/// <summary>
/// A record with a mapping of the old OpenCart URL → new nopCommerce URL.
/// </summary>
public class MigrationRedirect : BaseEntity
{
    public int StoreId { get; set; }
    public string SourcePath { get; set; }
    public string SourcePathHash { get; set; }
    public string TargetUrl { get; set; }
    public int KindId { get; set; }
    public string NopEntityName { get; set; }
    public int NopEntityId { get; set; }
    public int LanguageId { get; set; }
    public int StatusCode { get; set; }
    public bool IsActive { get; set; }
    public int HitCount { get; set; }
    public DateTime? LastHitUtc { get; set; }
    public int RunId { get; set; }
    public DateTime CreatedOnUtc { get; set; }

    public RedirectKind Kind
    {
        get => (RedirectKind)KindId;
        set => KindId = (int)value;
    }
}
