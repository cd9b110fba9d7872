// Stand-in for nopCommerce's Nop.Core.Domain.Seo types used by the plug-in.
using Nop.Core.Configuration;
namespace Nop.Core.Domain.Seo;

public interface ISlugSupported
{
}

public class SeoSettings : ISettings
{
    public List<string> ReservedUrlRecordSlugs { get; set; } = ["admin", "install", "login", "logout", "register", "cart", "wishlist", "search", "checkout", "customer", "page-not-found"];
}

public class UrlRecord : BaseEntity
{
    public bool IsActive { get; set; }
    public int EntityId { get; set; }
    public int LanguageId { get; set; }
    public string EntityName { get; set; }
    public string Slug { get; set; }
}
