// Stand-in for nopCommerce's Nop.Core.BaseEntity: base of every stored entity.
namespace Nop.Core;

public abstract class BaseEntity
{
    public int Id { get; set; }
}
