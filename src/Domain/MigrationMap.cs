using Nop.Core;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;

/// <summary>
/// Links an OpenCart item (manufacturer/product/slug/...) to a nopCommerce entity.
/// </summary>
public class MigrationMap : BaseEntity
{
    public int StoreId { get; set; }
    public int EntityTypeId { get; set; }
    public string SourceKey { get; set; }
    public long SourceId { get; set; }
    public string Keyword { get; set; }
    public int LanguageId { get; set; }
    public string NopEntityName { get; set; }
    public int NopEntityId { get; set; }
    public int ParentNopEntityId { get; set; }
    public bool CreatedByPlugin { get; set; }
    public DateTime? SourceModifiedUtc { get; set; }
    public string ContentHash { get; set; }
    public int RunId { get; set; }
    public int CreatedByRunId { get; set; }
    public string ExtraJson { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    public DateTime UpdatedOnUtc { get; set; }
    
    public OpenCartEntityType EntityType
    {
        get => (OpenCartEntityType)EntityTypeId;
        set => EntityTypeId = (int)value;
    }
}
