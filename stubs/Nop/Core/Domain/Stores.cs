// Stand-in for nopCommerce's Nop.Core.Domain.Stores types used by the plug-in.
namespace Nop.Core.Domain.Stores;

public interface IStoreMappingSupported
{
    bool LimitedToStores { get; set; }
}

public class Store : BaseEntity
{
    public int DefaultLanguageId { get; set; }
    public int DisplayOrder { get; set; }
    public string Name { get; set; }
    public string Url { get; set; }
}

public class StoreMapping : BaseEntity
{
    public int StoreId { get; set; }
    public int EntityId { get; set; }
    public string EntityName { get; set; }
}
