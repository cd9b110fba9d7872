// Stand-in for nopCommerce's Nop.Core.Domain.Topics types used by the plug-in.
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Stores;
namespace Nop.Core.Domain.Topics;

/// <summary>
/// Unlike nopCommerce's Topic, this does not implement IAclSupported, though SubjectToAcl is kept.
/// </summary>
public class Topic : BaseEntity, ILocalizedEntity, ISlugSupported, IStoreMappingSupported
{
    public DateTime? AvailableEndDateTimeUtc { get; set; }
    public DateTime? AvailableStartDateTimeUtc { get; set; }
    public bool AccessibleWhenStoreClosed { get; set; }
    public bool IncludeInSitemap { get; set; }
    public bool IsPasswordProtected { get; set; }
    public bool SubjectToAcl { get; set; }
    public string Body { get; set; }
    public string Title { get; set; }
    public string SystemName { get; set; }
    public int TopicTemplateId { get; set; }
    public bool Published { get; set; }
    public int DisplayOrder { get; set; }
    public string MetaTitle { get; set; }
    public string MetaDescription { get; set; }
    public string MetaKeywords { get; set; }
    public bool LimitedToStores { get; set; }
}

public class TopicTemplate : BaseEntity
{
    public string Name { get; set; }
}
